/*
 * Drives a Unity menu screen for choosing what to practise: it lists the player's topics, then the
 * levels and subtopics of a chosen topic, and stores the chosen subtopic before play starts. Topic
 * and level data come from StatisticInterface through GetTopics and GetLevels. Buttons are built
 * from prefabs under one content panel, and later passes find them again by the Name on each
 * SyranexTopic component and by child object names such as Progress, Star 1 and Outline.
 * Statistics are computed on a background thread in FetchStats, and only the newest fetch writes
 * _mainTopics and _levels and redraws stars and bars. _topicName and _levelName hold the view:
 * both empty is the topic list, a topic alone is its level list, and a level id means that level's
 * subtopics are open. Settings, FAQ and subscription panels are handled here too, and Start must
 * run first because it looks up the child objects every other method uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using TMPro;
using Syranex.Core;
using Subject = Syranex.Core.Subject;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Entities.Statistic;
using Syranex.Sdk.Interface;

public class GarteRix : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Set in Awake to the first instance; later instances remove themselves, so other components
    /// reach this screen through this field.
    /// </summary>
    public static GarteRix Instance;
    /// <summary>
    /// Set by CheckPictureSubtopicButtonImages from the player's current subtopic and read
    /// elsewhere as a global flag.
    /// </summary>
    public static bool ShowImageOnButton;

    public GameObject TopicPrefab;
    public GameObject LevelPrefab;
    public GameObject SubtopicPrefab;
    public GameObject subsPrefab;
    private GameObject _mathlabPanel;
    private GameObject _topicsTop;
    private GameObject _levelsTop;
    private RectTransform _scrollView;
    private Image _levelsImage;
    private Image _avatarImage;
    private Button _startPlayButton;
    public GameObject settingsPanel;
    public GameObject _helpPanel;
    public GameObject _privacyPanel;
    public GameObject _subscriptionPanel;
    public GameObject _homeGamesPanel;

    private GameObject _contentPanel;

    private TextMeshProUGUI _topicNameText;
    private TextMeshProUGUI _playerNameText;
    private TextMeshProUGUI _playerGradeText;
    private TextMeshProUGUI _playerGradeLevelsText;
    private TextMeshProUGUI _dataText;
    private TextMeshProUGUI _restoreText;
    private TextMeshProUGUI _unsubscribeText;
    private TextMeshProUGUI _bugText;
    private TextMeshProUGUI _helpText;
    private TextMeshProUGUI _moreSyranexText;

    public TextMeshProUGUI settingsText, faqText, subsText, privacyText, subsPanelTopText, subsOtherText, restoreText;

    public GameObject restoreButton;

    private string _topicName = "";
    private string _levelName = "";
    private string _subtopicId = "";
    /// <summary>
    /// -1 in _grade means "not read yet"; SetupGrade then loads the player's grade, and
    /// OpenUpdatePlayerPage puts -1 back so the next showing reads it again. _randomGrade records
    /// the grade at which mystery questions were picked.
    /// </summary>
    private int _grade = -1, _randomGrade = -1;
    private bool menuTextSetup = false;
    private float blinkingScale = 1f;
    private bool _googleClassroomTeacherFirstTime = false;

    /// <summary>
    /// Caches filled only by the newest FetchStats run and cleared whenever the list is rebuilt;
    /// null means no statistics are ready yet, and the UpdateStats overloads then do nothing.
    /// </summary>
    private List<Operation> _mainTopics;
    private List<Level> _levels;

    /// <summary>
    /// Incremented by every FetchStats call; a fetch applies its results only if its own copy still
    /// equals this value when its thread ends.
    /// </summary>
    private int _latestTicket = 0;
    /// <summary>
    /// True only for the Programming subject, as set in ShowMathlabPanel, and passed to every
    /// GetLevels call as the level-unlock flag.
    /// </summary>
    private bool _unlockLevel = false;
    /// <summary>
    /// False until the first ShowMathlabPanel that gets past the early returns; that first pass
    /// goes to the home screen and later passes show the topic list.
    /// </summary>
    private bool _firstTimeShowMathlab = false;
    /// <summary>
    /// Passed to SyranexStatistics.ToggleAllowEditPlayer on every ShowMathlabPanel;
    /// DisableAllowEditPlayer clears it and StartPlay, Home and the first showing set it again.
    /// </summary>
    private bool _allowEditPlayer = true;
    /// <summary>
    /// Written only when a subtopic toggle turns on; the level number goes with the id so the same
    /// subtopic under two levels can be told apart when outlines are drawn.
    /// </summary>
    private string _selectedSubtopicId, _selectedLevelNumber;
    private string _videoUrl;

    private GameObject _videoImagePlaceholder;
    private VideoPlayer _videoPlayer;
    /// <summary>
    /// Audio output mode as set on the video player in the scene, saved in Start so
    /// ShowSubscribedScreen can restore it after SubscriptionClose switches audio off.
    /// </summary>
    private VideoAudioOutputMode _videoAudioOutputMode;
    private AudioSource _videoAudio;
    private const string _googlePlayURL = "https://play.google.com/store/account/subscriptions";
    private const string _appStoreURL = "https://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/DirectAction/manageSubscriptions";
    private const string _privacyURL = "http://learning-apps.example/privacy-policy/";
    private const string _supportURL = "http://learning-apps.example/support/";
    private const string _subscriptionURL = "http://learning-apps.example/subscription/";
    private const string _portfolioURL = "http://learning-apps.example/portfolio/";

    /// <summary>
    /// _statsDownloaded is true only after a subtopic statistics download has finished for the
    /// subject that was active when it began. _statsDownloadedFirstTime is kept in PlayerPrefs and,
    /// while false, leaves loading images on the topic buttons.
    /// </summary>
    private bool _statsDownloaded = false;
    private bool _statsDownloadedFirstTime;

    // Use this for initialization
    void Awake()
    {

        // Destroy(this) removes only this component from a duplicate, not its GameObject.
        if (Instance == null)
            Instance = this;
        else
        {
            Debug.LogWarning(GetType().ToString() + " already exists!");
            Destroy(this);
        }

        Destroy(restoreButton);

    }

    /// <summary>
    /// Every lookup below goes by child object name, so renaming or moving one of these objects in
    /// the scene makes Find return null and the next member access throws.
    /// </summary>
    void Start()
    {
        _mathlabPanel = transform.Find("MathPanel").gameObject;
        _topicsTop = _mathlabPanel.transform.Find("TopicsTop").gameObject;
        _levelsTop = _mathlabPanel.transform.Find("LevelsTop").gameObject;
        _scrollView = _mathlabPanel.transform.Find("Scroll View").GetComponent<RectTransform>();
        _levelsImage = _levelsTop.transform.Find("TopicImage").GetComponent<Image>();

        _avatarImage = _topicsTop.transform.Find("AvatarImage").GetComponent<Image>();
        _playerNameText = _topicsTop.transform.Find("PlayerNameText").GetComponent<TextMeshProUGUI>();
        _playerGradeText = _topicsTop.transform.Find("PlayerGradeText").GetComponent<TextMeshProUGUI>();
        _playerGradeLevelsText = _levelsTop.transform.Find("Grade").GetComponent<TextMeshProUGUI>();
        _startPlayButton = _levelsTop.transform.Find("PlayButton").GetComponent<Button>();

        // The first child of the scroll view's viewport is the container all topic, level and
        // subtopic buttons are added to.
        _contentPanel = _scrollView.transform.Find("Viewport").GetChild(0).gameObject;

        _topicNameText = _levelsTop.transform.Find("TopicNameText").GetComponent<TextMeshProUGUI>();

        // The FAQ answers all sit in the help panel's scroll content; OnPointerClick and
        // PressedFAQListItem work with the references taken from here.
        Transform textBackGround = _helpPanel.transform.Find("Scroll View").Find("Viewport").Find("Content").transform;

        _dataText = textBackGround.Find("DataText").GetComponent<TextMeshProUGUI>();

        GameObject go = textBackGround.Find("Restore").gameObject;
        Debug.LogError("go name  " + go.name, go);
        go.SetActive(false);

        _restoreText = textBackGround.Find("RestoreText").GetComponent<TextMeshProUGUI>();
        _restoreText.gameObject.SetActive(false);
        _unsubscribeText = textBackGround.Find("UnsubscribeText").GetComponent<TextMeshProUGUI>();
        _bugText = textBackGround.Find("BugText").GetComponent<TextMeshProUGUI>();
        _helpText = textBackGround.Find("HelpText").GetComponent<TextMeshProUGUI>();
        _moreSyranexText = textBackGround.Find("MoreSyranexText").GetComponent<TextMeshProUGUI>();

        // Stored as 1 or 0; any value other than 1 reads as false.
        _statsDownloadedFirstTime = PlayerPrefs.GetInt("SyranexStatsDownloadedFirstTime", 0) == 1 ? true : false;

        _videoPlayer = _subscriptionPanel.transform.Find("Movie").GetComponent<VideoPlayer>();
        _videoAudioOutputMode = _videoPlayer.audioOutputMode;

        // The placeholder image is hidden at start.
        _videoImagePlaceholder = _subscriptionPanel.transform.Find("Movie").Find("Image").gameObject;
        _videoImagePlaceholder.SetActive(false);

        // Runs last because it reads the public text fields and the help panel children looked up
        // above.
        LocalisePanel();
    }

    public GameObject GetMathPanel
    {
        get
        {
            return _mathlabPanel;
        }
    }

    /// <summary>
    /// Stops the subscription video when the app is paused and plays it again on resume, whenever
    /// the player exists, whether or not the subscription panel is open.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (_videoPlayer != null)
        {
            if (isPaused)
            {
                _videoPlayer.Stop();
            }
            else
            {
                _videoPlayer.Play();
            }
        }
    }

    /// <summary>
    /// Hides the menu and hands over to the statistics panel with the current grade, the sign-up
    /// state and the classroom type stored in PlayerPrefs (0 when unset).
    /// </summary>
    public void OpenStatistics()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _mathlabPanel.SetActive(false);
        int googleClassroomType = PlayerPrefs.GetInt("syranex_googleClassroomType", 0);
        SyranexStatistics.Instance.ShowStatisticsPanel(_grade, MonoInterface<UserInterface>.GetInstance().HasSignedUp(), googleClassroomType);
    }

    /// <summary>
    /// Handles taps on links in the FAQ answers. The object under the pointer is matched by name to
    /// one of the answer texts; any other name leaves textBox null and the tap is ignored.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        TextMeshProUGUI textBox = null;
        switch (eventData.pointerEnter.name)
        {
            case "RestoreText":
                textBox = _restoreText.transform.GetComponent<TextMeshProUGUI>();
                break;
            case "DataText":
                textBox = _dataText.transform.GetComponent<TextMeshProUGUI>();
                break;
            case "UnsubscribeText":
                textBox = _unsubscribeText.transform.GetComponent<TextMeshProUGUI>();
                break;
            case "BugText":
                textBox = _bugText.transform.GetComponent<TextMeshProUGUI>();
                break;
            case "HelpText":
                textBox = _helpText.transform.GetComponent<TextMeshProUGUI>();
                break;
            case "MoreSyranexText":
                textBox = _moreSyranexText.transform.GetComponent<TextMeshProUGUI>();
                break;
        }

        if (textBox != null)
        {
            // TextMesh Pro returns -1 when no link lies under the pointer; the null camera
            // argument is the form used for a screen-space overlay canvas.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(textBox, Input.mousePosition, null);
            if (linkIndex != -1)
            {
                TMP_LinkInfo linkInfo = textBox.textInfo.linkInfo[linkIndex];
                // The link's visible text, not its id, is what gets opened as the URL, so the link
                // text in the answer must itself be the address.
                Application.OpenURL(linkInfo.GetLinkText());
            }
        }
    }

    /// <summary>
    /// Accordion toggle for one FAQ row: the row's object name picks the answer text by substring,
    /// the answer is shown or hidden, and the row's Arrow child is turned and tinted to match. Open
    /// means 270 degrees and the highlight colour; closed means 0 degrees and white. The tests run
    /// in order, so a name containing two keys takes the first branch.
    /// </summary>
    public void PressedFAQListItem(GameObject go)
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        string selectedItemName = go.name;
        Transform arrowObj = go.transform.Find("Arrow");
        float arrowZAngle = 0;
        // Stays default(Color), which is fully transparent black, if the name matches no branch,
        // so the arrow of an unknown row becomes invisible.
        Color arrowColor = default(Color);
        Color highlightedColorVal = new Color(0.95f, 0.74f, 0.05f);

        if (selectedItemName.Contains("Restore"))
        {
            if (_restoreText.gameObject.activeSelf)
            {
                _restoreText.gameObject.SetActive(false);
                arrowColor = Color.white;
            }
            else
            {
                _restoreText.gameObject.SetActive(true);
                arrowZAngle = 270;
                arrowColor = highlightedColorVal;
            }
        }
        else if (selectedItemName.Contains("Data"))
        {
            if (_dataText.gameObject.activeSelf)
            {
                _dataText.gameObject.SetActive(false);
                arrowColor = Color.white;
            }
            else
            {
                _dataText.gameObject.SetActive(true);
                arrowZAngle = 270;
                arrowColor = highlightedColorVal;
            }
        }
        else if (selectedItemName.Contains("Unsubscribe"))
        {
            if (_unsubscribeText.gameObject.activeSelf)
            {
                _unsubscribeText.gameObject.SetActive(false);
                arrowColor = Color.white;
            }
            else
            {
                _unsubscribeText.gameObject.SetActive(true);
                arrowZAngle = 270;
                arrowColor = highlightedColorVal;
            }
        }
        else if (selectedItemName.Contains("Bug"))
        {
            if (_bugText.gameObject.activeSelf)
            {
                _bugText.gameObject.SetActive(false);
                arrowColor = Color.white;
            }
            else
            {
                _bugText.gameObject.SetActive(true);
                arrowZAngle = 270;
                arrowColor = highlightedColorVal;
            }
        }
        else if (selectedItemName.Contains("Help"))
        {
            if (_helpText.gameObject.activeSelf)
            {
                _helpText.gameObject.SetActive(false);
                arrowColor = Color.white;
            }
            else
            {
                _helpText.gameObject.SetActive(true);
                arrowZAngle = 270;
                arrowColor = highlightedColorVal;
            }
        }
        else if (selectedItemName.Contains("MoreSyranex"))
        {
            if (_moreSyranexText.gameObject.activeSelf)
            {
                _moreSyranexText.gameObject.SetActive(false);
                arrowColor = Color.white;
            }
            else
            {
                _moreSyranexText.gameObject.SetActive(true);
                arrowZAngle = 270;
                arrowColor = highlightedColorVal;
            }
        }

        // eulerAngles sets the world rotation, so the arrow ends at exactly 0 or 270 degrees
        // whatever its parents are turned by.
        arrowObj.transform.eulerAngles = new Vector3(0, 0, arrowZAngle);
        arrowObj.GetComponent<Image>().color = arrowColor;
    }

    public void GoToManageSubscriptions()
    {
        Application.OpenURL(_googlePlayURL);
    }

    /// <summary>
    /// The menu is hidden before the parental check opens; passing the check opens settings through
    /// MenuOpen, and cancelling shows the menu panel again.
    /// </summary>
    public void SettingsButtonPressed()
    {
        _mathlabPanel.SetActive(false);
        SyranexParentalControl.INSTANCE.ShowParentalControl(new Action(MenuOpen), new Action(() =>
        {
            _mathlabPanel.SetActive(true);
        }), true);
    }

    void MenuOpen()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        settingsPanel.SetActive(true);
    }

    /// <summary>
    /// ShowMathlabPanel runs the full refresh, including its early returns to the statistics
    /// screen, before the settings panel is hidden.
    /// </summary>
    public void MenuClose()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        ShowMathlabPanel();
        settingsPanel.SetActive(false);
    }

    public void HelpOpen()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _helpPanel.SetActive(true);
    }

    /// <summary>
    /// Help opens only after the parental check passes; the empty second delegate means cancelling
    /// leaves the screen as it is.
    /// </summary>
    public void OnHelpClicked()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        SyranexParentalControl.INSTANCE.ShowParentalControl(
            delegate
            {
                _helpPanel.SetActive(true);
            },
        delegate
        {
        },
            true);
    }

    /// <summary>
    /// Starts the player-picker coroutine on this component; the two actions are the callbacks for
    /// logging in a new player and for finishing a player update.
    /// </summary>
    public void ChangePlayer()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        StartCoroutine(SyranexPickPlayer.Instance.ShowPickPlayerPanel(true,
            new Action( SyranexPickPlayer.Instance.LoginWithNewPlayerFromMathlab),
            new Action(SyranexSetupController.Instance.FinishedUpdatePlayer)));
    }

    public void HideMathlabAndMenuPanels()
    {
        _mathlabPanel.SetActive(false);
        settingsPanel.SetActive(false);
        transform.GetComponent<SyranexHomeGameScreen>().ShowPanel();
    }

    public void HelpClose()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _helpPanel.SetActive(false);
    }

    public void PrivacyOpen()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        Application.OpenURL(_privacyURL);
    }

    /// <summary>
    /// A non-empty "syranex_Purchased" value takes the subscribed path, which plays the video and
    /// shows the account email; an empty value hands off to SyranexFreeMode. The working screen
    /// turned on here is turned off again by ShowSubscribedScreen on the subscribed path.
    /// </summary>
    public void SubscriptionOpen()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        string purchased = PlayerPrefs.GetString("syranex_Purchased", "");
        if (!String.IsNullOrEmpty(purchased))
        {
            _videoUrl = SyranexSetupController.Instance.videoUrl;
            _videoPlayer.url = _videoUrl;
            StartCoroutine(ShowSubscribedScreen());
        }
        else
        {
            SyranexFreeMode.Instance.openSubscription();
        }
    }

    /// <summary>
    /// Waits one frame, starts preparing the video if needed, then waits a fixed 2.5 seconds rather
    /// than for the prepared state before playing.
    /// </summary>
    IEnumerator ShowSubscribedScreen()
    {
        yield return new WaitForEndOfFrame();
        if (!_videoPlayer.isPrepared)
        {
            _videoPlayer.Prepare();
        }
        yield return new WaitForSeconds(2.5f);
        _videoPlayer.skipOnDrop = true;
        // Undoes the VideoAudioOutputMode.None set by SubscriptionClose, so sound plays again on
        // every reopening.
        _videoPlayer.audioOutputMode = _videoAudioOutputMode;
        _videoPlayer.Play();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        // The panel's Text child shows the signed-in user's email; GetUser() must return a user
        // here.
        _subscriptionPanel.transform.Find("Text")
             .GetComponent<TextMeshProUGUI>().text = MonoInterface<UserInterface>.GetInstance().GetUser().Email;
        _subscriptionPanel.SetActive(true);
    }

    public void SubscriptionClose()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _videoPlayer.Stop();
        // Audio output is turned off on close; the next opening turns the scene's mode back on.
        _videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        _subscriptionPanel.SetActive(false);
    }

    /// <summary>
    /// The coroutine runs synchronously up to its first yield, so terms check and working screen
    /// happen before the questions-base test below.
    /// </summary>
    public void ShowLoadScreenForMathlab()
    {
        SyranexFreeMode.Instance.Setup();
        StartCoroutine(SaveQuestionsThenShowMathlab());
        if (SyranexQuestionsBase.Instance == null)
        { // if there are no questions, we load once more
            SyranexSetupController.Instance.LoadQuestionsPanel(MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject);
        }
    }

    /// <summary>
    /// Shows the working screen, starts the sound download for the player's grade, then polls the
    /// stored "syranex_baseSaved" value every 0.1 seconds until it reaches 2.0. If it was below 2.0
    /// at the start, the persisted first-stats flag is cleared so loading images show again.
    /// Programming players then get their subtopic set from the stored level and earlier questions
    /// marked as seen, before the menu is shown.
    /// </summary>
    IEnumerator SaveQuestionsThenShowMathlab()
    {
        SyranexTerms.Instance.CheckTerms();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        yield return new WaitForEndOfFrame();
        SyranexSetupController.Instance.DownloadSounds(MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade());
        // GetFloat returns 0 for a missing key, so a missing value keeps the loop below waiting
        // until something else writes it.
        float percentSaved = PlayerPrefs.GetFloat("syranex_baseSaved");
        if (percentSaved < 2.0f)
        {
            _statsDownloadedFirstTime = false;
            PlayerPrefs.SetInt("SyranexStatsDownloadedFirstTime", 0);
            PlayerPrefs.Save();
        }

        while (percentSaved < 2.0f)
        {
            yield return new WaitForSeconds(0.1f);
            percentSaved = PlayerPrefs.GetFloat("syranex_baseSaved");
        }

        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
        {
            // Stored per player id: the current programming level defaults to 1 and the count of
            // questions seen in it defaults to 0.
            int level = PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 1);
            int questionsSeen = PlayerPrefs.GetInt("syranex_QuestionsSeenInLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
            string subtopicId = MonoInterface<QuestionInterface>.GetInstance().GetSubtopicIdForProgrammingLevel(level);

            // Waits for the subtopic to be sent before marking questions, so statistics are
            // updated for the subtopic just set.
            yield return StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().SetPlayerSubtopic(subtopicId,
                SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(), Subject.SubjectType.Programming,
                SyranexErrorHandler.OnSetPlayerSubtopicInfo, SyranexErrorHandler.OnSetPlayerSubtopicError));

            MonoInterface<StatisticInterface>.GetInstance().MarkAllQuestionsBeforeLevelAsSeen(level, questionsSeen, MonoInterface<PlayerInterface>.GetInstance().GetPlayer());
        }

        ShowMathlabPanel();
    }

    /// <summary>
    /// Puts the Mathlab panel in the front and initializes all its fields.
    /// </summary>
    public void ShowMathlabPanel()
    {
        // Moving this transform last among its siblings draws it on top of the other panels under
        // the same parent.
        transform.SetAsLastSibling();
        SyranexUI.Instance.Toggle(true);


        SyranexAudioManager.IN_UI = true;

        // A stored type above 1 sends the first showing of this instance straight to the
        // statistics panel; the flag limits that to once per instance, and later calls build the
        // menu as usual.
        int type = PlayerPrefs.GetInt("syranex_googleClassroomType", 0);
        if (type > 1 && !_googleClassroomTeacherFirstTime)
        {
            _googleClassroomTeacherFirstTime = true;
            SyranexStatistics.Instance.ShowStatisticsPanel(_grade, true, type);
            return;
        }

        // Coming back from the player page opened by OpenUpdatePlayerPageFromStatistics returns to
        // refreshing statistics instead of the menu, and the flag is cleared so this happens once.
        if (SyranexPlayerCreator.Instance.GetCameFromStatistics())
        {
            SyranexPlayerCreator.Instance.SetCameFromStatistics(false);
            StartCoroutine(SyranexStatistics.Instance.StartupdatingStats());
            return;
        }

        // Cached statistics belong to the previous player or subject, so they are dropped before
        // the list is rebuilt.
        _mainTopics = null;
        _levels = null;

        _topicsTop.SetActive(true);
        _levelsTop.SetActive(false);

        SyranexStatistics.Instance.ToggleAllowEditPlayer(_allowEditPlayer);

        // Setting isOn from code also fires the toggles' change events; SwitchToMathSubject and
        // SwitchToProgSubject check the current subject, so these writes change nothing.
        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Math)
        {
            _topicsTop.transform.Find("ProgSubjectToggle").GetComponent<Toggle>().isOn = false;
            _topicsTop.transform.Find("MathSubjectToggle").GetComponent<Toggle>().isOn = true;
            _unlockLevel = false;
        }
        else if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
        {
            _topicsTop.transform.Find("MathSubjectToggle").GetComponent<Toggle>().isOn = false;
            _topicsTop.transform.Find("ProgSubjectToggle").GetComponent<Toggle>().isOn = true;
            _unlockLevel = true;
        }


        // Avatar index is kept per player id in PlayerPrefs; 0 is used when none was saved.
        int currentAvatar = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(currentAvatar, _avatarImage, SyranexSettings.AvatarPose.Normal);
        _topicName = "";
        _levelName = "";

        Subtopic _playerSubtopic = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic();
        // With no subtopic on the player, _subtopicId keeps its earlier value.
        if (_playerSubtopic != null)
        {
            _subtopicId = _playerSubtopic.id;
        }

        SetupPlayerName();
        SetupGrade();

        // Destroy is deferred to the end of the frame, so these children still count in childCount
        // until then; StartShowTopics waits for the frame's end before adding new buttons.
        for (int i = 0; i < _contentPanel.transform.childCount; i++)
        {
            Destroy(_contentPanel.transform.GetChild(i).gameObject);
        }
        // After the first showing, the topic list opens unless the home games panel is visible.
        // The first showing goes to the home screen and loads a question instead, and turns
        // editing of the player back on.
        if (_firstTimeShowMathlab && !_homeGamesPanel.activeSelf)
        {
            _mathlabPanel.SetActive(true);
            StartCoroutine(StartShowTopics());
        }
        else
        {
            _firstTimeShowMathlab = true;
            _allowEditPlayer = true;

            transform.GetComponent<SyranexHomeGameScreen>().ShowPanel();
            StartCoroutine(StartLoadNextQuestion());
        }

    }

    /// <summary>
    /// Deferred by one frame so the panel switch above has taken effect before the next question
    /// starts loading.
    /// </summary>
    IEnumerator StartLoadNextQuestion()
    {
        yield return new WaitForEndOfFrame();
        StartCoroutine(SyranexQuestionsBase.Instance.LoadNextQuestion());
    }

    void SetupPlayerName()
    {
        string name = MonoInterface<PlayerInterface>.GetInstance().GetPlayerName();
        _playerNameText.text = name.ToUpper();
    }

    /// <summary>
    /// Builds the topic list, starts one FetchStats at once from whatever statistics are on hand,
    /// downloads subtopic statistics, and fetches again afterwards. The second fetch and the flag
    /// updates run only if the subject is still the one read at the start; a subject switch during
    /// the download leaves them undone.
    /// </summary>
    IEnumerator StartShowTopics()
    {
        _statsDownloaded = false;
        Subject.SubjectType currentSubject = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject;
        yield return new WaitForEndOfFrame();
        ShowTopics(false);

        StartCoroutine(FetchStats());

        yield return StartCoroutine(MonoInterface<StatisticInterface>.GetInstance().DownloadSubtopicStatistic(MonoInterface<PlayerInterface>.GetInstance().GetPlayer()));
        if (currentSubject == MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject)
        {
            _statsDownloaded = true;

            SyranexStatistics.Instance.FinishedDownloadingStats();
            // On the first download ever for this install, loading images are switched off on the
            // topic buttons if the topic list is still open, and the persisted flag is set so
            // buttons built later are created without them.
            if (!_statsDownloadedFirstTime)
            {
                if (String.IsNullOrEmpty(_topicName))
                {
                    for (int i = 0; i < _contentPanel.transform.childCount; i++)
                    {
                        var childPanel = _contentPanel.transform.GetChild(i);
                        var topicButton = childPanel.GetComponent<SyranexTopic>();
                        if (topicButton != null)
                        {
                            var loadImage = childPanel.Find("LoadImage");
                            if (loadImage != null)
                            {
                                loadImage.GetComponent<Image>().enabled = false;
                            }
                        }
                    }
                }
                _statsDownloadedFirstTime = true;
                PlayerPrefs.SetInt("SyranexStatsDownloadedFirstTime", 1);
                PlayerPrefs.Save();
            }
            // A second fetch after the download so progress and stars show the newly downloaded
            // values; the ticket check in FetchStats drops the earlier fetch if it ends later.
            StartCoroutine(FetchStats());

        }
    }

    public bool IsStatsDownloaded()
    {
        return _statsDownloaded;
    }


    /// <summary>
    /// Starts the coroutine to download the latest statistic in a parallel thread. After it was successfull it will calulate the progress for the topics.
    /// </summary>
    /// <returns></returns>
    IEnumerator FetchStats()
    {
        _latestTicket++;

        // Copied because _latestTicket may be bumped by a newer fetch while this one is still
        // running.
        int ticket = _latestTicket;

        bool fetchOk = true;

        int playerLevel = PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 1);
        // The selection is read, and the results kept, here so the worker touches no field that
        // the main thread changes; only the latest fetch stores its results below.
        string topicName = _topicName, levelName = _levelName;
        List<Operation> topics = null;
        List<Level> levels = null;
        // The worker runs while this coroutine polls it every 0.1 seconds, so the main thread is
        // not blocked; topics, levels and fetchOk are captured locals the worker writes and the
        // coroutine reads after the thread has ended.
        Thread t = new Thread(
            delegate ()
            {
                Thread.CurrentThread.IsBackground = true;  // this is to shutdown the thread when the application closes 

                try
                {
                    // The branch depends on the selection state when the fetch starts: no
                    // topic selected fetches topics, a topic without an open level fetches its
                    // levels, and with a level open nothing is fetched.
                    if (String.IsNullOrEmpty(topicName))
                    {
                        topics = GetTopics(true);
                    }
                    else if (String.IsNullOrEmpty(levelName))
                    {
                        levels = GetLevels(topicName, true, _unlockLevel, playerLevel);
                    }
                }
                catch (Exception e)
                {
                    // Any exception on the worker is caught here, because an exception left
                    // uncaught on a plain thread ends the process; the coroutine then applies
                    // nothing.
                    fetchOk = false;

                    Debug.LogError("Error in FillStatsForCurrentTopics: " + e.Message + " with stack trace: " + e.StackTrace);
                }

            });

        t.Start();
        if (t != null)
        {
            while (t.IsAlive)
            {
                yield return new WaitForSeconds(0.1f);
            }

            // Example: SelectTopic starts fetch ticket 3 and TopicBack then causes ticket 4; if 3
            // ends last, 3 != 4 and its levels are dropped. Results are stored only when not null,
            // so a fetch that computed nothing keeps the older cache.
            if (ticket == _latestTicket && fetchOk == true)
            {
                if (topics != null) _mainTopics = topics;
                if (levels != null) _levels = levels;

                // What is redrawn follows the current selection, not the one the fetch started
                // with: the topic list gets topic progress, and a topic view gets its header bar
                // plus level and subtopic stars.
                if (String.IsNullOrEmpty(_topicName))
                {
                    if (_mainTopics != null)
                        UpdateStats(_mainTopics);
                }
                else if (String.IsNullOrEmpty(_levelName))
                {
                    if (_mainTopics != null)
                        UpdateTopicStats(_mainTopics, _topicNameText.text);
                    UpdateStats(_levels);
                }
            }
        }
    }

    /// <summary>
    /// Sets the header progress bar of the level view by resizing the Progress object to a fraction
    /// of its first child's width, so the child is cut off by the RectMask2D. Programming uses the
    /// stored level: level 6 gives (6 - 1) / 20 = 0.25. Math uses the matching topic's covered over
    /// total levels: 3 of 4 gives 0.75. With no match, or null topics, the bar is set to zero width
    /// and its mask and image are turned off.
    /// </summary>
    void UpdateTopicStats(List<Operation> topics, string name)
    {
        bool levelFound = false;
        if (topics != null)
        {
            if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
            {
                int playerLevel = PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 1) - 1;
                Transform progress = _levelsTop.transform.Find("Progress");
                float percent = playerLevel / 20f;
                RectTransform progressSize = progress.GetChild(0).GetComponent<RectTransform>();
                progress.GetComponent<RectTransform>().sizeDelta = new Vector2(progressSize.sizeDelta.x * percent, progressSize.sizeDelta.y);
                progress.GetComponent<RectMask2D>().enabled = true;
                progress.GetChild(0).GetComponent<Image>().enabled = true;
                levelFound = true;
            }
            else
            {
                foreach (Operation topic in topics)
                {
                    // Topics with nothing covered are skipped, so they end in the !levelFound
                    // branch with an empty bar.
                    if (topic.LevelsTotal > 0 && topic.LevelsCovered > 0)
                    {
                        if (name.Equals(topic.LocalisedName))
                        {
                            levelFound = true;
                            Transform progress = _levelsTop.transform.Find("Progress");
                            float percent = topic.LevelsCovered / (float)topic.LevelsTotal;
                            RectTransform progressSize = progress.GetChild(0).GetComponent<RectTransform>();
                            progress.GetComponent<RectTransform>().sizeDelta = new Vector2(progressSize.sizeDelta.x * percent, progressSize.sizeDelta.y);
                            progress.GetComponent<RectMask2D>().enabled = true;
                            progress.GetChild(0).GetComponent<Image>().enabled = true;
                        }
                    }
                }
            }
        }
        if (!levelFound)
        {
            Transform progress = _levelsTop.transform.Find("Progress");
            RectTransform progressSize = progress.GetChild(0).GetComponent<RectTransform>();
            progress.GetComponent<RectTransform>().sizeDelta = new Vector2(0, progressSize.sizeDelta.y);
            progress.GetComponent<RectMask2D>().enabled = false;
            progress.GetChild(0).GetComponent<Image>().enabled = false;
        }
    }

    /// <summary>
    /// Uses the cached topic list, which may still be null or hold old values, so the bar is
    /// refreshed again once FetchStats finishes.
    /// </summary>
    void ResetLevelsTopProgress(string name)
    {
        UpdateTopicStats(_mainTopics, name);
    }

    /// <summary>
    /// Fills progress text, progress bar and stars on topic buttons whose SyranexTopic name equals
    /// a topic's localised name. Only positive progress changes anything, and images are only ever
    /// turned on here, never off. Example: 3 of 4 levels covered gives 0.75, which shows
    /// StarBackground, Star 1 and Star 2, while Star 3 needs 0.8.
    /// </summary>
    void UpdateStats(List<Operation> topics)
    {
        if (topics != null)
        {
            for (int i = 0; i < _contentPanel.transform.childCount; i++)
            {
                var childPanel = _contentPanel.transform.GetChild(i);
                var topicButton = childPanel.GetComponent<SyranexTopic>();
                if (topicButton != null)
                {
                    foreach (Operation topic in topics)
                    {
                        if (topicButton.Name.Equals(topic.LocalisedName))
                        {
                            float percentTmp = 0;
                            if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
                            {
                                // Programming uses the stored level for every topic: stored level
                                // 1 gives 0 and leaves the button untouched, stored level 11 gives
                                // 0.5.
                                percentTmp = (PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 1) - 1) / 20f;
                            }
                            else
                            {
                                if (topic.LevelsTotal > 0 && topic.LevelsCovered > 0)
                                {
                                    percentTmp = topic.LevelsCovered / (float)topic.LevelsTotal;
                                }
                            }
                            if (percentTmp > 0)
                            {
                                for (int j = 0; j < topicButton.transform.childCount; j++)
                                {
                                    var fieldPanel = topicButton.transform.GetChild(j);
                                    if (fieldPanel.name.Equals("ProgressText"))
                                    {
                                        // The text shows the topic's covered and total level
                                        // counts for both subjects.
                                        fieldPanel.GetComponent<Text>().text = "" + topic.LevelsCovered + " / " + topic.LevelsTotal;
                                    }
                                    else if (fieldPanel.name.Equals("Progress") && percentTmp > 0)
                                    {
                                        RectTransform progressSize = fieldPanel.GetChild(0).GetComponent<RectTransform>();
                                        fieldPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(progressSize.sizeDelta.x * percentTmp, progressSize.sizeDelta.y);
                                        fieldPanel.GetComponent<RectMask2D>().enabled = true;
                                        fieldPanel.GetChild(0).GetComponent<Image>().enabled = true;
                                    }

                                    if (fieldPanel.name.Equals("StarBackground"))
                                    {
                                        fieldPanel.GetComponent<Image>().enabled = true;
                                    }
                                    else if (fieldPanel.name.Equals("Star 1"))
                                    {
                                        fieldPanel.GetComponent<Image>().enabled = true;
                                    }
                                    else if (fieldPanel.name.Equals("Star 2"))
                                    {
                                        if (percentTmp >= 0.6f)
                                        {
                                            fieldPanel.GetComponent<Image>().enabled = true;
                                        }
                                    }
                                    else if (fieldPanel.name.Equals("Star 3"))
                                    {
                                        if (percentTmp >= 0.8f)
                                        {
                                            fieldPanel.GetComponent<Image>().enabled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills stars on the buttons in the level view. Button names that parse as an integer are
    /// level buttons and are matched by level number; all others are subtopic buttons, matched by
    /// subtopic localised name in any level's statistics. Images are only turned on, never off.
    /// </summary>
    void UpdateStats(List<Level> levels)
    {
        if (levels != null)
        {
            for (int i = 0; i < _contentPanel.transform.childCount; i++)
            {
                var childPanel = _contentPanel.transform.GetChild(i);
                var topicButton = childPanel.GetComponent<SyranexTopic>();
                if (topicButton != null)
                {
                    foreach (Level level in levels)
                    {
                        // If the name is an int it must be a level.
                        int tmpInt = 0;
                        if (int.TryParse(topicButton.Name, out tmpInt))
                        {
                            // Level buttons: more than 0 stars shows StarBackground and Star 1,
                            // more than 1 shows Star 2, more than 2 shows Star 3; 2 stars, for
                            // example, lights all but Star 3.
                            if (tmpInt == level.LevelNumber)
                            {
                                for (int j = 0; j < topicButton.transform.childCount; j++)
                                {
                                    var fieldPanel = topicButton.transform.GetChild(j);

                                    if (fieldPanel.name.Equals("StarBackground"))
                                    {
                                        if (level.Stars > 0)
                                        {
                                            fieldPanel.GetComponent<Image>().enabled = true;
                                        }
                                    }
                                    else if (fieldPanel.name.Equals("Star 1"))
                                    {
                                        if (level.Stars > 0)
                                        {
                                            fieldPanel.GetComponent<Image>().enabled = true;
                                        }
                                    }
                                    else if (fieldPanel.name.Equals("Star 2"))
                                    {
                                        if (level.Stars > 0 && level.Stars > 1)
                                        {
                                            fieldPanel.GetComponent<Image>().enabled = true;
                                        }
                                    }
                                    else if (fieldPanel.name.Equals("Star 3"))
                                    {
                                        if (level.Stars > 0)
                                        {
                                            if (level.Stars > 2)
                                            {
                                                fieldPanel.GetComponent<Image>().enabled = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (SubtopicStatistic subtopic in level.SubtopicStats)
                            {
                                if (topicButton.Name.Equals(subtopic.LocalisedName))
                                {
                                    for (int j = 0; j < topicButton.transform.childCount; j++)
                                    {
                                        var fieldPanel = topicButton.transform.GetChild(j);

                                        // Subtopics need at least 5 answers before any star shows;
                                        // then 60 percent correct adds Star 2 and 80 percent adds
                                        // Star 3, so 6 answers at 70 percent give two stars.
                                        if (fieldPanel.name.Equals("StarBackground"))
                                        {
                                            if (subtopic.AnswersCount >= 5)
                                            {
                                                fieldPanel.GetComponent<Image>().enabled = true;
                                            }
                                        }
                                        else if (fieldPanel.name.Equals("Star 1"))
                                        {
                                            if (subtopic.AnswersCount >= 5)
                                            {
                                                fieldPanel.GetComponent<Image>().enabled = true;
                                            }
                                        }
                                        else if (fieldPanel.name.Equals("Star 2"))
                                        {
                                            if (subtopic.AnswersCount >= 5)
                                            {
                                                if (subtopic.CorrectAnswersPercent >= 60)
                                                {
                                                    fieldPanel.GetComponent<Image>().enabled = true;
                                                }
                                            }
                                        }
                                        else if (fieldPanel.name.Equals("Star 3"))
                                        {
                                            if (subtopic.AnswersCount >= 5)
                                            {
                                                if (subtopic.CorrectAnswersPercent >= 80)
                                                {
                                                    fieldPanel.GetComponent<Image>().enabled = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the caches so no stars from before the change are drawn, rebuilds the topic list with
    /// the selection reset, and fetches new statistics.
    /// </summary>
    void NewGradeShowTopics()
    {
        _mainTopics = null;
        _levels = null;
        ShowTopics(true);
        StartCoroutine(FetchStats());
    }

    /// <summary>
    /// Rebuilds the topic list. With clearPanel the selection is reset and old buttons are
    /// destroyed; without it the caller has cleared the panel already. Which button gets the
    /// outline follows from RandomTopics or the player's saved subtopic.
    /// </summary>
    void ShowTopics(bool clearPanel)
    {
        if (clearPanel)
        {
            _topicName = "";
            _levelName = "";

            for (int i = 0; i < _contentPanel.transform.childCount; i++)
            {
                Destroy(_contentPanel.transform.GetChild(i).gameObject);
            }
        }

        if (_topicsTop != null)
        {
            _topicsTop.SetActive(true);
        }

        if (_levelsTop != null)
        {
            _levelsTop.SetActive(false);
        }

        List<Operation> topics = GetTopics(false);
        Subtopic playerSubtopic = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic();

        string defaultTopicSelected = "";

        // In random mode the outlined button is the mystery entry for math and the localised "Move
        // The Character" topic for programming.
        if (SyranexQuestionsBase.RandomTopics)
        {
            if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
            {
                defaultTopicSelected = SyranexLocalisation.Instance.ChangeMathTopicText("Move The Character");
            }
            else
            {
                defaultTopicSelected = SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"];
            }
        }
        else if (playerSubtopic != null)
        {
            defaultTopicSelected = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().operation.localisedName;
        }

        // For non-programming subjects the mystery-questions button comes first, and topics[0] is
        // read for its English name, so this path expects at least one topic in the list.
        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject != Subject.SubjectType.Programming)
        {
            //Add mystery questions
            InstantiateTopicButton(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"], "Grade" + _randomGrade, topics[0].EnglishName, "", 0, 0, defaultTopicSelected, "", false, true, SyranexQuestionsBase.RandomTopics);
        }

        //Add the rest of the topics.
        bool firstTopic = true;
        string firstTopicName = null;

        foreach (Operation topic in topics)
        {
            if (String.IsNullOrEmpty(firstTopicName))
            {
                firstTopicName = topic.LocalisedName;
            }

            // Topics with the English name "Tutorials" get no button, but still take the
            // first-topic slot when first in the list.
            if (topic.EnglishName != "Tutorials")
            {
                // The first topic is built with shouldFade false and later ones with true;
                // InstantiateTopicButton turns that back into the firstTopic flag given to
                // SelectTopic.
                InstantiateTopicButton(topic.LocalisedName, null, topic.EnglishName, "", 0, 0, defaultTopicSelected, "", !firstTopic, true, defaultTopicSelected == topic.LocalisedName);
            }

            firstTopic = false;
        }

        _levels = null;

        // Draws progress from whatever topic statistics are cached; after ShowMathlabPanel or
        // NewGradeShowTopics the cache is null, and FetchStats fills it in later.
        UpdateStats(_mainTopics);
    }

    /// <summary>
    /// Also called on FetchStats' worker thread with includeStats true, so this and GetLevels run
    /// both on and off the main thread.
    /// </summary>
    List<Operation> GetTopics(bool includeStats)
    {

        return MonoInterface<StatisticInterface>.GetInstance().GetOperations(includeStats, MonoInterface<PlayerInterface>.GetInstance().GetPlayer());
    }

    /// <summary>
    /// Returns a list of levels/subtopics the logged in player can visit.
    /// </summary>
    /// <returns>The levels that should be shown based on player</returns>
    /// <param name="topicName">The name of the operation</param>
    /// <param name="includeStats">If set to <c>true</c> the statistics are included</param>
    /// <param name="levelUnlock">If set to <c>true</c> levels are unlocked up to the player level</param>
    /// <param name="playerLevel">The current level of the player</param>
    List<Level> GetLevels(string topicName, bool includeStats, bool levelUnlock, int playerLevel)
    {
        return MonoInterface<StatisticInterface>.GetInstance().GetLevels(topicName, MonoInterface<PlayerInterface>.GetInstance().GetPlayer(), includeStats, levelUnlock, playerLevel);
    }

    /// <summary>
    /// Creates one topic button under the content panel and hooks its click to SelectTopic. The
    /// Name stored on SyranexTopic is the key UpdateStats matches against topic localised names, so
    /// it must be the localised name. Several parameters are accepted but not read in this body.
    /// </summary>
    void InstantiateTopicButton(string name, string subname, string englishName, string id, double answerPercent, int answerCount, string selectedTopicName, string selectedSubtopicName, bool shouldFade, bool interactable, bool outline)
    {
        GameObject go = Instantiate(TopicPrefab);
        go.transform.SetParent(_contentPanel.transform);
        go.transform.localScale = Vector3.one;
        go.GetComponent<SyranexTopic>().Name = name;

        // The lambda captures the arguments, so each button calls SelectTopic with its own topic;
        // !shouldFade is true only for the first topic.
        go.GetComponent<Button>().onClick.AddListener(() => SelectTopic(name, englishName, id, !shouldFade));

        go.GetComponent<Button>().interactable = interactable;

        for (int i = 0; i < go.transform.childCount; i++)
        {
            var childPanel = go.transform.GetChild(i);

            if (childPanel.name.Equals("TopicName"))
            {

                // The label is the subname only for non-mystery buttons that have one; ShowTopics
                // passes null for real topics, so those show their name.
                if (subname == null || name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
                {
                    childPanel.GetComponent<TextMeshProUGUI>().text = name;
                }
                else
                {
                    childPanel.GetComponent<TextMeshProUGUI>().text = subname;
                }
                if (SyranexLocalisation.Instance.ShouldLocaliseLanguage)
                {
                    childPanel.GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ChangeMathTopicText(childPanel.GetComponent<TextMeshProUGUI>().text);
                }
            }
            else if (childPanel.name.Equals("QuestionsAnswered"))
            {
                childPanel.GetComponent<Text>().text = SyranexLocalisation.Instance.MathlabTexts["questionsAnswered"];
            }
            else if (childPanel.name.Equals("Progress"))
            {
                // The mystery button hides its progress bar and image, since it has no
                // covered-level count.
                if (name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
                {
                    childPanel.gameObject.SetActive(false);
                }
            }
            else if (childPanel.name.Equals("ProgressImage"))
            {
                if (name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
                {
                    childPanel.gameObject.SetActive(false);
                }
            }
            else if (outline && childPanel.name.Equals("Outline"))
            {
                childPanel.GetComponent<Image>().enabled = true;
            }
            else if (!_statsDownloadedFirstTime && childPanel.name.Equals("LoadImage"))
            {
                if (!name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
                {
                    childPanel.GetComponent<Image>().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Creates one level button; its SyranexTopic name is the level number text, which lets
    /// UpdateStats(List&lt;Level&gt;), SaveSelectedSubtopic and SelectLevel tell level buttons from
    /// subtopic buttons by int.TryParse. Grade and line parameters are accepted but not read in
    /// this body.
    /// </summary>
    void InstantiateLevelButton(string levelnumber, string name, string subname, string englishName, string id, double answerPercent, int answerCount, string selectedTopicName, string selectedSubtopicName, bool shouldFade, Color topicColor, bool interactable, int showGradeNumber, bool showLine, bool showLineUpper, bool colorGrade, bool outline)
    {
        GameObject go = Instantiate(LevelPrefab);
        go.transform.SetParent(_contentPanel.transform);
        go.transform.localScale = Vector3.one;
        go.GetComponent<SyranexTopic>().Name = levelnumber;
        // _topicName is read when the button is clicked, not when it is built; the subtopic colour
        // comes from the topic's English name.
        go.GetComponent<Button>().onClick.AddListener(() => SelectLevel(go, name, id, (_topicName.Equals("Game Based Questions")), GetSubtopicColorFromName(englishName), subname));

        go.GetComponent<Button>().interactable = interactable;
        for (int i = 0; i < go.transform.childCount; i++)
        {
            var childPanel = go.transform.GetChild(i);

            if (childPanel.name.Equals("TopicName"))
            {
                childPanel.GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.MathlabTexts["Level"] + " " + subname;
                if (!interactable)
                {
                    // Locked levels and grade ranges get grey text.
                    childPanel.GetComponent<TextMeshProUGUI>().color = new Color(0.75f, 0.75f, 0.75f);
                }
            }
            else if (childPanel.name.Equals("TopicImage"))
            {
                if (name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
                {
                    // "grade" plus a number matches no case in GetSpriteFromTopicName, so the
                    // mystery sprite is loaded; the image is also moved up 10 units and resized to
                    // 395 by 210.
                    childPanel.GetComponent<Image>().sprite = GetSpriteFromTopicName("grade" + _grade);
                    childPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, childPanel.GetComponent<RectTransform>().anchoredPosition.y + 10);
                    childPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(395, 210);
                }
                else if (subname != null && englishName.Equals("Game Based Questions"))
                {
                    childPanel.GetComponent<Image>().sprite = GetSpriteFromTopicName(englishName);
                }
                else
                {
                    childPanel.GetComponent<Image>().sprite = GetSpriteFromTopicName(englishName);
                }
            }
            else if (name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
            {
                if (childPanel.name.Equals("Percentage") || childPanel.name.Equals("Correct") || childPanel.name.Equals("Answered") || childPanel.name.Equals("QuestionsAnswered"))
                {
                    childPanel.GetComponent<Text>().enabled = false;
                }
            }
            else if (childPanel.name.Equals("Correct"))
            {
                childPanel.GetComponent<Text>().text = SyranexLocalisation.Instance.MathlabTexts["correct"];
            }
            else if (childPanel.name.Equals("QuestionsAnswered"))
            {
                childPanel.GetComponent<Text>().text = SyranexLocalisation.Instance.MathlabTexts["questionsAnswered"];
            }
        }
    }

    /// <summary>
    /// Creates one subtopic button under the level's toggle group and returns it so SelectLevel can
    /// place it just below its level. The SyranexTopic name is the subtopic's localised name, which
    /// UpdateStats matches against SubtopicStatistic.LocalisedName.
    /// </summary>
    GameObject InstantiateSubtopicButton(string name, string subname, string englishName, string id, double answerPercent, int answerCount, string selectedTopicName, string selectedSubtopicName, bool shouldFade, ToggleGroup toggleGroup, Color topicColor, string lvlNumber)
    {
        GameObject go = Instantiate(SubtopicPrefab);
        go.transform.SetParent(_contentPanel.transform);
        go.transform.localScale = Vector3.one;
        go.GetComponent<SyranexTopic>().Name = subname;
        for (int i = 0; i < go.transform.childCount; i++)
        {
            var childPanel = go.transform.GetChild(i);

            if (childPanel.name.Equals("TopicName"))
            {
                if (subname == null || name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
                {
                    childPanel.GetComponent<TextMeshProUGUI>().text = name;
                }
                else
                {
                    childPanel.GetComponent<TextMeshProUGUI>().text = subname;
                }
            }
            else if (childPanel.name.Equals("TopicImage"))
            {
                if (name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
                {
                    childPanel.GetComponent<Image>().sprite = GetSpriteFromTopicName("grade" + _grade);
                    childPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, childPanel.GetComponent<RectTransform>().anchoredPosition.y + 10);
                    childPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(395, 210);
                }
                else if (subname != null && englishName.Equals("Game Based Questions"))
                {

                    childPanel.GetComponent<Image>().sprite = GetSpriteFromTopicName(englishName);
                }
                else
                {
                    childPanel.GetComponent<Image>().sprite = GetSpriteFromTopicName(englishName);
                }
            }
            else if (childPanel.name.Equals("Toggle"))
            {
                childPanel.GetComponent<Toggle>().group = toggleGroup;
                // The listener passes this subtopic's id and the level number it was created for,
                // which ToggleSubtopic stores together.
                childPanel.GetComponent<Toggle>().onValueChanged.AddListener((isOn) => ToggleSubtopic(isOn, id, lvlNumber));

                // Turning on the toggle of the player's current subtopic fires the listener added
                // just above when the value changes, so the restored choice goes through
                // ToggleSubtopic and SaveSelectedSubtopic as a tap would.
                if (_subtopicId == id)
                {
                    childPanel.GetComponent<Toggle>().isOn = true;
                }
            }
            else if (name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
            {
                if (childPanel.name.Equals("Percentage") || childPanel.name.Equals("Correct") || childPanel.name.Equals("Answered") || childPanel.name.Equals("QuestionsAnswered"))
                {
                    childPanel.GetComponent<Text>().enabled = false;
                }
            }
            else if (childPanel.name.Equals("Correct"))
            {
                childPanel.GetComponent<Text>().text = SyranexLocalisation.Instance.MathlabTexts["correct"];
            }
            else if (childPanel.name.Equals("QuestionsAnswered"))
            {
                childPanel.GetComponent<Text>().text = SyranexLocalisation.Instance.MathlabTexts["questionsAnswered"];
            }
        }
        return go;
    }

    /// <summary>
    /// Off events, sent when the toggle group turns the previous choice off, are ignored; only the
    /// newly chosen subtopic is stored.
    /// </summary>
    void ToggleSubtopic(bool isOn, string subtopicId, string lvlNumber)
    {
        if (isOn)
        {
            _selectedSubtopicId = subtopicId;
            // level used so there is no conflict between two same subtopics for different levels
            _selectedLevelNumber = lvlNumber;
            SaveSelectedSubtopic();
        }
    }

    /// <summary>
    /// Makes the stored subtopic the player's choice: enables the play button, sets its symbol
    /// fully opaque and shows its shadow if it has a sprite, sends the subtopic to the player
    /// interface, and resets the queued question. Nothing happens until both the subtopic id and
    /// level number have been set by ToggleSubtopic.
    /// </summary>
    public void SaveSelectedSubtopic()
    {
        if (_selectedSubtopicId != null && _selectedLevelNumber != null)
        {
            _subtopicId = _selectedSubtopicId;

            _startPlayButton.interactable = true;

            Color color = _startPlayButton.transform.Find("Symbol").GetComponent<Image>().color;
            _startPlayButton.transform.Find("Symbol").GetComponent<Image>().color = new Color(color.r, color.g, color.b, 1);

            Sprite btnImage = _startPlayButton.transform.Find("Shadow").GetComponent<Image>().sprite;

            if (btnImage != null)
            {
                _startPlayButton.transform.Find("Shadow").GetComponent<Image>().enabled = true;
            }

            Subject.SubjectType currentSubject = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject;

            if (name != SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"])
            {
                SyranexQuestionsBase.RandomTopics = false;

                StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().SetPlayerSubtopic(_subtopicId,
                    SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(), currentSubject,
                    SyranexErrorHandler.OnSetPlayerSubtopicInfo, SyranexErrorHandler.OnSetPlayerSubtopicError));
            }

            SyranexQuestionsBase.Instance.ResetNextQuestion();

            // Only level buttons, whose names parse as integers, are touched; the one matching the
            // selected level gets its outline if its Shadow image is on, and every other level
            // button loses its outline.
            for (int i = 0; i < _contentPanel.transform.childCount; i++)
            {
                Transform child = _contentPanel.transform.GetChild(i);
                int tmpInt = 0;
                SyranexTopic topic = child.GetComponent<SyranexTopic>();
                if (topic != null && int.TryParse(topic.Name, out tmpInt))
                {
                    if (tmpInt.ToString() == _selectedLevelNumber)
                    {
                        if (child.Find("Shadow").GetComponent<Image>().enabled)
                        {
                            child.Find("Outline").GetComponent<Image>().enabled = true;
                        }
                        else
                        {
                            child.Find("Outline").GetComponent<Image>().enabled = false;
                        }
                    }
                    else
                    {
                        child.Find("Outline").GetComponent<Image>().enabled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaves the menu for the home game screen and starts loading the next question; SelectTopic's
    /// mystery path calls it directly.
    /// </summary>
    public void StartPlay()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _mathlabPanel.SetActive(false);
        GetComponent<SyranexHomeGameScreen>().ShowPanel();
        _allowEditPlayer = true;

        SyranexRewardSystem.INSTANCE.IsActive();
        StartCoroutine(SyranexQuestionsBase.Instance.LoadNextQuestion());
    }

    /// <summary>
    /// Names are compared lowercase with spaces removed, so "Fractions &amp; Decimals" matches
    /// "fractions&amp;decimals"; any other name gives grey.
    /// </summary>
    Color GetTopicColorFromName(string topicName)
    {
        topicName = topicName.ToLower().Replace(" ", "");

        switch (topicName)
        {
            case "addition":
                return new Color(0.93f, 0.77f, 0.11f);
            case "geometry":
                return new Color(0.90f, 0.13f, 0.21f);
            case "subtraction":
                return new Color(0.92f, 0.51f, 0.10f);
            case "fractions&decimals":
                return new Color(0.05f, 0.66f, 0.64f);
            case "mixedoperations":
            case "mixed":
                return new Color(0.63f, 0.13f, 0.11f);
            case "division":
                return new Color(0.53f, 0.77f, 0.64f);
            case "multiplication":
                return new Color(0.22f, 0.34f, 0.64f);
            case "numbersense":
            case "numbers":
                return new Color(0.48f, 0.58f, 0.16f);
            case "advancedmathematics":
                return new Color(0.87f, 0.30f, 0.58f);
            case "movethecharacter":
                return new Color(0.68f, 0.12f, 0.46f);
        }
        return Color.grey;
    }

    /// <summary>
    /// Same lookup as GetTopicColorFromName with its own set of colours; the result is given to
    /// SelectLevel by level buttons.
    /// </summary>
    Color GetSubtopicColorFromName(string topicName)
    {
        topicName = topicName.ToLower().Replace(" ", "");

        switch (topicName)
        {
            case "addition":
                return new Color(0.97f, 0.93f, 0.56f);
            case "geometry":
                return new Color(0.93f, 0.45f, 0.53f);
            case "subtraction":
                return new Color(0.91f, 0.67f, 0.24f);
            case "fractions&decimals":
                return new Color(0.35f, 0.64f, 0.61f);
            case "mixedoperations":
            case "mixed":
                return new Color(0.68f, 0.27f, 0.27f);
            case "division":
                return new Color(0.73f, 0.84f, 0.78f);
            case "multiplication":
                return new Color(0.40f, 0.50f, 0.69f);
            case "numbersense":
            case "numbers":
                return new Color(0.58f, 0.65f, 0.33f);
            case "advancedmathematics":
                return new Color(0.85f, 0.50f, 0.70f);
            case "movethecharacter":
                return new Color(0.75f, 0.40f, 0.64f);
        }

        return Color.grey;
    }

    /// <summary>
    /// Opens a topic's level view, or starts play at once for mystery questions. The play button
    /// stays disabled and half transparent until SaveSelectedSubtopic runs. Level buttons are added
    /// in order: locked lower-grade ranges, the player's grade levels, then locked higher-grade
    /// ranges. The header bar is then reset from the cache and a fetch refreshes the stars.
    /// </summary>
    public void SelectTopic(string name, string englishname, string id, bool firstTopic)
    {
        if (name.Equals(SyranexLocalisation.Instance.MathlabTexts["mysteryquestions"]))
        {
            SyranexQuestionsBase.RandomTopics = true;
            _randomGrade = _grade;
            // Mystery questions switch to random mode, remember the grade, and take the first
            // subtopic of the first returned level, if any, before playing; no level view is
            // built.
            List<Level> tmp = GetLevels(name, false, _unlockLevel, 0);
            if (tmp.Count > 0 && tmp[0].SubtopicStats.Count > 0)
                _subtopicId = tmp[0].SubtopicStats[0].Id;
            StartPlay();
            return;
        }
        SyranexAudioManager.Instance.Play("buttonclick");

        if (SyranexLocalisation.Instance.ShouldLocaliseLanguage)
        {
            _topicNameText.text = SyranexLocalisation.Instance.ChangeMathTopicText(name);
        }
        else
        {
            _topicNameText.text = name;
        }
        // Setting _topicName changes what FetchStats fetches: from now on it loads levels for this
        // topic.
        _topicName = name;

        Color topicColor = GetTopicColorFromName(englishname);

        _startPlayButton.interactable = false;
        _startPlayButton.transform.Find("Shadow").GetComponent<Image>().enabled = false;
        Color color = _startPlayButton.transform.Find("Symbol").GetComponent<Image>().color;
        _startPlayButton.transform.Find("Symbol").GetComponent<Image>().color = new Color(color.r, color.g, color.b, 0.5f);

        _topicsTop.SetActive(false);
        _levelsTop.SetActive(true);

        for (int i = 0; i < _contentPanel.transform.childCount; i++)
        {
            Destroy(_contentPanel.transform.GetChild(i).gameObject);
        }

        _levelsImage.sprite = GetSpriteFromTopicName(englishname);

        // Scroll position is reset to the top only in landscape mode.
        if (!SyranexSetupController.Instance.IsPortraitMode)
        {
            _contentPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Math)
        {
            _contentPanel.transform.GetChild(1).gameObject.SetActive(false);
        }

        // Defaults to 1 if no programming level was stored for this player.
        int playerLevel = PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 1);
        List<Level> levels = GetLevels(name, false, _unlockLevel, playerLevel);

        Subtopic playerSubtopic = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic();
        string playerSubtopicName = "";
        if (playerSubtopic != null)
        {
            playerSubtopicName = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().subtopic.localisedName;
        }
        // Grade ranges below the player's grade are shown as non-interactable buttons named by
        // their first level, which SelectLevel then handles as numbered buttons.
        List<LevelRange> offsets = MonoInterface<StatisticInterface>.GetInstance().GetLowerGradeLevels(_grade, englishname);
        bool firstOffset = true;
        foreach (LevelRange levelRange in offsets)
        {
            string levelRangeName = levelRange.LevelStart + " - " + levelRange.LevelEnd;
            InstantiateLevelButton(levelRange.LevelStart.ToString(), name, levelRangeName, englishname, levelRangeName, 0, 0, "", playerSubtopicName, !firstTopic, topicColor, false, levelRange.Grade, false, !firstOffset, false, false);
            firstOffset = false;
        }
        firstOffset = true;
        // Programming shows every level before the last as one locked range and the last level as
        // the only playable button. Example: levels 1 to 5 give a locked "1 - 4" and a playable
        // "5". A list of one level skips the range, and an empty list makes levels[Count - 1]
        // throw.
        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
        {
            int showGrade = _grade;

            // programming case is to show levels that are 1 to x -1 / x / 1. We only want to show the grade of the level range once not for every level.
            if (levels.Count > 1)
            {
                if (!firstOffset)
                {
                    showGrade = 0;
                }
                else
                {
                    firstOffset = false;
                }

                string levelRangeName = levels[0].LevelNumber + " - " + levels[levels.Count - 2].LevelNumber;
                var level = levels[0];
                InstantiateLevelButton(level.LevelNumber.ToString(), name, levelRangeName, englishname, levelRangeName, 0, 0, "", playerSubtopicName, !firstTopic, topicColor, false, showGrade, false, !firstOffset, false, false);

            }

            var nextLevel = levels[levels.Count - 1];
            // The last level is outlined when it is the level of the previous subtopic choice,
            // matched by its number as text.
            bool outline = _selectedLevelNumber == nextLevel.LevelNumber.ToString();
            InstantiateLevelButton(nextLevel.LevelNumber.ToString(), name, nextLevel.LevelNumber.ToString(), englishname, nextLevel.LevelNumber.ToString(), 0, 0, "", playerSubtopicName, !firstTopic, topicColor, true, showGrade, (showGrade == 0), (showGrade > 0), true, outline);
            firstTopic = false;
        }
        else
        {
            // Math gives each level its own playable button; only the first one is passed the
            // grade number, and the rest get 0.
            foreach (Level level in levels)
            {
                int showGrade = _grade;

                if (!firstOffset)
                {
                    showGrade = 0;
                }
                else
                {
                    firstOffset = false;
                }

                bool outline = _selectedLevelNumber == level.LevelNumber.ToString();

                InstantiateLevelButton(level.LevelNumber.ToString(), name, level.LevelNumber.ToString(), englishname, level.LevelNumber.ToString(), 0, 0, "", playerSubtopicName, !firstTopic, topicColor, true, showGrade, (showGrade == 0), (showGrade > 0), true, outline);

                firstTopic = false;
            }
        }

        // Reads with default 0 here, unlike the default 1 elsewhere; at stored level 20 no
        // higher-grade ranges are added.
        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming
            && PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0) == 20)
        {
            Debug.Log("removing the greyout level range when programming is completed");
        }
        else
        {
            foreach (LevelRange levelRange in MonoInterface<StatisticInterface>.GetInstance().GetHigherGradeLevels(_grade, englishname, _unlockLevel, MonoInterface<PlayerInterface>.GetInstance().GetPlayer()))
            {

                string levelRangeName = levelRange.LevelStart + " - " + levelRange.LevelEnd;

                InstantiateLevelButton(levelRange.LevelStart.ToString(), name, levelRangeName, englishname, levelRangeName, 0, 0, "", playerSubtopicName, !firstTopic, topicColor, false, levelRange.Grade, false, true, false, false);

            }
        }

        // Draws the header bar from cached statistics at once; the FetchStats below then loads
        // level statistics for this topic.
        ResetLevelsTopProgress(name);

        StartCoroutine(FetchStats());
    }

    /// <summary>
    /// Opens or closes a level's subtopic list. Every existing subtopic button, one whose name is
    /// not an integer, is destroyed, and outlines on level buttons are cleared. Tapping a new level
    /// creates its subtopic buttons right after it; tapping the open level again only closes it.
    /// Range buttons are built non-interactable, so only single level numbers arrive as id.
    /// </summary>
    public void SelectLevel(GameObject topicButton, string name, string id, bool shouldPreload, Color topicColor, string lvlNumber)
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        for (int i = 0; i < _contentPanel.transform.childCount; i++)
        {
            Transform child = _contentPanel.transform.GetChild(i);
            int tmpInt = 0;
            SyranexTopic topic = child.GetComponent<SyranexTopic>();
            if (topic != null && !int.TryParse(topic.Name, out tmpInt))
            {
                Destroy(child.gameObject);
            }
            else if (child.Find("Outline") != null)
            {
                child.Find("Outline").GetComponent<Image>().enabled = false;
                child.Find("OutlineEmpty").GetComponent<Image>().enabled = true;
            }

        }

        int playerLevel = PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 1);

        // Setting _levelName to a level id makes later FetchStats runs fetch nothing, as the
        // existing comment there describes, so the cached _levels stay as they are while a level
        // is open.
        if (_levelName != id)
        {
            _levelName = id;

            topicButton.transform.Find("Outline").GetComponent<Image>().enabled = true;
            topicButton.transform.Find("OutlineEmpty").GetComponent<Image>().enabled = false;

            List<Level> levels = GetLevels(name, false, _unlockLevel, playerLevel);

            int index = 0;
            // Finds the level whose number as text equals id; a level missing from the fresh
            // GetLevels result would give null here.
            foreach (SubtopicStatistic subtopic in levels.Find(x => x.LevelNumber.ToString() == id).SubtopicStats)
            {
                GameObject newSubtopicButton = InstantiateSubtopicButton(name, subtopic.LocalisedName, subtopic.EnglishName, subtopic.Id, 0, 0, "", "", false, topicButton.GetComponent<ToggleGroup>(), topicColor, lvlNumber);
                // Each new button is placed right after the level button and the ones added before
                // it, so subtopics keep their list order under their level.
                newSubtopicButton.transform.SetSiblingIndex(topicButton.transform.GetSiblingIndex() + 1 + index);
                index++;
            }

            // Colours stars on the new subtopic buttons from cached level statistics.
            UpdateStats(_levels);
        }
        else
        {
            _levelName = "";
        }
    }

    public void TopicBack()
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        // Goes back to the topic list with the selection cleared; no fetch is started here, so
        // topic progress comes from the cache.
        ShowTopics(true);
    }

    /// <summary>
    /// From the topic list it returns to the home screen and loads a question; inside a topic it
    /// goes back to the topic list instead.
    /// </summary>
    public void Home()
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        if (String.IsNullOrEmpty(_topicName))
        {
            _mathlabPanel.SetActive(false);
            GetComponent<SyranexHomeGameScreen>().ShowPanel();
            StartCoroutine(SyranexQuestionsBase.Instance.LoadNextQuestion());
            _allowEditPlayer = true;
        }
        else
        {
            TopicBack();
        }
    }

    /// <summary>
    /// Acts only when the Math toggle is now on while the player is on Programming, so the code
    /// writes in ShowMathlabPanel and repeat events cause no change of subject.
    /// </summary>
    public void SwitchToMathSubject()
    {
        if (_topicsTop.transform.Find("MathSubjectToggle").GetComponent<Toggle>().isOn && MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Programming)
        {
            SyranexAudioManager.Instance.Play("buttonclick");
            SyranexPlayerCreator.Instance.ChangeSubjectFromMathlab(Subject.SubjectType.Math, _grade);
        }
    }

    public void SwitchToProgSubject()
    {
        if (_topicsTop.transform.Find("ProgSubjectToggle").GetComponent<Toggle>().isOn && MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject == Subject.SubjectType.Math)
        {
            SyranexAudioManager.Instance.Play("buttonclick");
            SyranexPlayerCreator.Instance.ChangeSubjectFromMathlab(Subject.SubjectType.Programming, _grade);
        }
    }

    /// <summary>
    /// Reads the player's grade only while _grade is -1; a grade set through SetPlayerGrade is kept
    /// and shown instead.
    /// </summary>
    void SetupGrade()
    {
        if (_grade == -1)
        {
            _grade = MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade();
        }

        _playerGradeText.text = SyranexLocalisation.Instance.GradeTexts["GRADE"] + " " + _grade;
        _playerGradeLevelsText.text = SyranexLocalisation.Instance.GradeTexts["GRADE"] + " " + _grade;
    }

    /// <summary>
    /// Overrides the shown grade; -1 makes SetupGrade read the player's grade again at the next
    /// ShowMathlabPanel.
    /// </summary>
    public void SetPlayerGrade(int newGrade)
    {
        _grade = newGrade;
    }

    /// <summary>
    /// Turns a topic name into a sprite file name under Resources/Syranex/MathlabTopics, comparing
    /// it lowercase without spaces; "Mixed Operations" loads "combined", and any unknown name loads
    /// "mystery". Resources.Load returns null if no sprite exists at that path.
    /// </summary>
    Sprite GetSpriteFromTopicName(string topicName)
    {
        topicName = topicName.ToLower().Replace(" ", "");

        switch (topicName)
        {
            case "addition":
                topicName = "addition";
                break;
            case "geometry":
                topicName = "geometry";
                break;
            case "subtraction":
                topicName = "subtraction";
                break;
            case "fractions&decimals":
                topicName = "fractions";
                break;
            case "mixed":
            case "mixedoperations":
                topicName = "combined";
                break;
            case "division":
                topicName = "division";
                break;
            case "multiplication":
                topicName = "multiplication";
                break;
            case "numbers":
            case "numbersense":
                topicName = "numbers";
                break;
            case "advancedmathematics":
                topicName = "advanced";
                break;
            case "mysteryquestions":
                topicName = "mystery";
                break;
            case "movethecharacter":
                topicName = "movement";
                break;
            default:
                topicName = "mystery";
                break;
        }

        return (Sprite)Resources.Load("Syranex/MathlabTopics/" + topicName, typeof(Sprite));
    }


    public int GetGrade()
    {
        return _grade;
    }

    /// <summary>
    /// Needs a player subtopic with a subtopic set; the flag is true only when its English name
    /// contains "Compare" or "Identify The Shape".
    /// </summary>
    public void CheckPictureSubtopicButtonImages()
    {
        ShowImageOnButton = false;

        string subtopicName = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().subtopic.englishName;

        if (subtopicName.Contains("Compare") || subtopicName.Contains("Identify The Shape"))
        {
            ShowImageOnButton = true;
        }
        else
        {
            ShowImageOnButton = false;
        }
    }

    /// <summary>
    /// The flag makes the next ShowMathlabPanel return to refreshing statistics instead of building
    /// the menu.
    /// </summary>
    public void OpenUpdatePlayerPageFromStatistics()
    {
        SyranexPlayerCreator.Instance.SetCameFromStatistics(true);
        OpenUpdatePlayerPage();
    }

    /// <summary>
    /// The queued question is reset, the menu and statistics panels are hidden, and the player
    /// editor opens with the player's current grade and login and update callbacks. The grade is
    /// then set to -1 so the next showing reads the possibly changed grade.
    /// </summary>
    public void OpenUpdatePlayerPage()
    {
        SyranexQuestionsBase.Instance.ResetNextQuestion();
        _mathlabPanel.SetActive(false);
        SyranexStatistics.Instance.TogglePanelActive(false);
        SyranexPlayerCreator.Instance.StartCreatingNewPlayer(true, MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade() , new Action(SyranexPickPlayer.Instance.LoginWithNewPlayerFromMathlab), new Action(SyranexSetupController.Instance.FinishedUpdatePlayer));
        SetPlayerGrade(-1);
    }

    public Sprite GetAvatarSprite()
    {
        return _avatarImage.sprite;
    }


    /// <summary>
    /// Localises the settings texts as a list and the FAQ row titles and answers through a
    /// dictionary whose English keys are given as they are to the localisation service.
    /// </summary>
    void LocalisePanel()
    {
        List<TextMeshProUGUI> content = new List<TextMeshProUGUI>();
        content.Add(settingsText);
        content.Add(subsText);
        content.Add(privacyText);
        content.Add(faqText);
        content.Add(subsPanelTopText);
        content.Add(subsOtherText);

        Transform faqPanel = _helpPanel.transform.Find("Scroll View").Find("Viewport").Find("Content").transform;

        Dictionary<string, TextMeshProUGUI> faqContent = new Dictionary<string, TextMeshProUGUI>();
        faqContent.Add("restore button", faqPanel.transform.Find("Restore").Find("Text").GetComponent<TextMeshProUGUI>());
        faqContent.Add("restore body", faqPanel.transform.Find("RestoreText").GetComponent<TextMeshProUGUI>());
        faqContent.Add("data button", faqPanel.transform.Find("Data").Find("Text").GetComponent<TextMeshProUGUI>());
        faqContent.Add("I want to remove all my data", faqPanel.transform.Find("DataText").GetComponent<TextMeshProUGUI>());
        faqContent.Add("unsubscribe button", faqPanel.transform.Find("Unsubscribe").Find("Text").GetComponent<TextMeshProUGUI>());
        faqContent.Add("I want to unsubscribe", faqPanel.transform.Find("UnsubscribeText").GetComponent<TextMeshProUGUI>());
        faqContent.Add("bug button", faqPanel.transform.Find("Bug").Find("Text").GetComponent<TextMeshProUGUI>());
        faqContent.Add("I experienced a bug", faqPanel.transform.Find("BugText").GetComponent<TextMeshProUGUI>());
        faqContent.Add("help button", faqPanel.transform.Find("Help").Find("Text").GetComponent<TextMeshProUGUI>());
        faqContent.Add("Did not find what you are looking for?", faqPanel.transform.Find("HelpText").GetComponent<TextMeshProUGUI>());
        faqContent.Add("more button", faqPanel.transform.Find("MoreSyranex").Find("Text").GetComponent<TextMeshProUGUI>());
        faqContent.Add("How can I find more SYRANEX apps?", faqPanel.transform.Find("MoreSyranexText").GetComponent<TextMeshProUGUI>());


        SyranexLocalisation.Instance.LocaliseUIPanel(content.ToArray(), SyranexLocalisation.LocalisePanelTypes.SettingsPanel, null);
        SyranexLocalisation.Instance.LocaliseUIPanelWithDictionary(faqContent, SyranexLocalisation.LocalisePanelTypes.FAQPanel, null);
    }



    public bool IsShowing()
    {
        return _mathlabPanel.activeSelf;
    }

    /// <summary>
    /// Only stored here; it is applied on the next ShowMathlabPanel and reset to true by StartPlay,
    /// Home and the first showing.
    /// </summary>
    public void DisableAllowEditPlayer()
    {
        _allowEditPlayer = false;
    }
}
