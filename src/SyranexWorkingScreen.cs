using UnityEngine;

/// <summary>
/// The full-screen "working" overlay shown while the SDK is busy. While FreezeScreen is set, a
/// request to hide it is ignored, so a long download keeps it up.
/// </summary>
public class SyranexWorkingScreen : MonoBehaviour
{
    public static SyranexWorkingScreen Instance;

    /// <summary>The overlay itself; the child WorkingPanel when not set in the inspector.</summary>
    public GameObject workingPanel;

    public bool FreezeScreen { get; set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            if (workingPanel == null)
            {
                workingPanel = transform.Find("WorkingPanel").gameObject;
            }
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void ToggleWorkingScreen(bool show)
    {
        if (!show && FreezeScreen)
        {
            return;
        }
        // The overlay is drawn above every other panel of its parent.
        if (show)
        {
            workingPanel.transform.SetAsLastSibling();
        }
        workingPanel.SetActive(show);
    }

    /// <summary>
    /// After a failed SDK call, returns to the screen that the current state allows: the
    /// registration screens without a user, player creation or choice without a player, else the
    /// Mathlab menu.
    /// </summary>
    public void TryToLoadDefaultEscapeMethod()
    {
        FreezeScreen = false;
        if (SyranexSetupController.Instance != null)
        {
            SyranexSetupController.Instance.ShowStartScreen();
        }
    }
}
