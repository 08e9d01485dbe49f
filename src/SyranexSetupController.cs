using System;
using System.Collections;
using System.IO;
using Firebase.Messaging;
using LitJson;
using Syranex.Core.Subject;
using Syranex.Sdk.Interface;
using UnityEngine;

/// <summary>
/// The start of the Syranex scene and the flow between its screens. It loads the settings, gives
/// the device id and push token to the other scripts, and picks the first screen: a device
/// without a user gets the registration screens, a device with a saved user and player gets that
/// player's home screen, and one with a user but no current player gets player creation or the
/// player picker. The main menu, registration and question panels are prefab templates,
/// instantiated under panelParent: the main menu when the controller wakes, the others on demand.
/// </summary>
public class SyranexSetupController : MonoBehaviour
{
    public static SyranexSetupController Instance;

    /// <summary>Set in Awake: the screen is at least twice as long as it is wide.</summary>
    public static bool WideRes;

    [Header("Prefab templates")]
    public GameObject mainMenuPrefab;
    public GameObject mainMenuLandscapePrefab;
    public GameObject registrationPrefab;
    public GameObject mathQuestionsPrefab;
    public GameObject progQuestionsPrefab;
    [Tooltip("The cross-promotion advert, offered once a session.")]
    public GameObject crossPromotionPrefab;
    [Tooltip("Where instantiated panels go; this object when empty.")]
    public Transform panelParent;

    [Header("Scene references")]
    public ScreensHandler screenHandler;

    [Header("Texts and links")]
    public string videoUrl;
    public string moreAppsText = "More apps";

    private const string DEVICE_ID_KEY = "syranex_deviceId";
    private const string PUSH_TOKEN_KEY = "syranex_pushToken";

    private SyranexSettings _settings;
    private GameObject _registrationPanel;
    private GameObject _questionsPanel;
    private int _soundsGrade = -1;
    private bool _crossPromotionOffered;
    private string _soundsLanguage;

    /// <summary>The screen is taller than it is wide.</summary>
    public bool IsPortraitMode
    {
        get { return Screen.height >= Screen.width; }
    }

    /// <summary>The signed-in user's email, used to pre-fill the sign-in screen; empty for a guest.</summary>
    public string email
    {
        get
        {
            var users = MonoInterface<UserInterface>.GetInstance();
            return users.HasUser() && users.GetUser().Email != null ? users.GetUser().Email : "";
        }
    }

    #region initialisation

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
            return;
        }

        if (panelParent == null)
        {
            panelParent = transform;
        }

        float longSide = Mathf.Max(Screen.width, Screen.height);
        float shortSide = Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
        WideRes = longSide / shortSide >= 2f;

        FirebaseMessaging.TokenReceived += OnTokenReceived;
        GetSyranexSettings();

        // The main menu's singletons wake with the controller, so they are set up before the first screen.
        Instantiate(IsPortraitMode ? mainMenuPrefab : mainMenuLandscapePrefab, panelParent).SetActive(true);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            FirebaseMessaging.TokenReceived -= OnTokenReceived;
        }
    }

    IEnumerator Start()
    {
        Debug.Log("Syranex " + SyranexSettings.VERSION + " starting " + GetSyranexSettings().SyranexGameName + " on device " + DeviceId());
        if (AnalyticsHandler.instance != null)
        {
            AnalyticsHandler.instance.Init();
        }

        // One frame lets the other singletons of the scene run their Start (they look up their
        // panels there) before the first screen is shown.
        yield return null;

        StartCoroutine(MonoInterface<CrossPromotionInterface>.GetInstance().GetHomeScreenGames(GetSyranexSettings().SyranexGameName, HomeScreenGamesReceived));
        ShowStartScreen();
    }

    /// <summary>
    /// Shows the first screen that the saved state allows. A saved player is logged in again, which
    /// refreshes its subtopics, and then its home screen is shown.
    /// </summary>
    public void ShowStartScreen()
    {
        var users = MonoInterface<UserInterface>.GetInstance();
        if (!users.HasUser())
        {
            Debug.Log("No user on this device: showing the registration screens.");
            LoadRegistrationPanels(LoadMainMenuShowMathlab, LoadMainMenuShowMathlab, LoadMainMenuShowMathlab);
            return;
        }

        var players = MonoInterface<PlayerInterface>.GetInstance().GetUsersPlayers();
        // The SDK has made the remembered player, or else the first, the current one.
        string playerId = MonoInterface<PlayerInterface>.GetInstance().GetPlayerId();

        if (players.Count == 0)
        {
            LoadMainMenuShowCreatePlayer(LoadMainMenuShowMathlab, FinishedDownloadingAndSavingSubtopics);
        }
        else
        {
            Debug.Log("Returning device: logging in player " + playerId);
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().LoginWithPlayer(playerId,
                SyranexErrorHandler.OnLoginWithPlayerInfo, OnRestorePlayerError, LoadMainMenuShowMathlab, FinishedDownloadingAndSavingSubtopics));
        }
    }

    /// <summary>
    /// The saved player could not be logged in again: the player picker lets the user choose.
    /// </summary>
    private void OnRestorePlayerError(string msg, object info)
    {
        Debug.LogWarning("Restoring the saved player failed: " + msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        LoadMainMenuShowPickPlayer(false, LoadMainMenuShowMathlab, FinishedDownloadingAndSavingSubtopics);
    }

    private void HomeScreenGamesReceived(string gamesJson)
    {
        if (string.IsNullOrEmpty(gamesJson) || SyranexHomeGameScreen.Instance == null)
        {
            return;
        }
        SyranexHomeGameScreen.Instance.LoadHomeScreenGamesData(JsonMapper.ToObject<HomeScreenObj>(gamesJson));
    }

    private void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        PlayerPrefs.SetString(PUSH_TOKEN_KEY, token.Token);
        PlayerPrefs.Save();
    }

    #endregion

    #region device and settings

    public SyranexSettings GetSyranexSettings()
    {
        if (_settings == null)
        {
            _settings = (SyranexSettings)Resources.Load("Syranex/SyranexSettings", typeof(SyranexSettings));
            if (_settings == null)
            {
                Debug.LogError("Syranex/SyranexSettings is missing from Resources.");
            }
        }
        return _settings;
    }

    /// <summary>
    /// A random id made on the first start and kept in PlayerPrefs, so the device keeps it.
    /// </summary>
    public string DeviceId()
    {
        string id = PlayerPrefs.GetString(DEVICE_ID_KEY, "");
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(DEVICE_ID_KEY, id);
            PlayerPrefs.Save();
        }
        return id;
    }

    /// <summary>The last token the push service gave; empty until one arrives.</summary>
    public string PushNotificationToken()
    {
        return PlayerPrefs.GetString(PUSH_TOKEN_KEY, "");
    }

    /// <summary>A user exists on this device but has not signed up: the guest of a skipped sign-up.</summary>
    public bool HasSkipped()
    {
        var users = MonoInterface<UserInterface>.GetInstance();
        return users.HasUser() && !users.HasSignedUp();
    }

    /// <summary>The subscription state the SDK stored after asking the server.</summary>
    public bool IsUserSubscribed()
    {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString("syranex_Purchased", ""));
    }

    #endregion

    #region registration

    public void LoadRegistrationPanels(Action onLoginUser, Action onRegisterNewUser, Action onUpdateUser)
    {
        LoadRegistrationPanels(false, onLoginUser, onRegisterNewUser, onUpdateUser);
    }

    /// <summary>
    /// Instantiates the registration panels at once (their Awake sets SyranexRegistration.Instance,
    /// which the callers use on the next line) and sets the callbacks that end its login,
    /// registration and update flows. showParental opens the parent screen over them.
    /// </summary>
    public void LoadRegistrationPanels(bool showParental, Action onLoginUser, Action onRegisterNewUser, Action onUpdateUser)
    {
        if (SyranexRegistration.Instance == null)
        {
            _registrationPanel = Instantiate(registrationPrefab, panelParent);
            _registrationPanel.SetActive(true);
        }
        else
        {
            _registrationPanel = SyranexRegistration.Instance.gameObject;
        }
        _registrationPanel.transform.SetAsLastSibling();

        SyranexRegistration.OnLoginUser = onLoginUser;
        SyranexRegistration.OnRegisterNewUser = onRegisterNewUser;
        SyranexRegistration.OnUpdateUser = onUpdateUser;

        if (SyranexRegistration.Instance._parentScreen != null)
        {
            SyranexRegistration.Instance._parentScreen.SetActive(showParental);
        }
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public void UnloadRegistrationPanels()
    {
        if (_registrationPanel == null && SyranexRegistration.Instance != null)
        {
            _registrationPanel = SyranexRegistration.Instance.gameObject;
        }
        if (_registrationPanel != null)
        {
            Destroy(_registrationPanel);
        }
        _registrationPanel = null;
    }

    #endregion

    #region main menu

    public void LoadMainMenuShowCreatePlayer(Action onLoginWithNewPlayer, Action onFinishedDownloadingSubtopics)
    {
        StartCoroutine(SyranexPlayerCreator.Instance.ShowCreatePlayerScreen(onLoginWithNewPlayer, onFinishedDownloadingSubtopics));
    }

    public void LoadMainMenuShowPickPlayer(bool cameFromMathlab, Action onLoginWithNewPlayer, Action onFinishedDownloadingSubtopics)
    {
        StartCoroutine(SyranexPickPlayer.Instance.ShowPickPlayerPanel(cameFromMathlab, onLoginWithNewPlayer, onFinishedDownloadingSubtopics));
    }

    /// <summary>
    /// The end of the registration and player flows: the registration and player panels go, the
    /// question panel of the player's subject is loaded, and the Mathlab opens (its first opening
    /// shows the home screen).
    /// </summary>
    public void LoadMainMenuShowMathlab()
    {
        UnloadRegistrationPanels();
        SyranexPickPlayer.Instance.HidePanel();
        SyranexPlayerCreator.Instance.HidePanel();

        SubjectType subject = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject;
        if (SyranexQuestionsBase.Instance == null || IsProgramming(subject) != IsProgramming(SyranexQuestionsBase.Instance.GetSubjectType()))
        {
            LoadQuestionsPanel(subject);
        }
        GarteRix.Instance.ShowLoadScreenForMathlab();
        // The session's settings have arrived with the free mode's setup: the advert counts this session once.
        if (!_crossPromotionOffered)
        {
            _crossPromotionOffered = true;
            SyranexCrossPromotion.GenerateCrossPromotion(crossPromotionPrefab);
        }
    }

    /// <summary>
    /// The SDK calls this once the player's subtopics are downloaded and saved: a question fetched
    /// before may belong to an old subtopic, and the shown player details may have changed.
    /// </summary>
    public void FinishedDownloadingAndSavingSubtopics()
    {
        Debug.Log("Finished downloading and saving subtopics.");
        if (SyranexQuestionsBase.Instance != null)
        {
            SyranexQuestionsBase.Instance.ResetNextQuestion();
        }
        if (SyranexHomeGameScreen.Instance != null && SyranexHomeGameScreen.Instance.homeGameScreen.activeSelf)
        {
            SyranexHomeGameScreen.Instance.UpdateScreen();
        }
    }

    /// <summary>
    /// After a player was changed or edited from the Mathlab and its subtopics are saved: the
    /// subtopic data is refreshed and the question panel follows the player's subject.
    /// </summary>
    public void FinishedUpdatePlayer()
    {
        FinishedDownloadingAndSavingSubtopics();
        SubjectType subject = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject;
        if (SyranexQuestionsBase.Instance != null && IsProgramming(subject) != IsProgramming(SyranexQuestionsBase.Instance.GetSubjectType()))
        {
            LoadQuestionsPanel(subject);
        }
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    #endregion

    #region questions and sounds

    private static bool IsProgramming(SubjectType subject)
    {
        return subject == SubjectType.PROG;
    }

    /// <summary>
    /// Replaces the question panel by the one of the subject. The old panel is destroyed at once:
    /// a new panel's Awake removes itself while SyranexQuestionsBase.Instance is still set.
    /// </summary>
    public void LoadQuestionsPanel(SubjectType subject)
    {
        if (SyranexQuestionsBase.Instance != null && SyranexQuestionsBase.Instance.gameObject != _questionsPanel)
        {
            DestroyImmediate(SyranexQuestionsBase.Instance.gameObject);
        }
        if (_questionsPanel != null)
        {
            DestroyImmediate(_questionsPanel);
        }

        _questionsPanel = Instantiate(IsProgramming(subject) ? progQuestionsPrefab : mathQuestionsPrefab, panelParent);
        _questionsPanel.SetActive(true);
        Debug.Log("Loaded the " + (IsProgramming(subject) ? "programming" : "maths") + " question panel.");
    }

    /// <summary>
    /// Loads the voice-over bundle of the grade and language into the audio manager, downloading it
    /// to the data folder first when it is not there. The same grade and language are not loaded twice.
    /// </summary>
    public void DownloadSounds(int grade)
    {
        string language = SyranexLocalisation.Instance != null ? SyranexLocalisation.Instance.GetLanguage() : "English";
        if (grade == _soundsGrade && language == _soundsLanguage)
        {
            return;
        }

        string path = Path.Combine(Application.persistentDataPath, "Bundles", "sounds_" + language.ToLowerInvariant() + "_" + grade);
        _soundsGrade = grade;
        _soundsLanguage = language;
        if (File.Exists(path))
        {
            StartCoroutine(LoadSoundsBundle(path));
            return;
        }
        StartCoroutine(MonoInterface<SetupInterface>.GetInstance().DownloadSoundsAssetbundle(grade, path,
            SyranexErrorHandler.OnDownloadAssetbundleInfo, SyranexErrorHandler.OnDownloadAssetbundleError, () => StartCoroutine(LoadSoundsBundle(path))));
    }

    IEnumerator LoadSoundsBundle(string path)
    {
        AssetBundle bundle = AssetBundle.LoadFromFile(path);
        if (bundle == null)
        {
            Debug.LogWarning("Failed to open the voice-over bundle " + path);
            _soundsGrade = -1;
            yield break;
        }
        AssetBundleRequest request = bundle.LoadAllAssetsAsync();
        yield return request;
        SyranexAudioManager.DownloadedSoundsAssetbundle(request);
    }

    #endregion
}
