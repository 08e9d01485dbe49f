/*
 * Drives one subject bar. Its height is 450 times the percent over 100, so 80 gives 360, and its
 * width is kept. One text shows either the rounded correct percent or the question count followed
 * by a localised label.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SyranexSubjectStats : MonoBehaviour
{
    //Display stuff
    public Image _bar;
    public TextMeshProUGUI _numberOfQuestions;
    public TextMeshProUGUI _percent;

    // Use this for initialization
    void Start()
    {
    }

    public void SetSubjectStatsDisplay(int numberOfQuestions, float percent)
    {
        _bar.rectTransform.sizeDelta = new Vector2(_bar.rectTransform.sizeDelta.x, 450 * (percent / 100));
        _percent.text = Mathf.Round(percent).ToString() + "%";
        Debug.Log("CorrectPercent is " + percent);
    }

    public void SetSubjectDistributionDisplay(int numberOfQuestions, float percent)
    {
        Debug.Log("Distribution percent is " + percent);
        _bar.rectTransform.sizeDelta = new Vector2(_bar.rectTransform.sizeDelta.x, 450 * (percent / 100));
        _numberOfQuestions.text = numberOfQuestions.ToString() + " " + SyranexLocalisation.Instance.StatsTexts["Questions"];
    }
}
