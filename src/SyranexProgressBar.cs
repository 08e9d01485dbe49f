/*
 * Draws a question progress bar. SetProgressBar scales the bar's width by progress over
 * MaxQuestions and moves the count label to the bar's end, while HideProgressBar hides only the
 * fill image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SyranexProgressBar : MonoBehaviour
{
    public GameObject ProgressContainer;
    public RectTransform ProgressText;
    public RectTransform ProgressBar;
    public int MaxQuestions;
    public float ProgressTextStartX;

    public void SetProgressBar(int progress)
    {
        ProgressText.GetComponent<Text>().text = progress.ToString();

        // With progress 2, MaxQuestions 5 and a child width of 200, fraction is 0.4, the bar is 80
        // wide and the label sits at ProgressTextStartX plus 80. The child keeps its full width
        // and RectMask2D clips it. MaxQuestions must not be zero.
        float fraction = (float)progress / (float)MaxQuestions;
        RectTransform barImageTransform = ProgressBar.transform.GetChild(0).GetComponent<RectTransform>();
        ProgressBar.sizeDelta = new Vector2(barImageTransform.sizeDelta.x * fraction, barImageTransform.sizeDelta.y);
        ProgressBar.GetComponent<RectMask2D>().enabled = true;
        ProgressBar.transform.GetChild(0).GetComponent<Image>().enabled = true;

        ProgressText.anchoredPosition = new Vector2(ProgressTextStartX + (barImageTransform.sizeDelta.x * fraction), ProgressText.anchoredPosition.y);

        ProgressContainer.SetActive(true);
    }

    public void HideProgressBar()
    {
        ProgressBar.transform.GetChild(0).GetComponent<Image>().enabled = false;
    }
}
