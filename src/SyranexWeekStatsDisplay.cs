using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// One week's bar of the four-week chart in the statistics panel.
/// </summary>
public class SyranexWeekStatsDisplay : MonoBehaviour
{
    public Image _bar;
    public TextMeshProUGUI _percent;
    /// <summary>The bar's height at 100%.</summary>
    public float _maxHeight = 300;

    public void DisplayWeeklyStats(float correctPercent)
    {
        float percent = Mathf.Clamp(correctPercent, 0, 100);
        // For example, 40% gives 120 of 300.
        _bar.rectTransform.sizeDelta = new Vector2(_bar.rectTransform.sizeDelta.x, _maxHeight * (percent / 100));
        _percent.text = Mathf.Round(percent).ToString() + "%";
    }
}
