using System.Globalization;
using UnityEngine;

/// <summary>
/// Values for formula names that are not variables of the question.
/// </summary>
public static class SyranexVisualHintHelper
{
    /// <summary>
    /// A number written as text is its value; "panelwidth" and "panelheight" are the size of the
    /// live visual hint panel. Any other name is unknown to the hint: it is logged and counts as 0.
    /// </summary>
    public static float GetValueWithKeyword(string keyword)
    {
        float number;
        if (float.TryParse(keyword, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            return number;
        }

        if (SyranexVisualHintManager.Panel != null)
        {
            Vector2 size = SyranexVisualHintManager.Panel.GetComponent<RectTransform>().sizeDelta;
            switch (keyword.ToLower())
            {
                case "panelwidth": return size.x;
                case "panelheight": return size.y;
            }
        }

        Debug.LogWarning("SyranexVisualHintHelper: no value for \"" + keyword + "\", 0 is used.");
        return 0;
    }
}
