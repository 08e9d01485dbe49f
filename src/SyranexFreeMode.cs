/*
 * Runs the SDK's free-mode and subscription flow from one MonoBehaviour: it gates play behind
 * limit values kept in PlayerPrefs, shows the buy panel with its promo video, and serves as the
 * Unity IAP store listener. Setup instantiates the subscription prefab (subsGenerated), and most
 * methods reach its SyranexAssetBundle component; Setup then requests session settings.
 * InitializePurchasing registers products, and Unity IAP calls back OnInitialized, which caches
 * the static store objects, shows localised prices and re-sends any saved receipt. A purchase runs
 * from BuySubscription through BuyProductById to ProcessPurchase or OnPurchaseFailed, with the
 * RECEIPT and PRODUCT keys carrying data between steps. ContinueToGame ends the flow once
 * "syranex_Purchased" is non-empty.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Syranex.Core;
using Syranex.Sdk;
using Syranex.Sdk.Util;
using Syranex.Sdk.Interface;
using Syranex.UI;
using TMPro;
using UnityEngine.Video;
using Syranex.Core.Entities;

/// <summary>
/// Implementing IStoreListener lets Unity IAP call OnInitialized, OnInitializeFailed,
/// ProcessPurchase and OnPurchaseFailed on this component.
/// </summary>
public class SyranexFreeMode : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Set by the first instance to run Awake; a later instance only logs and leaves this reference
    /// unchanged.
    /// </summary>
    internal static SyranexFreeMode Instance;

    public bool AlreadyPurchased { get; private set; }

    /// <summary>
    /// Static, so the store controller outlives this component; it stays null until OnInitialized
    /// runs while online, and IsInitialized requires both fields.
    /// </summary>
    private static IStoreController _controller;
    private static IExtensionProvider _storeProvider;

    /// <summary>
    /// Must be assigned before Start, which looks up its ContinueToGamePanel child; the
    /// subscription prefab is also instantiated under this panel.
    /// </summary>
    public GameObject _freeModePanel;

    //Confirmation account panel
    private GameObject _continueToGamePanel;

    //Subscription panel
    public Transform subsGenerated;

    public bool purchaseSuccess;
    /// <summary>
    /// PlayerPrefs key for the last store receipt, written by PurchaseSucced; if it is present,
    /// OnInitialized re-sends it for validation, and ContinueToGame deletes it once a purchase is
    /// recorded.
    /// </summary>
    public const String RECEIPT = "SavedReceipt";
    /// <summary>
    /// PlayerPrefs key for the chosen product id, written by BuySubscription before any purchase
    /// check so the account-creation route (CheckInfo, BuyAfterAccountCreate) can read it later.
    /// </summary>
    public const String PRODUCT = "ProductBought";

    private Text _monthlySubscriptionButtonText;
    private Text _annualSubscriptionButtonText;
    private Text _unlockGameContentButtonText;
    private Text _monthlySubscriptionButtonPrice;
    private Text _annualSubscriptionButtonPrice;
    private Text _unlockGameContentButtonPrice;

    //Change email
    private Button _changeEmailButton;
    private InputField _changeEmailInput;

    //Confirm account
    private Text _emailConfirmEmailText;
    private Text _codeConfirmEmailText;

    //Fogot password panel
    private InputField _forgotPasswordInput;
    private Button _forgotPasswordSubmitButton;
    //create account panel
    private InputField _emailFieldConfirmation;
    private InputField _emailFieldCreateAccount;
    private InputField _passwordFieldCreateAccount;
    
    //Code panel
    private InputField _codeField;

    //LogIn panel
    private InputField _emailFieldLogin;
    private InputField _passwordFieldLogin;

    //Buttons
    private Button _emailProceedButton;
    private Button _codeProceedButton;
    private Button _createAccountButton;
    private Button _loginButton;

    /// <summary>
    /// False until Setup runs; while it is false, CheckLimits lets play continue without checking
    /// limits.
    /// </summary>
    private bool _freeModeEnabled;
    /// <summary>
    /// When true, ClosePanel consumes the flag and opens the Mathlab panel instead of hiding the
    /// SDK UI.
    /// </summary>
    public Boolean ShowMathlabWhenClose = false;
    /// <summary>
    /// Set by RestorePurchases on Apple platforms and cleared by ProcessPurchase and
    /// WaitForRestore.
    /// </summary>
    public bool isRestoring = false;

    //Test variable
    private static bool _testDisableDailyLimit = false;
    /// <summary>
    /// Wraps _vPlayer, which ShowBuyPanel assigns from the prefab's VideoBox child; it is null
    /// before the buy panel is first shown.
    /// </summary>
    public VideoPlayer SyranexVideo { get => _vPlayer; set => _vPlayer = value; }
    private VideoPlayer _vPlayer;
    private AudioSource _vAudio;

    //Session rules variables
    public bool DownloadedSubscriptionBundle;
    /// <summary>
    /// Makes Setup run only once per component.
    /// </summary>
    private bool _setupDone;
    /// <summary>
    /// Kept so OnPurchaseFailed can reopen the buy panel with the same back-button state it had
    /// before.
    /// </summary>
    private bool _cameFromCrosspromotion;
    /// <summary>
    /// Filled by the DownloadedSessionRule callback; GetCurrentSessionRule returns null until that
    /// callback arrives.
    /// </summary>
    private SessionRule _currentSessionRule;
    private bool _pressedInAppButton;
    /// <summary>
    /// Shown by CheckLimits when the limit check fails and hidden by GrownUpContinue after the
    /// parental gate passes.
    /// </summary>
    [SerializeField] private GameObject grownUpScreen;

    // Audio Var
    [SerializeField] private AudioClip enClip;
    [SerializeField] private AudioClip daClip;
    [SerializeField] private AudioClip nbClip;
    [SerializeField] private AudioClip svClip;
    /// <summary>
    /// Cached component of the instantiated prefab; BuyProductById uses it to redo the subscribe
    /// asset setup when the store is not ready.
    /// </summary>
    private SyranexAssetBundle syranexAssetBundle;

    void Awake()
    {
        // Keeps only the first component as the shared instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            SyranexLog.write("SyranexFreeMode already exists!", SyranexLogType.Log);
        }
    }

    void Start()
    {
        AlreadyPurchased = false;

        // Must run before LocalisePanel, which reads children of this panel.
        _continueToGamePanel = _freeModePanel.transform.Find("ContinueToGamePanel").gameObject;

        LocalisePanel();
    }

    /// <summary>
    /// Stops the promo video and its audio on pause and plays the video again on resume; nothing
    /// happens until ShowBuyPanel has assigned _vPlayer.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (_vPlayer != null)
        {

            if (pauseStatus)
            {
                // Stop rather than Pause, so on resume the video plays from the beginning.
                _vPlayer.Stop();
                if (_vAudio != null && _vAudio.isPlaying)
                {
                    _vAudio.Stop();
                }
            }
            else
            {
                _vPlayer.Play();
            }
        }
    }

    public void OnGrownUpSound()
    {
        AudioClip clip = null;

        // Maps language names to clips; any language not listed, including an empty one, falls
        // back to the English clip.
        switch (LocalisationHandler.GetLanguage)
        {
            case "English":
                clip = enClip;
                break;
            case "Danish":
                clip = daClip;
                break;
            case "Norwegian":
                clip = nbClip;
                break;
            case "Swedish":
                clip = svClip;
                break;
            default:
                clip = enClip;
                break;
        }

        SyranexAudioManager.Instance.PlayOneTime(clip);
    }

    /// <summary>
    /// One-time setup: enables free mode, instantiates the subscription prefab, records the first
    /// play time, then requests session settings from the backend.
    /// </summary>
    public void Setup()
    {
        // A second call returns here, so the prefab is never instantiated twice.
        if (_setupDone)
        {
            return;
        }

        _setupDone = true;
        _freeModeEnabled = true;

        Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerGrade();

        // Passes null because the prefab comes from GarteRix.subsPrefab and the parameter is not
        // read there.
        DownloadedSubscriptionAssetBundle(null);

        //Daily limit variables
        double fromDateTime = DateExtension.ToUnixTimestamp(DateTime.Now);
        string _DayZeroPlayTime = PlayerPrefs.GetString("syranex_DayZeroPlayTime", "");
        // An empty value marks the first run, so the current time is saved and used from then on.
        if (String.IsNullOrEmpty(_DayZeroPlayTime))
        {
            //If the _DayZeroPlayTime is not set it means it is the first time that the user is playing
            //Therefore save the current time and retrieve it back
            PlayerPrefs.SetString("syranex_DayZeroPlayTime", fromDateTime.ToString());
            _DayZeroPlayTime = fromDateTime.ToString();
        }
        // Parses the stored timestamp back and adds one day.
        DateTime currentRefresh = DateExtension.ConvertUnixtimeToDatetime(Double.Parse(_DayZeroPlayTime));
        currentRefresh = currentRefresh.AddDays(1);

        //Session Rule

        string platformSessionRules = "";
            // The platform name sent to the session-settings request is fixed as "Android".
            platformSessionRules = "Android";

        // Sends the game name, platform, user id and a language code (Danish to "da", Swedish to
        // "sw", Norwegian to "no", anything else to "en"). DownloadedSessionRule stores the rule
        // that comes back, and CrossPromotionSettings receives the cross-promotion hashtable.
        Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.SetupInterface>.GetInstance().DownloadSessionSettings(SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName, platformSessionRules, Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id, SyranexLocalisation.Instance.GetLanguage() == "Danish" ? "da" : SyranexLocalisation.Instance.GetLanguage() == "Swedish" ? "sw" : SyranexLocalisation.Instance.GetLanguage() == "Norwegian" ? "no" : "en", "0", "0", SyranexErrorHandler.OnDownloadSessionSettingsInfo, SyranexErrorHandler.OnDownloadSessionSettingsError, DownloadedSessionRule, CrossPromotionSettings);

        
    }

    /// <summary>
    /// Forwards the cross-promotion part of the session settings unchanged.
    /// </summary>
    private void CrossPromotionSettings(Hashtable settings)
    {
        SyranexCrossPromotion.Instance.CrossPromotionSettingsReceived(settings);
    }

    /// <summary>
    /// Stores the rule for later reads through GetCurrentSessionRule.
    /// </summary>
    public void DownloadedSessionRule(SessionRule sessionRule)
    {
        UnityEngine.Debug.Log("SESSION LENGTH IS" + sessionRule.Duration);
        _currentSessionRule = sessionRule;
    }

    public SessionRule GetCurrentSessionRule()
    {
        return _currentSessionRule;
    }

    /// <summary>
    /// Reports to the backend that the current user hit the maximum session length; once done,
    /// SessionDoneReceived asks for fresh limits.
    /// </summary>
    public void SessionMaxDurationReached()
    {
        string userId = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id;

        Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.SubscriptionInteface>.GetInstance().SessionMaxDurationReached(userId, SyranexErrorHandler.OnSessionMaxDurationInfo, SyranexErrorHandler.OnSessionMaxDurationError, SessionDoneReceived);
    }

    /// <summary>
    /// Reports a finished session; the float is cut to whole units by the int cast, so 12.9 is sent
    /// as 12.
    /// </summary>
    public void SessionDone(float duration)
    {
        string userId = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id;

        Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.SubscriptionInteface>.GetInstance().SessionDone(userId, (int)duration, SyranexErrorHandler.OnSessionDoneInfo, SyranexErrorHandler.OnSessionDoneError, SessionDoneReceived);
    }

    /// <summary>
    /// Completion callback for both session reports; it asks the prefab for fresh limits, and does
    /// nothing when there is no prefab.
    /// </summary>
    void SessionDoneReceived()
    {
        Transform _subsGenerated = subsGenerated;

        if (_subsGenerated != null)
        {
            _subsGenerated.GetComponent<SyranexAssetBundle>().GetLimits();
        }
    }

    /// <summary>
    /// Limit check that does not ask for fresh limits first.
    /// </summary>
    public bool UserWantsToPlayAgain()
    {
        return CheckLimits(false);
    }

    /// <summary>
    /// The test flag short-circuits the check, so CheckLimits is not called at all: no connectivity
    /// check, no limit request and no grown-up screen.
    /// </summary>
    public bool UserAnswersQuestion()
    {
        return _testDisableDailyLimit || CheckLimits(true);
    }

    /// <summary>
    /// Opens account creation when a purchase is recorded, the confirmation state is still None
    /// (default 0) and the user has not signed up.
    /// </summary>
    public void CheckAccountConfirmation()
    {
        if(UnityEngine.PlayerPrefs.GetString("syranex_Purchased") != "" && UnityEngine.PlayerPrefs.GetString("syranex_Purchased") != null && UnityEngine.PlayerPrefs.GetInt("syranex_AccountConfirmedState", 0) == (Int16)PurchaseStep.None && !Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().HasSignedUp())
        {
            ShowCreateAccount();
            _freeModePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Returns whether play may continue. It checks in this order: offline returns false after the
    /// offline error; Setup not run, a recorded purchase, or no prefab each return true; otherwise
    /// the three stored limit values decide.
    /// </summary>
    private bool CheckLimits(bool getLimits)
    {
        if (!HasInternetConnection())
            return false;

        if (!_freeModeEnabled)
        {
            return true;
        }

        if (!String.IsNullOrEmpty(UnityEngine.PlayerPrefs.GetString("syranex_Purchased"))){
            return true;
        }

        Transform _subsGenerated = subsGenerated;

        if (_subsGenerated == null)
        {
            return true;
        }

        // Only when asked; the check below reads the values stored at this moment.
        if (getLimits)
        {
            _subsGenerated.GetComponent<SyranexAssetBundle>().GetLimits();
        }
        

        int syranex_lastquestionDateBeforeToday = PlayerPrefs.GetInt("syranex_lastquestionDateBeforeToday", 0);
        int syranex_SessionLimitState = PlayerPrefs.GetInt("syranex_SessionLimitReached", (Int16)SessionLimitState.Unchecked);
        int syranex_MaxSessionDurationReached = PlayerPrefs.GetInt("syranex_MaxSessionDurationReached", (Int16)SessionDurationState.Unchecked);

        // Passes only if all three stored values are set. For example, a last-question date of 0
        // fails the check even when both state values are already set.
        bool checkPassed = syranex_lastquestionDateBeforeToday != 0 
            && syranex_SessionLimitState != (Int16)SessionLimitState.Unchecked
            && syranex_MaxSessionDurationReached != (Int16)SessionDurationState.Unchecked ? true : false;

        if (checkPassed)
        {
            return true;
        }
        else
        {

            // TrackDailyLimit and openSubscription later report this flag to analytics.
            _subsGenerated.GetComponent<SyranexAssetBundle>().LimitReached = true;

            Dictionary<string, object> data = new Dictionary<string, object> {
                {"game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName },
                {"date", System.DateTime.UtcNow.ToShortDateString() },
                {"userid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id},
                {"playerid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId() },
                {"deviceid",  SyranexSetupController.Instance.DeviceId() },
            };       
            AnalyticsHandler.instance.EventGrownUpScreen(AnalyticsHandler.EventName.UAScreen_Get_a_Grown_Up.ToString(), data);
            // Shows the SDK UI and the grown-up screen with its voice clip, then returns false so
            // the caller stops.
            SyranexUI.Instance.Toggle(true);
            grownUpScreen.SetActive(true);
            OnGrownUpSound();
            return false;
        }

    }
    /// <summary>
    /// Shows the parental gate; on success it hides the grown-up screen, logs the interrupt event
    /// and shows the interrupt screen. The failure callback only prints an empty line.
    /// </summary>
    public void GrownUpContinue()
    {
        SyranexParentalControl.INSTANCE.ShowParentalControl(() => {
            grownUpScreen.SetActive(false);

            Dictionary<string, object> data = new Dictionary<string, object> {
                {"game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName },
                {"date", System.DateTime.UtcNow.ToShortDateString() },
                {"userid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id},
                {"playerid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId() },
                {"deviceid",  SyranexSetupController.Instance.DeviceId() },
            };
            AnalyticsHandler.instance.EventInterruptScreen(AnalyticsHandler.EventName.UAScreen_Interrupt.ToString(), data);
            SyranexSetupController.Instance.screenHandler.DisplayScreen(ScreensHandler.AllScreens.interrupt);
        }, () =>
        {
            print("");
        }, true);

        
    }

    /// <summary>
    /// Sends the daily-limit event with the full field set to the AppsFlyer custom event and with a
    /// smaller set to the analytics handler; it does nothing when there is no prefab.
    /// </summary>
    public void TrackDailyLimit()
    {
        Transform _subsGenerated = subsGenerated;

        if (_subsGenerated == null)
        {
            return;
        }

        string comingFrom = "dailyLimit";
        string dailyLimitReached = _subsGenerated.GetComponent<SyranexAssetBundle>().LimitReached.ToString();
        string assetbundleId = _subsGenerated.GetComponent<SyranexAssetBundle>().AssetBundleId;
        string time = System.DateTime.Now.ToString();
        string language = PlayerPrefs.GetString("SyranexSdkLanguage", "None");
        string numberOfQuestionsAnswered = SyranexStatistics.Instance.GetSummary(false).QuestionsAnswered.ToString();
        string gameId = SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName;
        string grade = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerGrade().ToString();
        string dayOfTheWeek = DateTime.Today.DayOfWeek.ToString();
        string subject = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayer().Subject.ToString();
        string deviceModel = SystemInfo.deviceModel;
        string playerId = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId();

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        Dictionary<string, object> analyticsData = new Dictionary<string, object>();
        eventValues.Add("comingFrom", comingFrom);
        eventValues.Add("dailyLimitReached", dailyLimitReached);
        eventValues.Add("assetbundleId", assetbundleId);
        eventValues.Add("deviceModel", deviceModel);
        eventValues.Add("time", time);
        eventValues.Add("language", language);
        eventValues.Add("numberOfQuestionsAnswered", numberOfQuestionsAnswered);
        eventValues.Add("gameId", gameId);
        eventValues.Add("grade", grade);
        eventValues.Add("dayOfTheWeek", dayOfTheWeek);
        eventValues.Add("subject", subject);
        eventValues.Add("playerId", playerId);
        // The customerUserId field gets the device id, not the user id.
        eventValues.Add("customerUserId", SyranexSetupController.Instance.DeviceId());

        AppsFlyer.trackRichEvent("af_customEvent", eventValues);

        analyticsData.Add("gameId", gameId);
        analyticsData.Add("userId", MonoInterface<UserInterface>.GetInstance().GetUser().id);
        analyticsData.Add("playerId", playerId);
        analyticsData.Add("deviceId", SyranexSetupController.Instance.DeviceId());

        AnalyticsHandler.instance.EventDailyLimit(AnalyticsHandler.EventName.UAScreen_Daily_Limit.ToString(), analyticsData);
    }

    //Called from the subscription button in the Paper offboarding
    public void openSubscription()
    {
        // The working screen is shown before the asynchronous connectivity check and is hidden
        // again when the buy panel's video plays.
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);

        // Runs only when the check reports a connection, and only when the prefab exists. It logs
        // the same fields as TrackDailyLimit with comingFrom "Subscription", adds the skip state,
        // then opens the buy panel without a back button.
        SyranexDownloadHandler.instance.IsInternetAvailable((isConnected) =>
        {
            if (isConnected)
            {
                Transform _subsGenerated = subsGenerated;

                if (_subsGenerated == null)
                {
                    return;
                }

                string comingFrom = "Subscription";
                string dailyLimitReached = _subsGenerated.GetComponent<SyranexAssetBundle>().LimitReached.ToString();
                string assetbundleId = _subsGenerated.GetComponent<SyranexAssetBundle>().AssetBundleId;
                string time = System.DateTime.Now.ToString();
                string language = PlayerPrefs.GetString("SyranexSdkLanguage", "None");
                string numberOfQuestionsAnswered = SyranexStatistics.Instance.GetSummary(false).QuestionsAnswered.ToString();
                string gameId = SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName;
                string grade = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerGrade().ToString();
                string dayOfTheWeek = DateTime.Today.DayOfWeek.ToString();
                string subject = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayer().Subject.ToString();
                string deviceModel = SystemInfo.deviceModel;
                string playerId = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId();

                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                Dictionary<string, object> analyticsData = new Dictionary<string, object>();
                eventValues.Add("comingFrom", comingFrom);
                eventValues.Add("dailyLimitReached", dailyLimitReached);
                eventValues.Add("assetbundleId", assetbundleId);
                eventValues.Add("deviceModel", deviceModel);
                eventValues.Add("time", time);
                eventValues.Add("language", language);
                eventValues.Add("numberOfQuestionsAnswered", numberOfQuestionsAnswered);
                eventValues.Add("gameId", gameId);
                eventValues.Add("grade", grade);
                eventValues.Add("dayOfTheWeek", dayOfTheWeek);
                eventValues.Add("subject", subject);
                eventValues.Add("playerId", playerId);
                eventValues.Add("customerUserId", SyranexSetupController.Instance.DeviceId());

                AppsFlyer.trackRichEvent("af_customEvent", eventValues);

                analyticsData.Add("dailyLimitReached", dailyLimitReached);
                analyticsData.Add("deviceModel", deviceModel);
                analyticsData.Add("time", time);
                analyticsData.Add("language", language);
                analyticsData.Add("numberOfQuestionsAnswered", numberOfQuestionsAnswered);
                analyticsData.Add("gameId", gameId);
                analyticsData.Add("grade", grade);
                analyticsData.Add("dayOfTheWeek", dayOfTheWeek);
                analyticsData.Add("subject", subject);
                analyticsData.Add("playerId", playerId);
                analyticsData.Add("skip", SyranexSetupController.Instance.HasSkipped());
                analyticsData.Add("devicid",  SyranexSetupController.Instance.DeviceId());

                AnalyticsHandler.instance.EventSubscribeButton(AnalyticsHandler.EventName.HomeScreen_SubscribeButton.ToString(), analyticsData);

                ShowBuyPanel(false, false);
            }
        });
    }

    /// <summary>
    /// Shows the buy panel with its promo video. It returns right after turning the SDK UI on when
    /// there is no prefab, and shows the back button only when opened from cross-promotion.
    /// </summary>
    public void ShowBuyPanel(bool showLimitReachedScreen, bool cameFromCrosspromotion)
    {
        SyranexUI.Instance.Toggle(true);

        _cameFromCrosspromotion = cameFromCrosspromotion;

        Transform _subsGenerated = subsGenerated;
            if (_subsGenerated == null)
            {
                return; //we won't show anything   
            }

        // Points the prefab's VideoBox player at the configured URL; the pause handler and
        // ToggleSyranexVideo use this player afterwards.
        _vPlayer = _subsGenerated.transform.Find("VideoBox").GetComponent<VideoPlayer>();
        _vPlayer.url = SyranexSetupController.Instance.videoUrl;

        _freeModePanel.SetActive(true);

        _vPlayer.Prepare();
        // Plays at once if the video is already prepared; otherwise the prepareCompleted handler
        // plays it and hides the working screen later.
        if (_vPlayer.isPrepared)
        {
            _vPlayer.Play();
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        }
        else
        {
            _vPlayer.prepareCompleted += _vPlayer_prepareCompleted;
        }

        // Moving this object last among its siblings draws the panel above the other UI under the
        // same parent.
        transform.SetAsLastSibling();

        _subsGenerated.GetComponent<SyranexAssetBundle>().SetLoginButton();
        _subsGenerated.GetComponent<SyranexAssetBundle>().UpdateTimer();

        if (_cameFromCrosspromotion)
        {
            _subsGenerated.GetComponent<SyranexAssetBundle>().ToggleBackButon(true);
        }
        else
        {
            _subsGenerated.GetComponent<SyranexAssetBundle>().ToggleBackButon(false);
        }
    }

    /// <summary>
    /// Called when preparation finishes: plays the video, hides the working screen and makes sure
    /// the panel is visible.
    /// </summary>
    private void _vPlayer_prepareCompleted(VideoPlayer source)
    {
        print("Video is prepared");
        source.Play();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        _freeModePanel.SetActive(true);
    }

    /// <summary>
    /// Prepares the video, then plays it after a fixed 2.5 s wait whether or not preparation has
    /// finished, with frame skipping allowed.
    /// </summary>
    IEnumerator LoadVideoBeforePlaying()
    {
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        yield return new WaitForEndOfFrame();
        _vPlayer.Prepare();
        yield return new WaitForSeconds(2.5f);
        _vPlayer.skipOnDrop = true;
        if (_vAudio != null && !_vAudio.isPlaying)
        {
            _vAudio.Play();
        }
        _vPlayer.Play();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        _freeModePanel.SetActive(true);
    }

    /// <summary>
    /// Sets ShowMathlabWhenClose and hides the registration and player panels. With a prefab, it
    /// opens the Mathlab load screen only after fresh limits arrive; without one, it opens it at
    /// once.
    /// </summary>
    public void LoginBeforeSubscribe()
    {
        ShowMathlabWhenClose = true;
        SyranexRegistration.Instance.HidePanels();
        SyranexPickPlayer.Instance.HidePanel();
        SyranexPlayerCreator.Instance.HidePanel();

        Transform _subsGenerated = subsGenerated;

        if (_subsGenerated != null)
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            _subsGenerated.GetComponent<SyranexAssetBundle>().SetLoginButton();

            _subsGenerated.GetComponent<SyranexAssetBundle>().GetLimits(() => {
                GarteRix.Instance.ShowLoadScreenForMathlab();
            });
        } else
        {
            GarteRix.Instance.ShowLoadScreenForMathlab();
        }

    }

    /// <summary>
    /// Does nothing when offline. Otherwise it adds each id and type pair from productIdsAndroid to
    /// the builder and starts asynchronous store setup, which ends in OnInitialized or
    /// OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing(Dictionary<string, ProductType> productIdsIOS, Dictionary<string, ProductType> productIdsAndroid)
    {
        if (!HasInternetConnection())
            return;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (KeyValuePair<string, ProductType> item in productIdsAndroid)
        {
            builder.AddProduct(item.Key, item.Value);
        }

        UnityPurchasing.Initialize(this, builder);

        Transform _subsGenerated = subsGenerated;

        if (_subsGenerated != null)
        {
            _subsGenerated.GetComponent<SyranexAssetBundle>().GetLimits();
        }
    }

    /// <summary>
    /// True only after OnInitialized has cached both store objects.
    /// </summary>
    private bool IsInitialized()
    {
        return _controller != null && _storeProvider != null;
    }

    /// <summary>
    /// Only logs, so the store objects stay null and BuyProductById keeps returning false.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Loads the registration panels if they are missing, then opens account creation; every
    /// outcome leads to ContinueToGame.
    /// </summary>
    public void ShowCreateAccount()
    {
        if(SyranexRegistration.Instance == null)
        {
            SyranexSetupController.Instance.LoadRegistrationPanels(true, ContinueToGame, ContinueToGame, ContinueToGame);
        }

        SyranexRegistration.Instance.GoToCreateAccountScreen(false, ContinueToGame, ContinueToGame, ContinueToGame);
    }

    /// <summary>
    /// Account creation reached from BuySubscription; every outcome leads to CheckInfo, which goes
    /// on with the purchase.
    /// </summary>
    private void CreateAccount()
    {
        SyranexSetupController.Instance.LoadRegistrationPanels(CheckInfo, CheckInfo, CheckInfo);
        SyranexRegistration.Instance.GoToCreateAccountScreen(false, CheckInfo, CheckInfo, CheckInfo);
    }

    /// <summary>
    /// Runs after the subscription info request: it buys the product stored under PRODUCT unless
    /// the user is already subscribed, in which case it goes straight to ContinueToGame.
    /// </summary>
    private void BuyAfterAccountCreate()
    {
        if (!SyranexSetupController.Instance.IsUserSubscribed())
        {
            print("User is not subscribed");
            BuyProductById(PlayerPrefs.GetString(PRODUCT));
        }
        else
        {
            print("User is subscribed");
            ContinueToGame();
        }
    }

    /// <summary>
    /// Closes the buy panel, then asks the backend about the stored product for this device and the
    /// Android bundle id; BuyAfterAccountCreate runs when the request completes.
    /// </summary>
    private void CheckInfo()
    {
        ClosePanel();

        String bundle = String.Empty;
            bundle = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid;

        StartCoroutine(Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.SubscriptionInteface>.GetInstance().GetSubscriptionInfo(PlayerPrefs.GetString(PRODUCT), SyranexSetupController.Instance.DeviceId(), bundle, SyranexErrorHandler.OnSubscriptionInfoInfo, SyranexErrorHandler.OnSubscriptionInfoError, BuyAfterAccountCreate));
    }

    public void CheckSubscription()
    {
        String bundle = String.Empty;
            bundle = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid;

        // The product id is the bundle id plus ".lifetime": bundle "a.b" gives "a.b.lifetime".
        StartCoroutine(Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.SubscriptionInteface>.GetInstance().GetSubscriptionInfo(bundle + ".lifetime", SyranexSetupController.Instance.DeviceId(), bundle, SyranexErrorHandler.OnSubscriptionInfoInfo, SyranexErrorHandler.OnSubscriptionInfoError, SubInfo));
    }

    /// <summary>
    /// Continues to the game only for a subscribed user; otherwise it does nothing.
    /// </summary>
    public void SubInfo()
    {
        if (SyranexSetupController.Instance.IsUserSubscribed())
        {
            print("User is subscribed");
            ContinueToGame();
        }
    }

    public void ToggleFreemodePanel(bool active)
    {
        _freeModePanel.SetActive(active);
    }

    public void ToggleSyranexVideo(bool toggle)
    {
        // Acts only on a prepared video, so a call made while the video is still loading is
        // ignored.
        if (subsGenerated != null && SyranexVideo != null && SyranexVideo.isPrepared)
        {
            if (toggle)
            {
                SyranexVideo.Play();
            }
            else
            {
                SyranexVideo.Pause();
            }
        }
    }

    /// <summary>
    /// Closes the buy panel; it does nothing when the panel is missing or already hidden.
    /// </summary>
    public void ClosePanel()
    {
        if (_freeModePanel == null || !_freeModePanel.activeSelf)
        {
            return;
        }

        // A pending Mathlab request wins; otherwise the SDK UI is hidden only when no home,
        // Mathlab, question or reward screen is visible.
        if (ShowMathlabWhenClose)
        {
            ShowMathlabWhenClose = false;
            GarteRix.Instance.ShowMathlabPanel();
        }
        else if (!SyranexHomeGameScreen.Instance.gameObject.activeSelf && !GarteRix.Instance.IsShowing() && !SyranexQuestionsBase.Instance.AreQuestionsShowing() && !SyranexRewardSystem.INSTANCE.IsActive())
        {
            SyranexAudioManager.IN_UI = false;
            SyranexUI.Instance.Toggle(false);
        }

        if (_vPlayer != null && _vAudio != null)
        {
            _vPlayer.Stop();
            _vAudio.Stop();
        }

        _freeModePanel.SetActive(false);
        _continueToGamePanel.SetActive(false);
        // Registration panels are unloaded on every close, so ShowCreateAccount and CreateAccount
        // reload them when needed.
        SyranexSetupController.Instance.UnloadRegistrationPanels();
    }

    /// <summary>
    /// Entry point for a buy button. The product id is saved before the connectivity check, so the
    /// account route can read it after sign-up.
    /// </summary>
    public void BuySubscription(string productId)
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        PlayerPrefs.SetString(PRODUCT, productId);

        if (!HasInternetConnection())
            return;

        // A user who has not signed up creates an account first; CheckInfo then continues the
        // purchase.
        if (!Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().HasSignedUp())
        {
            CreateAccount();
            return;
        }

        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        // The frozen working screen stays up until OnPurchaseFailed or ContinueToGame unfreezes
        // it.
        SyranexWorkingScreen.Instance.FreezeScreen = true;
        BuyProductById(productId);
    }

    /// <summary>
    /// Starts the coroutine that waits for saved data and then shows the buy panel; it also loads
    /// the questions panel for the player's subject if it is missing.
    /// </summary>
    public void ShowLoadScreenForFreeMode(PurchaseStep purchaseStep)
    {
        SyranexTerms.Instance.CheckTerms();

        StartCoroutine(SaveQuestionsThenShowFreeMode(true, purchaseStep));

        if(SyranexQuestionsBase.Instance == null)
        {
            SyranexSetupController.Instance.LoadQuestionsPanel(Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayer().Subject);
        }
    }

    IEnumerator SaveQuestionsThenShowFreeMode(bool success, PurchaseStep purchaseStep)
    {
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);

        yield return new WaitForEndOfFrame();

        // Reads syranex_baseSaved. If it is below 2, it resets SyranexStatsDownloadedFirstTime to
        // 0 and polls every 0.1 s until another part of the program stores 2 or more.
        float baseSaved = PlayerPrefs.GetFloat("syranex_baseSaved");

            if (baseSaved < 2) { 
                PlayerPrefs.SetInt("SyranexStatsDownloadedFirstTime", 0);
                PlayerPrefs.Save();
            }

            while (baseSaved < 2){
                yield return new WaitForSeconds(0.1f);
                baseSaved = PlayerPrefs.GetFloat("syranex_baseSaved");
            }
       

        // Opens the buy panel with the back button shown, since cameFromCrosspromotion is passed
        // as true.
        ShowBuyPanel(false, true);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

        bool subscribeState = !String.IsNullOrEmpty(UnityEngine.PlayerPrefs.GetString("syranex_Purchased", "")) ? true : false;

        // Goes straight to the game only for the Bought step when a purchase is already recorded.
        if (success && purchaseStep == PurchaseStep.Bought && subscribeState)
        {
            ContinueToGame();
        }
    }

    /// <summary>
    /// Starts a store purchase. A true result means only that the purchase started; the outcome
    /// arrives through ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    private bool BuyProductById(string productId)
    {
        if (!HasInternetConnection())
            return false;

        // While the store is not ready, it redoes the subscribe asset setup on the prefab and
        // reports failure.
        if (!IsInitialized())
        {
            if(syranexAssetBundle != null)
            {
                syranexAssetBundle.SetupSubscribeAsset();
            }
            return false;
        }

        if (IsInitialized())
        {
            _pressedInAppButton = true;
            Product product = _controller.products.WithID(productId);

            // The product must exist in the store catalogue and be available; otherwise the user
            // sees the in-app purchase error.
            if (product != null && product.availableToPurchase)
            {
                SyranexLog.write(string.Format("Purchasing product asychronously: '{0}'", product.definition.id), SyranexLogType.Log);

                Dictionary<string, object> analyticsData = new Dictionary<string, object> {
                    {"game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName },
                    {"date", System.DateTime.UtcNow.ToShortDateString() },
                    {"userid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id},
                    {"playerid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId() },
                    {"deviceid",  SyranexSetupController.Instance.DeviceId() },
                    {"product", productId}
                };
                AnalyticsHandler.instance.LogSyranexEvent(AnalyticsHandler.EventName.PurchaseInitiated.ToString(), analyticsData);

                // Asynchronous; ProcessPurchase or OnPurchaseFailed reports the result.
                _controller.InitiatePurchase(product);

                return true;
            }
            else
            {
                SyranexLog.write("BuyProductById: FAIL. Not purchasing product, either is not found or is not available for purchase", SyranexLogType.Error);
                SyranexError.ThrowSyranexError("Purchase failed. In-app purchases may be disabled on your device.", "", new System.Diagnostics.StackTrace(), false);

                return false;
            }
        }
        else
        {
            SyranexLog.write("BuyProductById FAIL. Not initialized.", SyranexLogType.Error);
            SyranexError.ThrowSyranexError("Purchase failed. In-app purchases may be disabled on your device.", "", new System.Diagnostics.StackTrace(), false);

            return false;
        }
    }

    /// <summary>
    /// Restores purchases, supported only on iPhone and macOS players; other platforms get an
    /// error. The offline and not-initialized cases show an error and hide the working screen.
    /// </summary>
    public void RestorePurchases()
    {
        if (!HasInternetConnection())
            return;

        SyranexAudioManager.Instance.Play("buttonclick");
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);

        if (!IsInitialized())
        {
            SyranexLog.write("RestorePurchases FAIL. Not initialized.", SyranexLogType.Log);
            SyranexError.ThrowSyranexError("RestorePurchases failed", "Not initialized", new System.Diagnostics.StackTrace(), true);
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Restored transactions come back through ProcessPurchase, which reads and clears
            // isRestoring.
            _pressedInAppButton = true;
            isRestoring = true;

            SyranexLog.write("RestorePurchases started ...", SyranexLogType.Debug);

            var apple = _storeProvider.GetExtension<IAppleExtensions>();

            apple.RestoreTransactions((result) =>
            {
                SyranexLog.write("RestorePurchases continuing: " + result.ToString() + ". If no further messages, no purchases available to restore", SyranexLogType.Log);

                //If no purchases are available to restore, result will be false
                if (!result)
                {
                    SyranexError.ThrowSyranexError("Restore Purchases failed", "", new System.Diagnostics.StackTrace(), true);
                }
                else
                {
                    StartCoroutine(WaitForRestore());
                }

                SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

                return;
            });
        }
        else
        {
            SyranexLog.write("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform, SyranexLogType.Log);
            SyranexError.ThrowSyranexError("Restore Purchases failed", "Not supported on this platform " + Application.platform, new System.Diagnostics.StackTrace(), true);
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        }
    }

    /// <summary>
    /// Waits at least one round of end-of-frame plus 2 s, and repeats while isRestoring is false.
    /// Once the flag is true, it shows the log-in message and clears the flag.
    /// </summary>
    IEnumerator WaitForRestore()
    {
        do
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(2);

        } while (!isRestoring);

        SyranexError.ThrowSyranexError("Please log in to access the games if you are having a SYRANEX subscription.", "", new System.Diagnostics.StackTrace(), false);

        isRestoring = false;
        StopCoroutine("WaitForRestore");
    }

    /// <summary>
    /// Store setup callback. If the device is offline at this moment it returns before caching
    /// anything, so IsInitialized stays false.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        if (!HasInternetConnection())
            return;
        SyranexLog.write("OnInitialized called", SyranexLogType.Debug);

        _controller = controller;
        _storeProvider = extensions;

        Transform _subsGenerated = subsGenerated;

        if (_subsGenerated != null)
        {
            // Passes each product's localised price string and value to the prefab, then refreshes
            // the price UI once.
            foreach (var item in controller.products.all)
            {
                _subsGenerated.GetComponent<SyranexAssetBundle>().LocalisePrises(item.definition.id, item.metadata.localizedPriceString, item.metadata.localizedPrice);
            }
            _subsGenerated.GetComponent<SyranexAssetBundle>().UpdatePriceUI();
        }
        
        // A receipt still saved here means the earlier purchase never reached ContinueToGame, so
        // it is sent again for validation.
        if (PlayerPrefs.HasKey(RECEIPT))
        {
            String product = PlayerPrefs.GetString(PRODUCT);
            String receipt = PlayerPrefs.GetString(RECEIPT);
            ValidateReceipt(product, receipt, true);
        }

    }

    /// <summary>
    /// Handles new and restored purchases. During a restore it shows a verifying message first,
    /// then records the purchase.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (isRestoring)
        {
            isRestoring = false;
            SyranexError.ThrowSyranexError("Restoring the product", "Verifying", new System.Diagnostics.StackTrace(), false);
        }

        PurchaseSucced(args.purchasedProduct.definition.id, args.purchasedProduct.receipt);
        // Complete tells Unity IAP the transaction is finished, so the store does not deliver it
        // again.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Saves the receipt and product id, sends tracking and analytics events, then hands the
    /// purchase to the prefab. When bought is true, _controller must already be set because the
    /// price is read from the store.
    /// </summary>
    public void PurchaseSucced(string name, string receipt, bool bought = true)
    {
        purchaseSuccess = true;
        PlayerPrefs.SetString(RECEIPT, receipt);
        PlayerPrefs.SetString(PRODUCT, name);

        if (bought)
        {
            Dictionary<string, string> eventValues = new Dictionary<string, string>();

            eventValues.Add("af_currency", $"{_controller.products.WithID(name).metadata.isoCurrencyCode}");
            eventValues.Add("af_price", $"{_controller.products.WithID(name).metadata.localizedPrice}");

            string productName = "";

            // Product type is found by substring, with "lifetime" checked first: "x.lifetime"
            // gives lifetime, "x.monthly" gives monthlySub, and any other id, such as "x.annual",
            // gives yearlySub.
            if (name.Contains("lifetime"))
            {
                productName = "lifetime";
            } else if (name.Contains("monthly"))
            {
                productName = "monthlySub";
            } else
            {
                productName = "yearlySub";
            }

            eventValues.Add("af_content_type", $"{productName}");
            eventValues.Add("af_quantity", "1");

            String playerId = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId();

            eventValues.Add("playerId", $"{playerId}");
            eventValues.Add("customerUserId", SyranexSetupController.Instance.DeviceId());

            AppsFlyer.trackRichEvent("af_purchase", eventValues);
        }

        SyranexLog.write("PurchaseSucced " + name, SyranexLogType.Log);

        Dictionary<string, object> analyticsData = new Dictionary<string, object> {
                    {"game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName },
                    {"date", System.DateTime.UtcNow.ToShortDateString() },
                    {"userid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id},
                    {"playerid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId() },
                    {"deviceid",  SyranexSetupController.Instance.DeviceId() },
                    {"product", PlayerPrefs.GetString(PRODUCT)}
                };
        AnalyticsHandler.instance.LogSyranexEvent(AnalyticsHandler.EventName.PurchaseSuccessful.ToString(), analyticsData);

        Transform _subsGenerated = subsGenerated;
            if (_subsGenerated != null)
            {
                _subsGenerated.GetComponent<SyranexAssetBundle>().OnProductPurchased(name, receipt, bought);
            }
        
    }

    /// <summary>
    /// Sends the receipt and product id with the Android bundle id and a fixed placeholder game
    /// name; ContinueToGame runs once the request completes.
    /// </summary>
    private void ValidateReceipt(String name, String receipt, bool bought)
    {
        String gameName = "AssetBundleNotFound";
        String bundle = "";
            bundle = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid;

        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        StartCoroutine(Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.SubscriptionInteface>.GetInstance().SendReceipt(receipt, name, gameName, bundle, SyranexErrorHandler.OnReceiptInfo, SyranexErrorHandler.OnReceiptError, ContinueToGame));
    }

    /// <summary>
    /// Reopens the buy panel and removes the frozen working screen before showing any error.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        ShowBuyPanel(false, _cameFromCrosspromotion);
        SyranexWorkingScreen.Instance.FreezeScreen = false;
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

        SyranexLog.write(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason), SyranexLogType.Warning);

        // Comparing the enum names equals comparing the values: a cancelled purchase shows no
        // error popup but is still logged to analytics below.
        if (failureReason.ToString() != PurchaseFailureReason.UserCancelled.ToString())
        {
            switch (failureReason)
            {
                case PurchaseFailureReason.DuplicateTransaction:
                    SyranexError.ThrowSyranexError("You already purchased this product. Please login with the Syranex account you used to make this purchase.", "", new System.Diagnostics.StackTrace(), false);
                    break;
                case PurchaseFailureReason.ExistingPurchasePending:
                    SyranexError.ThrowSyranexError("Puchase failed. An existing purchase is pending.", "", new System.Diagnostics.StackTrace(), false);
                    break;
                case PurchaseFailureReason.ProductUnavailable:
                    SyranexError.ThrowSyranexError("Puchase failed. Product is unavailable.", "", new System.Diagnostics.StackTrace(), false);
                    break;
                case PurchaseFailureReason.PurchasingUnavailable:
                    SyranexError.ThrowSyranexError("Puchase failed. In-app purchases are disabled on your device.", "", new System.Diagnostics.StackTrace(), false);
                    break;
                case PurchaseFailureReason.PaymentDeclined:
                    SyranexError.ThrowSyranexError("Puchase failed. Payment was declined.", "", new System.Diagnostics.StackTrace(), false);
                    break;
                case PurchaseFailureReason.SignatureInvalid:
                    SyranexError.ThrowSyranexError("Puchase failed. Invalid purchasing signature.", "", new System.Diagnostics.StackTrace(), false);
                    break;
                default:
                    SyranexError.ThrowSyranexError("Error purchasing " + product.definition.storeSpecificId, failureReason.ToString(), new System.Diagnostics.StackTrace(), false);
                    break;
            }
        }

        Dictionary<string, object> analyticsData = new Dictionary<string, object> {
                    {"game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName },
                    {"date", System.DateTime.UtcNow.ToShortDateString() },
                    {"userid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().id},
                    {"playerid", Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId() },
                    {"deviceid",  SyranexSetupController.Instance.DeviceId() },
                    {"failreason", failureReason.ToString()}
                };
        AnalyticsHandler.instance.LogSyranexEvent(AnalyticsHandler.EventName.PurchaseFailed.ToString(), analyticsData);
    }

    /// <summary>
    /// Throws if _freeModePanel is unassigned, unlike ClosePanel, which checks for null.
    /// </summary>
    public bool IsShowing()
    {
        return _freeModePanel.activeSelf;
    }

    /// <summary>
    /// Instantiates GarteRix's subscription prefab under the free-mode panel, names it by screen
    /// orientation and caches its component. InitialSetup runs before SetupSubscribeAsset.
    /// </summary>
    public void DownloadedSubscriptionAssetBundle(AssetBundle assetBundle)    {

        GameObject _assetPrefab = null;

        _assetPrefab = GarteRix.Instance.subsPrefab;

        subsGenerated = Instantiate(_assetPrefab, _freeModePanel.transform).transform;

        if (SyranexSetupController.Instance.IsPortraitMode)
        {
            subsGenerated.name = "SubscribeBundle(Clone)";
        } else
        {
            subsGenerated.name = "SubscribeBundleLandscape(Clone)";
        }

        syranexAssetBundle = subsGenerated.GetComponent<SyranexAssetBundle>();

        syranexAssetBundle.InitialSetup();
        syranexAssetBundle.SetupSubscribeAsset();
    }

    /// <summary>
    /// Checks only whether any network is reachable. When none is, it plays the error sound, shows
    /// the error and hides the working screen before returning false, so callers only need to
    /// return.
    /// </summary>
    public bool HasInternetConnection()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            SyranexAudioManager.Instance.Play("generalError");
            SyranexError.ThrowSyranexError("Please check your internet connection.", "No internet connection found", new System.Diagnostics.StackTrace(), false);
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Final step after sign-up or validation. A recorded purchase clears the saved receipt and
    /// product so OnInitialized does not re-send them; then the user is sent to account creation,
    /// shown an error, or shown the continue panel.
    /// </summary>
    public void ContinueToGame()
    {
        Debug.Log("Control passed to ContinueToGame");

        bool subscribeState = !String.IsNullOrEmpty(UnityEngine.PlayerPrefs.GetString("syranex_Purchased", "")) ? true : false;

        Debug.Log("subscribeState= " + subscribeState);

        if (subscribeState)
        {
            PlayerPrefs.DeleteKey(SyranexFreeMode.RECEIPT);
            PlayerPrefs.DeleteKey(SyranexFreeMode.PRODUCT);
        }

        if (!Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().HasSignedUp())
        {
            ShowCreateAccount();
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
            return;
        }
        else
        {
            // Signed up but nothing recorded under syranex_Purchased means validation failed; the
            // user sees the support message and the working screen is unfrozen and hidden.
            if (!subscribeState)
            {
                SyranexError.ThrowSyranexError("Could not validate purchase. Please email support@helpdesk.example for help.", "unable to validate purchase", new System.Diagnostics.StackTrace(), false);
                SyranexWorkingScreen.Instance.FreezeScreen = false;
                SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
                return;
            }

            String playerId = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.PlayerInterface>.GetInstance().GetPlayerId();
            int avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + playerId, 0);
            SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _continueToGamePanel.transform.Find("Avatar").Find("AvatarImage").GetComponent<Image>(), SyranexSettings.AvatarPose.Happy);

            ShowMathlabWhenClose = true;
            SyranexPlayerCreator.Instance.HidePanel();
            SyranexPickPlayer.Instance.HidePanel();

            if (SyranexRegistration.Instance != null)
            {
                SyranexRegistration.Instance.HidePanels();
            }

            _continueToGamePanel.SetActive(true);

            if (subscribeState)
            {                
                // Stores AccountConfirmed so that CheckAccountConfirmation, which looks for None,
                // stops opening account creation.
                PlayerPrefs.SetInt("syranex_AccountConfirmedState", (int)System.Convert.ToInt16(PurchaseStep.AccountConfirmed));
                PlayerPrefs.Save();
            }

            string email = Syranex.Sdk.Interface.MonoInterface<Syranex.Sdk.Interface.UserInterface>.GetInstance().GetUser().Email;
            TextMeshProUGUI warningText = _continueToGamePanel.transform.Find("MessageText").GetComponent<TextMeshProUGUI>();
            // A trailing space after SYRANEX marks text that was already extended. The first call
            // turns " SYRANEX" into " SYRANEX <with> <email>", and later calls only log.
            if (!warningText.text.Contains(" SYRANEX "))
            {

                warningText.text = warningText.text.Replace(" SYRANEX", " SYRANEX " + SyranexLocalisation.Instance.SubscriptionTexts["with"] + " " + email);
            }
            else
            {
                Debug.Log("EMAIL NOT ADDED (to continue game screen): " + warningText.text);
            }

            SyranexUI.Instance.Toggle(false);

            // Hides the free-mode panel directly rather than through ClosePanel, so the Mathlab
            // flag set above stays pending.
            Instance.ToggleFreemodePanel(false);
            SyranexWorkingScreen.Instance.FreezeScreen = false;
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

            SyranexHomeGameScreen.Instance.UpdateScreen();
        }
    }

    /// <summary>
    /// Static switch read only by UserAnswersQuestion.
    /// </summary>
    public static void SetTestDisableDailyLimit(bool value)
    {
        _testDisableDailyLimit = value;
    }

    /// <summary>
    /// Localises the continue panel's title and button text by position, and its message text under
    /// the "congrats" key; it needs _continueToGamePanel, which Start sets just before.
    /// </summary>
    void LocalisePanel()
    {
        List<TextMeshProUGUI> objectsToLocalise = new List<TextMeshProUGUI>();

        objectsToLocalise.Add(_continueToGamePanel.transform.Find("TitleText").GetComponent<TextMeshProUGUI>());
        objectsToLocalise.Add(_continueToGamePanel.transform.Find("ContinueButton").Find("Text").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(objectsToLocalise.ToArray(), SyranexLocalisation.LocalisePanelTypes.Subscription);

        Dictionary<string, TextMeshProUGUI> objectsToLocaliseDictionary = new Dictionary<string, TextMeshProUGUI>();
        objectsToLocaliseDictionary.Add("congrats", _continueToGamePanel.transform.Find("MessageText").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanelWithDictionary(objectsToLocaliseDictionary, SyranexLocalisation.LocalisePanelTypes.Subscription);
    }
}
