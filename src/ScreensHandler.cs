using UnityEngine;

/// <summary>
/// The parent-facing screens (the select screen reached through the parent button, and the
/// interrupt screen after the daily limit). Each screen is a child named after its AllScreens
/// value; showing one hides the others.
/// </summary>
public class ScreensHandler : MonoBehaviour
{
    public enum AllScreens
    {
        select,
        interrupt
    }

    public AllScreens CurrentScreen { get; private set; }

    public void DisplayScreen(AllScreens screen)
    {
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        foreach (AllScreens s in System.Enum.GetValues(typeof(AllScreens)))
        {
            transform.Find(s.ToString()).gameObject.SetActive(s == screen);
        }
        CurrentScreen = screen;
        Debug.Log("Showing screen " + screen);
    }

    /// <summary>
    /// The select screen is the one opened from the first screen's parent button.
    /// </summary>
    public void SelectScreen()
    {
        DisplayScreen(AllScreens.select);
    }
}
