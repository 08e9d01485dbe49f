/*
 * Builds a home screen that shows the player's profile and buttons linking to other games for the
 * current platform. LoadHomeScreenGamesData picks the matching platform entry. It then creates one
 * button per listed game other than this one and queues each icon link. SetupIconImages downloads
 * the icons one at a time, with LoadImage as the callback that fills the button at imageIndex and
 * then asks for the next icon, so the order of the queue and the order of the buttons must stay
 * matched. When the queue runs out, the working screen is released and allImagesLoaded is set,
 * which ShowPanel reads later. ShowPanel and UpdateScreen fill in the avatar, name, grade and
 * subject, CheckSubscription chooses between the play button and the subscribe panel, and each
 * game button opens its link only after a parental control prompt.
 */
using System.Collections;
using System.Collections.Generic;
using Syranex.UI;
using UnityEngine;
using UnityEngine.UI;
using Syranex.Sdk.Interface;
using System;
using Syranex.Core;
using Subject = Syranex.Core.Subject;

public class SyranexHomeGameScreen : MonoBehaviour
{

    /// <summary>
    /// Set by Awake so other code can reach this screen without holding a reference.
    /// </summary>
    public static SyranexHomeGameScreen Instance;

    public Image avatarImage;

    public Text playerName;
    public Text playerSubject;
    public Text playerGrade;
    public Text moreApps;
    public GameObject homeGameScreen;
    public GridLayoutGroup gamesPanel;
    public GameObject gameButton;
    public GameObject playButton;
    public GameObject subscribePanel;

    /// <summary>
    /// Becomes true once the icon chain has drained; ShowPanel then hides the working screen itself
    /// instead of waiting for SetupIconImages to do it.
    /// </summary>
    bool allImagesLoaded;

    /// <summary>
    /// Holds the icon links in the same order their buttons were added to gameLinkButtons;
    /// SetupIconImages takes one link per download step.
    /// </summary>
    private Queue<string> iconLinkList;

    /// <summary>
    /// Passed along with every icon request and never changed in this class.
    /// </summary>
    private int version;

    /// <summary>
    /// Position in gameLinkButtons of the button waiting for the current icon; LoadImage advances
    /// it after every download, whether or not that download succeeded.
    /// </summary>
    private int imageIndex;

    /// <summary>
    /// Created in Start, so Start must have run before LoadHomeScreenGamesData adds buttons to it.
    /// </summary>
    private List<Button> gameLinkButtons;

    void Awake()
    {
        // Any later copy logs a warning and destroys its component, so the first copy stays as
        // Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }

    /// <summary>
    /// Runs as a coroutine: after setup it yields once per frame for as long as the player creator
    /// is active and enabled.
    /// </summary>
    IEnumerator Start()
    {
        gameLinkButtons = new List<Button>();
        moreApps.text = SyranexSetupController.Instance.moreAppsText;
        while (SyranexPlayerCreator.Instance.isActiveAndEnabled == true)
        {
            yield return null;
        }
    }

    public void LoadHomeScreenGamesData(HomeScreenObj gamesData)
    {
        string runtimePlatform = "";
        int platformIndex = 0;
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        // Every platform other than iPhone and Android, the editor included, is treated as "ios".
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            runtimePlatform = "ios";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            runtimePlatform = "android";
        }
        else
        {
            runtimePlatform = "ios";
        }
        iconLinkList = new Queue<string>();
        if (gamesData != null)
        {
            // Only the first two platform entries are searched; with no match, no buttons are
            // made and the empty icon chain ends at once, so the working screen is hidden.
            if (gamesData.platforms.Count > 0 && string.Compare(gamesData.platforms[0].id, runtimePlatform) == 0)
            {
                platformIndex = 0;
            }
            else if (gamesData.platforms.Count > 1 && string.Compare(gamesData.platforms[1].id, runtimePlatform) == 0)
            {
                platformIndex = 1;
            }
            else
            {
                SetupIconImages();
                return;
            }
            for (int i = 0; i < gamesData.platforms[platformIndex].games.Count; i++)
            {
                // The game named in the settings as this one gets no button, so a list of five
                // games that includes it produces four buttons.
                if (string.Compare (gamesData.platforms [platformIndex].games [i].id, SyranexSetupController.Instance.GetSyranexSettings ().SyranexGameName) != 0) {
					GameObject go = Instantiate (gameButton);
					go.transform.SetParent (gamesPanel.transform);
					// SetParent keeps the world scale by default, so the local scale is reset here
					// to make the button match the grid's own scale.
					go.transform.localScale = Vector3.one;
					// The link is queued in the same step that adds the button, so icon i always
					// belongs to button i.
					iconLinkList.Enqueue (gamesData.platforms [platformIndex].games [i].iconlink);
					string gameUrl = string.Copy (gamesData.platforms [platformIndex].games [i].gameurl);
					string gameName = string.Copy (gamesData.platforms [platformIndex].games [i].id);

					// The lambda captures gameName and gameUrl, declared inside this iteration, so
					// each button opens its own game rather than the last one in the list.
					go.GetComponent<Button> ().onClick.AddListener (() => {
						OpenGameLink (gameName, gameUrl);
					});
					if (go != null) {
						gameLinkButtons.Add (go.GetComponent<Button> ());
					}
				}
            }
            // Starts the icon chain; each finished download goes through LoadImage, which comes
            // back here until the queue is empty.
            SetupIconImages();
        }
    }

    void SetupIconImages()
    {
        // The working screen is shown again at every step, so it stays up through the whole chain.
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        if (iconLinkList.Count > 0)
        {
            string iconLink = iconLinkList.Dequeue();
            SyranexDownloadHandler.instance.LoadImage(iconLink, version, LoadImage);
        }
        else
        {
            // The screen is unfrozen before it is hidden, and allImagesLoaded tells a later
            // ShowPanel that it may hide it as well.
            SyranexWorkingScreen.Instance.FreezeScreen = false;
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
            allImagesLoaded = true;
            // The subscription check runs only for users who have signed up.
            if (MonoInterface<UserInterface>.GetInstance().HasSignedUp())
            {
                SyranexFreeMode.Instance.CheckSubscription();
            }
        }
    }
    void OnEnable()
    {
    }

    void LoadImage(Texture2D inTexture)
    {
        // A null texture means the download failed; that button is not changed or activated here,
        // but the index still moves on so the next icon goes to the next button.
        if (inTexture != null)
        {
            // The sprite covers the whole texture with its pivot at the centre; a 128 by 128 icon
            // gives the rect 0, 0, 128, 128.
            gameLinkButtons[imageIndex].image.sprite = Sprite.Create(inTexture, new Rect(0.0f, 0.0f, inTexture.width, inTexture.height), new Vector2(0.5f, 0.5f));
            gameLinkButtons[imageIndex].gameObject.SetActive(true);
        }
        imageIndex++;
        SetupIconImages();
    }

    public void ClosePanel()
    {
        // The event is sent once per device, because the key is saved before sending and later
        // closes skip this block.
        if (!PlayerPrefs.HasKey("HomePlay"))
        {
            PlayerPrefs.SetInt("HomePlay", 1);
            Dictionary<string, object> analyticsInfo = new Dictionary<string, object>();
            analyticsInfo.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
            analyticsInfo.Add("date", DateTime.UtcNow.ToShortDateString());
            analyticsInfo.Add("deviceid", SyranexSetupController.Instance.DeviceId());
            analyticsInfo.Add("skip", SyranexSetupController.Instance.HasSkipped());
            AnalyticsHandler.instance.EventHomePlayButton(AnalyticsHandler.EventName.HomeScreen_PlayButton.ToString(), analyticsInfo);
        }
        // Closing hides the screen, clears the UI audio flag and restarts the start music as
        // looping.
        homeGameScreen.SetActive(false);
        SyranexAudioManager.IN_UI = false;
        SyranexUI.Instance.Toggle(false);
        SoundManager.instance.playMusicOnStart = true;
        SoundManager.instance.PlayMusic(SoundManager.instance.startMusic, true);
    }

    public void ShowPanel()
    {
        CheckSubscription();
        if (!SyranexSetupController.Instance.IsUserSubscribed())
        {
            Debug.Log("The subscription info is "+SyranexSetupController.Instance.IsUserSubscribed ());
            playButton.SetActive(false);
            subscribePanel.SetActive(true);
        }
        // This uses the same once-per-device pattern as ClosePanel, but with its own key for the
        // screen-reached event.
        if (!PlayerPrefs.HasKey("TrackHome")) {
            PlayerPrefs.SetInt("TrackHome", 1);
            Dictionary<string, object> analyticsInfo = new Dictionary<string, object>();
            analyticsInfo.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
            analyticsInfo.Add("date", DateTime.UtcNow.ToShortDateString());
            analyticsInfo.Add("deviceid", SyranexSetupController.Instance.DeviceId());
            analyticsInfo.Add("skip", SyranexSetupController.Instance.HasSkipped());
            AnalyticsHandler.instance.EventHomePlayButton(AnalyticsHandler.EventName.HomeScreen_Reached.ToString(), analyticsInfo);
        }
        // The screen is frozen while the profile fills in; it is released just below only if the
        // icons have already finished, and otherwise at the end of SetupIconImages.
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        SyranexWorkingScreen.Instance.FreezeScreen = true;
        // The avatar index is saved per player id and falls back to 0 when nothing has been saved.
        int avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, avatarImage, SyranexSettings.AvatarPose.Normal);
        playerName.text = MonoInterface<PlayerInterface>.GetInstance().GetPlayerName();
        // The label is the localised "GRADE" text, a space, and then the player's grade.
        playerGrade.text = SyranexLocalisation.Instance.GradeTexts["GRADE"] + " " + MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade();
        // Programming players get the "Prog" text; every other subject gets "Math".
        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
        {
            playerSubject.text = SyranexLocalisation.Instance.MathlabTexts["Prog"];
        }
        else
        {
            playerSubject.text = SyranexLocalisation.Instance.MathlabTexts["Math"];
        }
        homeGameScreen.SetActive(true);
        SyranexAudioManager.IN_UI = true;
        SyranexUI.Instance.Toggle(true);
        if (allImagesLoaded)
        {
            SyranexWorkingScreen.Instance.FreezeScreen = false;
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        }
    }

    /// <summary>
    /// Refreshes the same profile fields as ShowPanel, but does not change screen visibility, the
    /// working screen or analytics.
    /// </summary>
    public void UpdateScreen()
    {
        CheckSubscription();
        int avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, avatarImage, SyranexSettings.AvatarPose.Normal);
        playerName.text = MonoInterface<PlayerInterface>.GetInstance().GetPlayerName();
        playerGrade.text = SyranexLocalisation.Instance.GradeTexts["GRADE"] + " " + MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade();
        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
        {
            playerSubject.text = SyranexLocalisation.Instance.MathlabTexts["Prog"];
        }
        else
        {
            playerSubject.text = SyranexLocalisation.Instance.MathlabTexts["Math"];
        }
    }

    /// <summary>
    /// Exactly one of the play button and the subscribe panel is left active.
    /// </summary>
    public void CheckSubscription()
    {
        if (!SyranexSetupController.Instance.IsUserSubscribed())
        {
            playButton.SetActive(false);
            subscribePanel.SetActive(true);
        }
        else {
            playButton.SetActive(true);
            subscribePanel.SetActive(false);
        }
    }

    public void ShowMathlabScreen()
    {
        homeGameScreen.SetActive(false);
        GarteRix.Instance.ShowMathlabPanel();
    }

    /// <summary>
    /// The URL is opened only from the first callback, which runs once the parental check passes;
    /// the second callback is empty, so a failed or cancelled check does nothing.
    /// </summary>
    void OpenGameLink(string gameName, string gameUrl)
    {
        string copyURL = string.Copy(gameUrl);
        SyranexParentalControl.INSTANCE.ShowParentalControl(()=>
        {
            Dictionary<string, object> analyticsInfo = new Dictionary<string, object>();
            analyticsInfo.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
            analyticsInfo.Add("date", DateTime.UtcNow.ToShortDateString());
            analyticsInfo.Add("gamePressed", gameName);
            // This event adds the pressed game, the user and player ids and the subscription state
            // to the fields the other events send.
            analyticsInfo.Add("userid", MonoInterface<UserInterface>.GetInstance().GetUser().id);
            analyticsInfo.Add("playerid", MonoInterface<PlayerInterface>.GetInstance().GetPlayerId());
            analyticsInfo.Add("deviceid", SyranexSetupController.Instance.DeviceId());
            analyticsInfo.Add("isSubscribed", SyranexSetupController.Instance.IsUserSubscribed());
            AnalyticsHandler.instance.EventGameIconPressed(AnalyticsHandler.EventName.HomeScreen_Game_Pressed.ToString(), analyticsInfo);
            Application.OpenURL(copyURL);
        },()=>{

        }, true);
    }
}
