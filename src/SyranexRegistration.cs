/*
 * Runs the sign-in, create-account and forgot-password screens. It checks input locally, marks
 * empty or invalid fields by enabling their "ErrorImage" child, and passes the values to
 * UserInterface for login, registration, account update, skipped signup or password reset. One
 * static Instance is kept, and Awake finds every field, button and toggle by child name under the
 * inspector-assigned screens, so those hierarchies must exist before any handler runs. Each server
 * request first turns on the working screen. Its callbacks log an analytics event and then choose,
 * by player count, between create-player, pick-player or the static OnLoginUser /
 * OnRegisterNewUser / OnUpdateUser actions, which GoToCreateAccountScreen overwrites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Syranex.Sdk.Interface;
using Syranex.Core.Entities;
using Syranex.Core;
using Syranex.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

public class SyranexRegistration : MonoBehaviour
{
    /// <summary>
    /// Set by the first component to run Awake and cleared only in that component's OnDestroy; any
    /// later copy removes itself in Awake.
    /// </summary>
    public static SyranexRegistration Instance;
    /// <summary>
    /// Optional: Awake only fills it when a child named "InitialScreen" exists, and every later use
    /// checks it for null first.
    /// </summary>
    private GameObject _initialScreen;
    /// <summary>
    /// Assigned in the inspector; Awake reads children of this screen and of _signinScreen without
    /// null checks, so both must be set.
    /// </summary>
    public GameObject _createAccountScreen;
    public GameObject _signinScreen;
    public GameObject _parentScreen;

    InputField _emailFieldSignin;
    InputField _passwordFieldSignin;

    InputField _emailFieldCreateAccount;
    InputField _passwordFieldCreateAccount;

    Button _signinButton;
    Button _createAccountButton;

    Toggle _termsToggle;

    GameObject _forgotPasswordPanel;
    Button _forgotPasswordButton;
    Button _resetPasswordButton;

    ScreensHandler screenHandler;

    /// <summary>
    /// Taken again from the pressed button on each ShowPassword call, so they refer to whichever
    /// eye button was used last.
    /// </summary>
    Image eyeOn;
    Image eyeOff;

    InputField _forgotPasswordField;

    [HideInInspector] public int jsonScreenVersion = 1;

    /// <summary>
    /// ShowPassword sets this from the field's content type at the start of every call, so the
    /// value left over from an earlier call does not change the result.
    /// </summary>
    bool showPwd = true;

    // Until a caller sets them, login and a skipped signup end on the Mathlab, as at the start.
    public static Action OnLoginUser = () => SyranexSetupController.Instance.LoadMainMenuShowMathlab();
    public static Action OnRegisterNewUser = () => SyranexSetupController.Instance.LoadMainMenuShowMathlab();
    /// <summary>
    /// Has no default and stays null until GoToCreateAccountScreen assigns it; FinishedUpdateUser
    /// invokes it without a null check.
    /// </summary>
    public static Action OnUpdateUser;

    #region initialisation / destruction
    void Awake()
    {
        // The first component wins; it alone resolves the UI references below.
        if (Instance == null)
        {
            Instance = this;
            // The optional initial screen is looked up by name and kept only if present.
            if (transform.Find("InitialScreen"))
            {
                _initialScreen = transform.Find("InitialScreen").gameObject;
            }

            // Child names must match exactly: if Find returns null, the GetComponent call on it
            // throws NullReferenceException and the rest of Awake does not run.
            _emailFieldSignin = _signinScreen.transform.Find("EmailField").GetComponent<InputField>();
            _passwordFieldSignin = _signinScreen.transform.Find("PasswordField").GetComponent<InputField>();

            _emailFieldCreateAccount = _createAccountScreen.transform.Find("EmailField").GetComponent<InputField>();
            _passwordFieldCreateAccount = _createAccountScreen.transform.Find("PasswordField").GetComponent<InputField>();

            _signinButton = _signinScreen.transform.Find("SigninButton").GetComponent<Button>();
            _createAccountButton = _createAccountScreen.transform.Find("CreateAccountButton").GetComponent<Button>();

            _termsToggle = _createAccountScreen.transform.Find("TermsToggle").GetComponent<Toggle>();

            _forgotPasswordPanel = _signinScreen.transform.Find("ForgotPasswordPanel").gameObject;
            _forgotPasswordField = _forgotPasswordPanel.transform.Find("ForgottenPasswordField").GetComponent<InputField>();

            // InputField.placeholder takes any Graphic, so when none is set in the inspector the
            // field's TextMeshProUGUI child named "Placeholder" is used instead.
            if(_emailFieldSignin.placeholder == null)
            {
                _emailFieldSignin.placeholder = _emailFieldSignin.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>();
            }
            if (_passwordFieldSignin.placeholder == null)
            {
                _passwordFieldSignin.placeholder = _passwordFieldSignin.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>();
            }
            if (_emailFieldCreateAccount.placeholder == null)
            {
                _emailFieldCreateAccount.placeholder = _emailFieldCreateAccount.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>();
            }
            if (_passwordFieldCreateAccount.placeholder == null)
            {
                _passwordFieldCreateAccount.placeholder = _passwordFieldCreateAccount.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>();
            }
        }
        else
        {
            Debug.LogWarning("Multiple instances of SyranexRegistration detected. Removing this one.");
            // Destroy(this) removes only this component; the duplicate's GameObject and its other
            // components stay in the scene.
            Destroy(this);
        }
    }

    void Start()
    {
        // Runs in Start so that every Awake has already run, including this one, which resolves
        // the screens used here.
        LocalisePanel();
    }

    void OnDestroy()
    {
        // Only the registered instance clears the static reference, not a destroyed duplicate
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
    #region other buttons

    public void ToggleForgotPasswordPanel()
    {
        // Opening shows the panel; closing also clears every error mark so none remain when the
        // sign-in screen is seen again.
        if (_forgotPasswordPanel.activeSelf == false)
        {
            _forgotPasswordPanel.SetActive(true);

            // populate the email field
            if (!string.IsNullOrEmpty(_emailFieldSignin.text) && string.IsNullOrEmpty(_forgotPasswordField.text))
            {
                // Copies the sign-in email only into an empty reset field, so an address already
                // typed there is kept.
                _forgotPasswordField.text = _emailFieldSignin.text;
            }
        }
        else
        {
            EnableButtonsAll();
            _forgotPasswordPanel.SetActive(false);
        }

        // The click sound plays both when opening and when closing.
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    public void SkipSignup()
    {
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        // The device id identifies the skipped signup; FinishedSkippingSignup later receives the
        // player count, and the last callback handles downloaded subtopics.
        UserInterface.GetInstance().SkipSignup(
            SyranexSetupController.Instance.DeviceId(),
            SyranexErrorHandler.OnSkipSignupInfo,
            SyranexErrorHandler.OnSkipSignupError,
            FinishedSkippingSignup,// load queried locales and selected subtopics from profile
            SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics
            );
        SyranexAudioManager.Instance.Play("buttonclick");
    }
    /// <summary>
    /// Routes by player count: 0 opens create-player, 1 goes straight to OnRegisterNewUser, and any
    /// larger count such as 3 opens pick-player with OnRegisterNewUser as the continuation.
    /// </summary>
    private void FinishedSkippingSignup(int playerCount)
    {
        print("Finished skip signup, logging event");
        var eventParms = new Dictionary<string, object>();
        eventParms.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
        // ToShortDateString formats with the current culture, so the logged date string depends on
        // device settings.
        eventParms.Add("date", DateTime.UtcNow.ToShortDateString());
        eventParms.Add("deviceid", SyranexSetupController.Instance.DeviceId());
        // userid is added only when a user exists, and playerid only when playerCount is above
        // zero, so the event's keys vary per call.
        if (UserInterface.GetInstance().HasUser()) { eventParms.Add("userid", UserInterface.GetInstance().GetUser().id); }
        if (playerCount > 0) { eventParms.Add("playerid", PlayerInterface.GetInstance().GetPlayerId()); }

        AnalyticsHandler.instance.EventSkipAndPlay(AnalyticsHandler.EventName.SkippedSignUp.ToString(), eventParms);

        switch (playerCount)
        {
            case 0:
                SyranexSetupController.Instance.LoadMainMenuShowCreatePlayer(OnRegisterNewUser, SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics);
                break;
            case 1:
                OnRegisterNewUser();
                break;
            default:
                SyranexSetupController.Instance.LoadMainMenuShowPickPlayer(false, OnRegisterNewUser, SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics);
                break;
        }
    }

    public void ForgotPassword()
    {
        bool validated = true;
        // Only emptiness is checked; the address format is left to the server.
        if (_forgotPasswordField.text.Length == 0)
        {
            validated = false;
            _forgotPasswordField.transform.Find("ErrorImage").GetComponent<Image>().enabled = true;
            
        }

        if (validated)
        {
            // show the username/wait scene
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            // ResetPassword yields an IEnumerator run as a coroutine on this MonoBehaviour, so it
            // stops if this GameObject is deactivated or destroyed before it finishes.
            StartCoroutine(
                UserInterface.GetInstance().ResetPassword(
                _forgotPasswordField.text,
                SyranexErrorHandler.OnResetPasswordInfo,
                SyranexErrorHandler.OnResetPasswordError,
                ResetPasswordSuccess)
            );
        }
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    private void ResetPasswordSuccess(string msg)
    {
        // The success message is shown through the same popup used for errors, with an empty
        // second argument, and then the working screen is hidden.
        SyranexError.ThrowSyranexError(msg, "");
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    #endregion

    #region registration buttons

    public void RegisterUser()
    {
        bool validated = true;

        // Example: a password of "abc12" has length 5 and fails here. An empty password also fails
        // here and again in the later empty check, so it gets both the popup and the mark.
        if (_passwordFieldCreateAccount.text.Length < 6)
        {
            validated = false;
            _passwordFieldCreateAccount.transform.Find("ErrorImage").GetComponent<Image>().enabled = true;

            SyranexError.ThrowSyranexError("Password should be at least 6 characters long", "minimum char", new System.Diagnostics.StackTrace());
        }

        // Registration needs the terms toggle on; otherwise only its error mark is shown, with no
        // popup.
        if (_termsToggle.isOn == false)
        {
            validated = false;
            _termsToggle.transform.Find("ErrorImage").GetComponent<Image>().enabled = true;
        }

        if (_emailFieldCreateAccount.text.Length == 0)
        {
            validated = false;
            _emailFieldCreateAccount.transform.Find("ErrorImage").GetComponent<Image>().enabled = true;
        }

        if (_passwordFieldCreateAccount.text.Length == 0)
        {
            validated = false;
            _passwordFieldCreateAccount.transform.Find("ErrorImage").GetComponent<Image>().enabled = true;
        }

        // Every check above runs before this test, so all invalid fields are marked at once rather
        // than one per press.
        if (validated)
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            // When UserInterface already holds a user, the same email, password and terms are sent
            // as an update to that user; otherwise a new user is registered.
            if (UserInterface.GetInstance().HasUser())
            {
                UserInterface.GetInstance().SignupUpdate(
                    _emailFieldCreateAccount.text,
                    _passwordFieldCreateAccount.text,
                    _termsToggle.isOn,
                    SyranexErrorHandler.OnUpdateUserInfo,
                    SyranexErrorHandler.OnUpdateUserError,
                    FinishedUpdateUser
                    );
            }
            else
            {
                UserInterface.GetInstance().RegisterNewUser(
                    _emailFieldCreateAccount.text,
                    _passwordFieldCreateAccount.text,
                    _termsToggle.isOn,
                    SyranexErrorHandler.OnRegisterUserInfo,
                    SyranexErrorHandler.OnRegisterUserError,
                    FinishedRegisterUser
                    );
            }
        }
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    public void FinishedUpdateUser()
    {
        // The screen is hidden before OnUpdateUser runs, and the working screen is left to
        // whatever that action loads.
        _createAccountScreen.SetActive(false);
        // load user screens - create/select player, or region subtopics screen
        OnUpdateUser();
    }

    public void FinishedRegisterUser()
    {
        // Unlike login and skipped signup, registration always goes to create-player, without
        // routing on player count; the analytics event is built afterwards.
        SyranexSetupController.Instance.LoadMainMenuShowCreatePlayer(OnRegisterNewUser, SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics);
        print("User registered successfully");
        var eventParms = new Dictionary<string, object>();
        eventParms.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
        eventParms.Add("date", DateTime.UtcNow.ToShortDateString());
        eventParms.Add("userid", UserInterface.GetInstance().GetUser().id);
        eventParms.Add("deviceid", SyranexSetupController.Instance.DeviceId());
        // Records whether this device had skipped signup before registering.
        eventParms.Add("skip", SyranexSetupController.Instance.HasSkipped());

        // playerid is logged only when the user already has players, so GetPlayerId is not called
        // for an empty list.
        if (PlayerInterface.GetInstance().GetUsersPlayers().Count > 0)
        {
            eventParms.Add("playerid", PlayerInterface.GetInstance().GetPlayerId());
        }

        AnalyticsHandler.instance.EventUserRegistration(AnalyticsHandler.EventName.UserRegistered.ToString(), eventParms);
    }

    public void AlreadyHaveAccount()
    {
        bool validated = true;
        if (_emailFieldSignin.text.Length == 0)
        {
            validated = false;
            _emailFieldSignin.transform.Find("ErrorImage").GetComponent<Image>().enabled = true;
        }

        if (_passwordFieldSignin.text.Length == 0)
        {
            validated = false;
            _passwordFieldSignin.transform.Find("ErrorImage").GetComponent<Image>().enabled = true;
        }

        if (validated)
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            // Before a login, and only when SyranexQuestionsBase exists, this sets the grade to
            // -1, zeroes the "syranex_baseSaved" preference and resets the next question.
            if(SyranexQuestionsBase.Instance != null)
            {
                if (GarteRix.Instance != null)
                {
                    GarteRix.Instance.SetPlayerGrade(-1);
                }

                PlayerPrefs.SetFloat("syranex_baseSaved", 0);
                SyranexQuestionsBase.Instance.ResetNextQuestion();
            }

            // The purchase flag is false when no SyranexFreeMode instance exists.
            UserInterface.GetInstance().Login(
                _emailFieldSignin.text,
                _passwordFieldSignin.text,
                SyranexSetupController.Instance.DeviceId(),
                SyranexFreeMode.Instance != null ? SyranexFreeMode.Instance.AlreadyPurchased : false,// includes sending user transaction for purchase
                SyranexErrorHandler.OnLoginUserInfo,
                SyranexErrorHandler.OnLoginUserError,
                LoginUserSuccess,// load queried locales and selected subtopics from profile
                SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics
                );
        }
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    /// <summary>
    /// Uses the same player-count routing as FinishedSkippingSignup, with OnLoginUser as the
    /// continuation in each branch.
    /// </summary>
    private void LoginUserSuccess(int playerCount)
    {
        print("Logged in succesfully");
        var eventParms = new Dictionary<string, object>();
        eventParms.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
        eventParms.Add("date", DateTime.UtcNow.ToShortDateString());
        eventParms.Add("userid", UserInterface.GetInstance().GetUser().id);
        eventParms.Add("deviceid", SyranexSetupController.Instance.DeviceId());

        if (PlayerInterface.GetInstance().GetUsersPlayers().Count > 0)
        {
            eventParms.Add("playerid", PlayerInterface.GetInstance().GetPlayerId());
        }

        AnalyticsHandler.instance.EventUserLoggedIn(AnalyticsHandler.EventName.UserLoggedIn.ToString(), eventParms);
        switch (playerCount)
        {
            case 0:
                SyranexSetupController.Instance.LoadMainMenuShowCreatePlayer(OnLoginUser, SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics);
                break;
            case 1:
                OnLoginUser();
                break;
            default:
                SyranexSetupController.Instance.LoadMainMenuShowPickPlayer(false, OnLoginUser, SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics);
                break;
        }
    }


    /// <summary>
    /// Example: "hello" becomes "Hello" and "x" becomes "X"; null or empty input is returned as it
    /// is. Only the first character changes, and ToUpper uses the current culture.
    /// </summary>
    public static string CapitalizeFirstLetter(string str)
    {
        if (!string.IsNullOrEmpty(str))
            str = Char.ToUpper(str[0]) + str.Substring(1);
        return str;
    }

    #endregion

    #region opening screen buttons

    /// <summary>
    /// Behind the parental gate: passing it activates the setup controller's screen handler,
    /// selects a screen and logs the parent-button event; failing only prints an empty line.
    /// </summary>
    public void OnParentButton()
    {
        SyranexParentalControl.INSTANCE.ShowParentalControl(
			()=>{ 
                    SyranexSetupController.Instance.screenHandler.gameObject.SetActive(true);
                    SyranexSetupController.Instance.screenHandler.SelectScreen();

                    print("Parent button clicked, logging event");
                    Dictionary<string, object> eventParms = new Dictionary<string, object>();
                    eventParms.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
                    eventParms.Add("date", DateTime.UtcNow.ToShortDateString());
                    eventParms.Add("deviceid", SyranexSetupController.Instance.DeviceId());

                    AnalyticsHandler.instance.EventParentPressed(AnalyticsHandler.EventName.FirstScreen_Btn_Parent.ToString(), eventParms);
                },
                    ()=>{ print(""); },
                    true
			);
    }

    /// <summary>
    /// Logs the start of registration, then opens the create-account screen with all three
    /// continuations set to load the main menu showing the Mathlab.
    /// </summary>
    public void NewUserGoToCreateAccountScreen(bool showParental = true)
    {
        print("Create account intiiated");
        var eventParms = new Dictionary<string, object>();
        eventParms.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
        eventParms.Add("date", DateTime.UtcNow.ToShortDateString());
        eventParms.Add("deviceid", SyranexSetupController.Instance.DeviceId());

        AnalyticsHandler.instance.EventInitiatedRegistration(AnalyticsHandler.EventName.InitiatedRegistration.ToString(), eventParms);

        GoToCreateAccountScreen(showParental,
                        SyranexSetupController.Instance.LoadMainMenuShowMathlab,// from login
                        SyranexSetupController.Instance.LoadMainMenuShowMathlab, // from register
                        SyranexSetupController.Instance.LoadMainMenuShowMathlab// from update
            );
    }

    /// <summary>
    /// The three actions are stored in statics that outlive this call, so every later login,
    /// registration or update callback uses the actions from the most recent call here, including a
    /// login started from the sign-in screen.
    /// </summary>
    public void GoToCreateAccountScreen(
       bool showParentalControl,
       Action loginUser,
       Action registerNewUser,
       Action updateUser
   )
    {
        OnLoginUser = loginUser;
        OnRegisterNewUser = registerNewUser;
        OnUpdateUser = updateUser;
        SyranexAudioManager.Instance.Play("buttonclick");

        // The initial screen is hidden before the gate so that only the gate or the create-account
        // screen is visible.
        if (_initialScreen)
        {
            _initialScreen.SetActive(false);
        }

        if (showParentalControl)
        {
            // Passing the gate opens the create-account screen; failing it brings back the initial
            // screen where this hierarchy has one.
            SyranexParentalControl.INSTANCE.ShowParentalControl(() => _createAccountScreen.SetActive(true), () => { if (_initialScreen) _initialScreen.SetActive(true); }, true);
        }
        else
        {
            _createAccountScreen.SetActive(true);
        }
    }

    /// <summary>
    /// Opens the sign-in screen directly, without the parental gate that OnAlreadyHaveAccount
    /// shows, and logs the start of login.
    /// </summary>
    public void InitialSignIn()
    {

        SyranexAudioManager.Instance.Play("buttonclick");

        Dictionary<string, object> eventParms = new Dictionary<string, object>();
        eventParms.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
        eventParms.Add("date", DateTime.UtcNow.ToShortDateString());
        eventParms.Add("deviceid", SyranexSetupController.Instance.DeviceId());

        AnalyticsHandler.instance.EventInitiatedLogin(AnalyticsHandler.EventName.InitiatedLogin.ToString(), eventParms);

        _signinScreen.SetActive(true);
    }

    public void OnAlreadyHaveAccount()
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        // The sign-in screen opens and the event is logged only after the gate is passed; failing
        // just prints "failed".
        SyranexParentalControl.INSTANCE.ShowParentalControl(
            ()=>{
                _signinScreen.SetActive(true);

                print("Already have an account event");
                Dictionary<string, object> eventParms = new Dictionary<string, object>();
                eventParms.Add("game", SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
                eventParms.Add("date", DateTime.UtcNow.ToShortDateString());
                eventParms.Add("deviceid", SyranexSetupController.Instance.DeviceId());

                AnalyticsHandler.instance.EventAlreadyAccount(AnalyticsHandler.EventName.FirstScreen_Btn_Account.ToString(), eventParms);
            },
            ()=>{ print("failed"); },
            true
		); 
    }

    #endregion
    #region functions

    /// <summary>
    /// Opens sign-in with the email field pre-filled from the setup controller, which replaces any
    /// text already typed there.
    /// </summary>
    public void GoToLoginScreen()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _signinScreen.SetActive(true);

        _emailFieldSignin.text = SyranexSetupController.Instance.email;
    }

    /// <summary>
    /// Has the same effect as DisableScreens: the optional initial screen plus both account screens
    /// are deactivated.
    /// </summary>
    public void HidePanels()
    {
        if (_initialScreen != null)
        {
            _initialScreen.SetActive(false);
        }
        _createAccountScreen.SetActive(false);
        _signinScreen.SetActive(false);
    }

    /// <summary>
    /// Clears the error marks and closes sign-in. The SyranexUI overlay is turned off only when
    /// GarteRix exists and is not showing, and free-mode video is turned back on when that mode
    /// exists.
    /// </summary>
    public void BackFromSigninScreen()
    {
        EnableButtonsAll();
        SyranexAudioManager.Instance.Play("buttonclick");
        _signinScreen.SetActive(false);
        if(GarteRix.Instance != null && !GarteRix.Instance.IsShowing())
        {
            SyranexUI.Instance.Toggle(false);
        }
        if(SyranexFreeMode.Instance != null)
        {
            SyranexFreeMode.Instance.ToggleSyranexVideo(true);
        }
    }

    /// <summary>
    /// Only hides the screen; error marks and typed values stay as they were.
    /// </summary>
    public void BackFromCreateAccountScreen()
    {
        _createAccountScreen.SetActive(false);
    }

    /// <summary>
    /// Clears a mark only once its field has text, so marks on fields that are still empty stay
    /// visible.
    /// </summary>
    public void EnableButtonsSignin()
    {
        if (_emailFieldSignin.text.Length > 0)
        {
            _emailFieldSignin.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        }

        if (_passwordFieldSignin.text.Length > 0)
        {
            _passwordFieldSignin.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        }
    }

    /// <summary>
    /// Same rule as for sign-in, with the terms mark cleared only once the toggle is on.
    /// </summary>
    public void EnableButtonsCreateAccount()
    {
        if (_emailFieldCreateAccount.text.Length > 0)
        {
            _emailFieldCreateAccount.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        }

        if (_passwordFieldCreateAccount.text.Length > 0)
        {
            _passwordFieldCreateAccount.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        }

        if (_termsToggle.isOn)
        {
            _termsToggle.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        }
    }

    public void EnableButtonsForgotPassword()
    {
        if (_forgotPasswordField.text.Length > 0)
        {
            _forgotPasswordField.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        }
    }

    /// <summary>
    /// Clears all six error marks unconditionally, whatever the fields contain.
    /// </summary>
    public void EnableButtonsAll()
    {
        _emailFieldCreateAccount.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        _passwordFieldCreateAccount.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        _termsToggle.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        _emailFieldSignin.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        _passwordFieldSignin.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
        _forgotPasswordField.transform.Find("ErrorImage").GetComponent<Image>().enabled = false;
    }

    #endregion

    #region terms

    /// <summary>
    /// Turning the toggle on opens the terms panel, with accept and decline callbacks; turning it
    /// off opens nothing.
    /// </summary>
    public void ToggleTerms()
    {
        if (_termsToggle.isOn == true)
        {
            SyranexTerms.Instance.ShowTermsPanel(AcceptTerms, DeclineTerms);
        }
    }

    /// <summary>
    /// Accepting leaves the toggle on and clears the create-account marks that no longer apply.
    /// </summary>
    public void AcceptTerms()
    {
        EnableButtonsCreateAccount();
    }

    public void DeclineTerms()
    {
        // Setting isOn from code also raises the toggle's onValueChanged event.
        _termsToggle.isOn = false;
    }

    #endregion

    public void ShowSignupBenefits()
    {
        SyranexBenefitsSignup.ShowScreenOne();
    }


    /// <summary>
    /// Expects the eye button that was pressed to be the EventSystem's selected object, with "On"
    /// and "Off" image children. Example: a field showing Password switches to Standard, "On" is
    /// enabled and "Off" is disabled; pressing again reverses both.
    /// </summary>
    public void ShowPassword(InputField passwordField)
    {
        var go = EventSystem.current.currentSelectedGameObject;
        eyeOn = go.transform.Find("On").GetComponent<Image>();
        eyeOff = go.transform.Find("Off").GetComponent<Image>();
        // A masked field is revealed and a revealed one masked again, each field on its own.
        showPwd = passwordField.contentType == InputField.ContentType.Password;
        if (showPwd)
        {
            passwordField.contentType = InputField.ContentType.Standard;
        }
        else
        {
            passwordField.contentType = InputField.ContentType.Password;
        }

        eyeOn.enabled = showPwd;
        eyeOff.enabled = !showPwd;
        showPwd = !showPwd;
        // ForceLabelUpdate redraws the text right away with the new content type; without it the
        // mask would not change until the text was edited.
        passwordField.ForceLabelUpdate();
    }

    public void DisableScreens()
    {
        if (_initialScreen != null)
        {
            _initialScreen.SetActive(false);
        }
        _signinScreen.SetActive(false);
        _createAccountScreen.SetActive(false);
    }

    /// <summary>
    /// Collects each screen's TextMeshProUGUI labels by child path and passes them to the localiser
    /// as an array in the order added. Any missing child makes Find return null and the chained
    /// call throw.
    /// </summary>
    private void LocalisePanel()
	{
		List<TextMeshProUGUI> signinText = new List<TextMeshProUGUI>();

        signinText.Add(_signinScreen.transform.Find("TitleText").GetComponent<TextMeshProUGUI>());
        signinText.Add(_signinScreen.transform.Find("ForgotPasswordButton").Find("Text").GetComponent<TextMeshProUGUI>());
        signinText.Add(_signinScreen.transform.Find("SigninButton").Find("Text").GetComponent<TextMeshProUGUI>());

        signinText.Add(_signinScreen.transform.Find("ForgotPasswordPanel").Find("TitleText").GetComponent<TextMeshProUGUI>());
        signinText.Add(_signinScreen.transform.Find("ForgotPasswordPanel").Find("ForgotText").GetComponent<TextMeshProUGUI>());
        signinText.Add(_signinScreen.transform.Find("ForgotPasswordPanel").Find("InfoText").GetComponent<TextMeshProUGUI>());
        signinText.Add(_signinScreen.transform.Find("ForgotPasswordPanel").Find("ForgottenPasswordField").Find("Placeholder").GetComponent<TextMeshProUGUI>());
        signinText.Add(_signinScreen.transform.Find("ForgotPasswordPanel").Find("ResetButton").Find("Text").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(signinText.ToArray(), SyranexLocalisation.LocalisePanelTypes.SigninScreen, null);

        // The create-account labels are passed in a separate call with their own panel type.
        List<TextMeshProUGUI> createAccountTexts = new List<TextMeshProUGUI>();
        createAccountTexts.Add(_createAccountScreen.transform.Find("TitleText").GetComponent<TextMeshProUGUI>());
        createAccountTexts.Add(_createAccountScreen.transform.Find("PasswordField").Find("Placeholder").GetComponent<TextMeshProUGUI>());
        createAccountTexts.Add(_createAccountScreen.transform.Find("EmailField").Find("Placeholder").GetComponent<TextMeshProUGUI>());
        createAccountTexts.Add(_createAccountScreen.transform.Find("AlreadyHaveAccountButton").Find("Text").GetComponent<TextMeshProUGUI>());
        createAccountTexts.Add(_createAccountScreen.transform.Find("TermsToggle").Find("Label").GetComponent<TextMeshProUGUI>());

        createAccountTexts.Add(_createAccountScreen.transform.Find("CreateAccountButton").Find("Text").GetComponent<TextMeshProUGUI>());
        SyranexLocalisation.Instance.LocaliseUIPanel(createAccountTexts.ToArray(), SyranexLocalisation.LocalisePanelTypes.CreateAccountScreen, null);
    }
}
