using UnityEngine;
using System;

public class SyranexReview : MonoBehaviour
{
    // Panel that asks the player for a review
    private GameObject _reviewPanel;

    void OnApplicationPause(bool pause)
    {
        // Check panel showing condition when game is resumed
        if (!pause)
        {
            // Runs on every resume, not just at launch, so the panel can appear after the game has
            // sat in the background for days.
            CheckShowCondition();
        }
    }

    // Finding the reviewPanel
    void Start()
    {
        // The panel must be a direct child named "ReviewPanel"; otherwise this throws and every
        // later check fails on a null panel.
        _reviewPanel = transform.Find("ReviewPanel").gameObject;
    }

    // Check if panel should be shown
    void CheckShowCondition()
    {

        // Gettting todays date
        long dateToday = DateTime.Now.Date.ToFileTimeUtc();
        // Get the length of 7 days
        long sevenDays = DateTime.Now.Date.AddDays(7).ToFileTimeUtc() - dateToday;

        // Gettting the last play date
        long lastPlayedTime = long.Parse(PlayerPrefs.GetString("SyranexLastPlayLong", long.MaxValue.ToString()));

        // Gettting playedtimes
        int playedTimes = PlayerPrefs.GetInt("SyranexTimesPlayed", 0);

        // Check play times and days conditionds are true
        if((dateToday - lastPlayedTime) > sevenDays && playedTimes >= 15)
        {
            // The default of long.MaxValue makes the day difference negative, so a player with no
            // stored last play date never sees the panel.
            _reviewPanel.SetActive(true);
        }
    }

    // Open up the link
    public void GoToReview()
    {
        Application.OpenURL("https://www.review.example");
    }

    // Close the message
    public void CloseReviewPanel()
    {
        _reviewPanel.SetActive(false);
    }
}
