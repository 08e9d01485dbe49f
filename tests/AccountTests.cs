/*
 * Drives the account screens through Host, whose Tap calls a named handler and then runs the
 * engine for one second, and checks the results: which panels are active, the message text, the
 * error marks on fields, and what the SDK's user interface and the game server hold. The screens
 * covered are create account, sign in, forgotten password, guest signup, terms and the
 * signup-benefit pages. FillCreateAccount and SignIn only open a screen and type into it, so each
 * test chooses the tap that submits. DeviceWithAccount seeds a game server in a fresh data folder,
 * and Host.Boot then starts the game on that same folder. Each test begins with Host.Boot or
 * Host.NewPlayer, and both reset the engine.
 */
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using SyranexServer;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// A refused field is recognised by its ErrorImage child's Image being enabled; Program.Find
    /// takes either a path or a bare object name.
    /// </summary>
    static bool Marked(string field) => Program.Find(field).transform.Find("ErrorImage").GetComponent<Image>().enabled;

    public static void FillCreateAccount(string email, string password, bool terms)
    {
        // The argument "false" opens the create-account screen directly; the panels test below
        // passes "true" and gets the parental gate instead.
        Host.Tap("SyranexRegistration.NewUserGoToCreateAccountScreen", "false");
        Host.Type("_createAccountScreen/EmailField", email);
        Host.Type("_createAccountScreen/PasswordField", password);
        // With terms off, the toggle stays unset, so a following RegisterUser marks TermsToggle as
        // refused.
        if (!terms) return;
        // The click flips the toggle, ToggleTerms then shows TermsPanel, and AcceptTerms leaves
        // the toggle on and unmarked, as the terms test checks step by step.
        Program.Click("TermsToggle");
        Host.Tap("SyranexRegistration.ToggleTerms");
        Host.Tap("SyranexTerms.AcceptTerms");
    }

    public static void SignIn(string email, string password)
    {
        // Opens the sign-in screen and fills it; AlreadyHaveAccount is the submit, and a test may
        // retype a field and tap it again while the screen is still open.
        Host.Tap("SyranexRegistration.InitialSignIn");
        Host.Type("_signinScreen/EmailField", email);
        Host.Type("_signinScreen/PasswordField", password);
        Host.Tap("SyranexRegistration.AlreadyHaveAccount");
    }

    /// <summary>A new device whose server already holds an account with these players.</summary>
    public static string DeviceWithAccount(string email, string password, params string[] players)
    {
        // The server is built on the device's folder before the game boots, so the GameServer that
        // Boot creates on the same folder finds this account and its players.
        var device = Host.NewDevice();
        var server = new GameServer(device);
        var account = server.Register(email, password, true);
        // Each name becomes a separate player record under the account, all with subject "math";
        // passing no names leaves an account with zero players.
        foreach (var p in players) server.SavePlayer(account.id, new PlayerRecord { nickname = p, subject = "math" });
        return device;
    }

    [Fact]
    public void CreatingAnAccountStoresItAndPlayerCreationFollows()
    {
        // A fresh device, so no account exists yet and the create-account flow starts from the
        // initial screen.
        Host.Boot();
        FillCreateAccount("ann@mail.test", "secret1", true);
        Host.Tap("SyranexRegistration.RegisterUser");

        Assert.True(Host.Showing("CreatePlayerScreen"));
        Assert.False(Host.Showing("_createAccountScreen"));
        // Signing in directly against the server proves the account was stored, independent of the
        // UI.
        Assert.Equal("ann@mail.test", SdkState.Server.SignIn("ann@mail.test", "secret1").email);
        Assert.True(UserInterface.GetInstance().HasSignedUp());
    }

    [Fact]
    public void CreateAccountRefusesAShortPasswordAnEmptyEmailAndTermsLeftOff()
    {
        Host.Boot();
        // All three inputs are bad at once: an empty email, a three-character password and terms
        // left off.
        FillCreateAccount("", "abc", false);
        Host.Tap("SyranexRegistration.RegisterUser");

        // Only the password rule appears as the message, yet all three fields are marked together.
        Assert.Equal("Password should be at least 6 characters long", Host.Text("InfoMessageText"));
        Assert.True(Marked("_createAccountScreen/PasswordField") && Marked("_createAccountScreen/EmailField") && Marked("TermsToggle"));
        Assert.False(UserInterface.GetInstance().HasUser());
        Assert.True(Host.Showing("_createAccountScreen"));
    }

    [Fact]
    public void SignInGoesToPlayerCreationHomeOrPickerByPlayerCount()
    {
        (string[] players, string screen)[] cases = { (new string[0], "CreatePlayerScreen"), (new[] { "Ann" }, "homeGameScreen"), (new[] { "Ann", "Cid" }, "PickPlayerPanel") };
        // Each case boots its own seeded device, so one case's signed-in user cannot leak into the
        // next: zero players leads to player creation, one player to the home screen, two to the
        // picker.
        foreach (var (players, screen) in cases)
        {
            Host.Boot(DeviceWithAccount("ann@mail.test", "secret1", players));
            SignIn("ann@mail.test", "secret1");
            Assert.True(Host.Showing(screen), screen);
            Assert.False(Host.Showing("_signinScreen"));
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SignInRefusesAnEmptyFieldAndAWrongPassword()
    {
        // The account has one player; an empty password marks only the password field, while the
        // filled email stays unmarked.
        Host.Boot(DeviceWithAccount("ann@mail.test", "secret1", "Ann"));
        SignIn("ann@mail.test", "");
        Assert.True(Marked("_signinScreen/PasswordField"));
        Assert.False(Marked("_signinScreen/EmailField"));

        // The sign-in screen is still open, so a wrong password is typed and submitted again
        // without calling SignIn.
        Host.Type("_signinScreen/PasswordField", "secret2");
        Host.Tap("SyranexRegistration.AlreadyHaveAccount");
        Assert.Equal("Password mismatch", Host.Text("InfoMessageText"));
        Assert.False(UserInterface.GetInstance().HasUser());
        Assert.True(Host.Showing("_signinScreen"));
        // A refused sign-in must also leave no working panel showing.
        Assert.False(Host.Showing("workingPanel"));
    }

    [Fact]
    public void SkippingSignupMakesAGuestThenPlayerCreation()
    {
        Host.Boot();
        // Skipping signup creates a guest: HasUser becomes true while HasSignedUp stays false.
        Host.Tap("SyranexRegistration.SkipSignup");

        Assert.True(Host.Showing("CreatePlayerScreen"));
        Assert.False(Host.Showing("InitialScreen"));
        Assert.True(UserInterface.GetInstance().HasUser() && !UserInterface.GetInstance().HasSignedUp());
    }

    [Fact]
    public void TheRegistrationPanelsBesideACopyOrWithoutAnInitialScreenStillWork()
    {
        // A second copy of the panels, as where a scene holds them too, leaves the first in charge.
        Host.Boot();
        // The first instance is kept so the test can check that a second copy, placed under the
        // same parent, does not replace SyranexRegistration.Instance.
        var first = SyranexRegistration.Instance;
        var setup = SyranexSetupController.Instance;
        Object.Instantiate(setup.registrationPrefab, first.transform.parent).SetActive(true);
        Host.Tap("SyranexRegistration.SkipSignup");
        Assert.Same(first, SyranexRegistration.Instance);
        Assert.False(first.transform.Find("InitialScreen").gameObject.activeInHierarchy);

        // Panels whose hierarchy has no initial screen: failing the gate or hiding the screens throws nothing.
        Host.Boot();
        setup = SyranexSetupController.Instance;
        // The panels are unloaded, the engine runs a second, and InitialScreen is then removed
        // from the prefab itself, so the reloaded panels lack it.
        setup.UnloadRegistrationPanels();
        Engine.RunSeconds(1);
        Object.DestroyImmediate(setup.registrationPrefab.transform.Find("InitialScreen").gameObject);
        Engine.HoldsAllChildren(setup.registrationPrefab);
        // The same callback is passed for all three of LoadRegistrationPanels's callbacks.
        setup.LoadRegistrationPanels(setup.LoadMainMenuShowMathlab, setup.LoadMainMenuShowMathlab, setup.LoadMainMenuShowMathlab);
        // "true" opens the parental gate first; dragging the decoy slider then closes the gate
        // without opening the create-account screen.
        Host.Tap("SyranexRegistration.NewUserGoToCreateAccountScreen", "true");
        Assert.True(Host.Showing("ParentCheckPanel"));
        MathlabTests.Gate("SliderFake");
        Assert.False(Host.Showing("ParentCheckPanel") || Host.Showing("_createAccountScreen"));
        // DisableScreens still runs with no InitialScreen in the hierarchy; the check is that no
        // engine exception was recorded.
        Host.Tap("SyranexRegistration.DisableScreens");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ThePasswordEyeShowsThenMasksItsOwnField()
    {
        Host.Boot();
        // A refused register (three-character password) comes first, so the eye is tested on a
        // screen that has already been redrawn by a refusal.
        FillCreateAccount("ann@mail.test", "abc", false);
        Host.Tap("SyranexRegistration.RegisterUser");
        Host.Type("_createAccountScreen/PasswordField", "secret1");
        var field = Program.Find("_createAccountScreen/PasswordField").GetComponent<InputField>();
        // A local helper reports whether the named eye image (On or Off) under the show-password
        // button is enabled.
        bool Lit(string eye) => Program.Find("_createAccountScreen/ShowPasswordButton/" + eye).GetComponent<Image>().enabled;

        // The first click shows the text as Standard with the On eye lit; the second masks it
        // again as Password with only Off lit.
        Host.Click("_createAccountScreen/ShowPasswordButton");
        Assert.True(field.contentType == InputField.ContentType.Standard && Lit("On") && !Lit("Off"));
        Host.Click("_createAccountScreen/ShowPasswordButton");
        Assert.True(field.contentType == InputField.ContentType.Password && !Lit("On") && Lit("Off"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ForgotPasswordShowsTheServersAnswerAndRefusesAnEmptyEmail()
    {
        // An account with no players is enough, because only the password reset is exercised.
        Host.Boot(DeviceWithAccount("ann@mail.test", "secret1"));
        Host.Tap("SyranexRegistration.InitialSignIn");
        Host.Tap("SyranexRegistration.ToggleForgotPasswordPanel");
        // Submitting with an empty field marks it and shows no message.
        Host.Tap("SyranexRegistration.ForgotPassword");
        Assert.True(Marked("ForgottenPasswordField"));
        Assert.False(Host.Showing("InfoMessageText"));

        Host.Type("ForgottenPasswordField", "ann@mail.test");
        Host.Tap("SyranexRegistration.ForgotPassword");
        Assert.Equal("Please check your email: a new password was sent to ann@mail.test", Host.Text("InfoMessageText"));
        // After the reset the old password no longer signs in, and the server throws ServerError.
        Assert.Throws<ServerError>(() => SdkState.Server.SignIn("ann@mail.test", "secret1"));
    }

    [Fact]
    public void AGuestSignsUpBeforeTheStatisticsThenTheyOpen()
    {
        // NewPlayer leaves a guest with a player on the home screen, so opening statistics first
        // asks for a signup on UpdateUserPanel.
        Host.NewPlayer();
        Host.Tap("SyranexHomeGameScreen.ShowMathlabScreen");
        Host.Tap("GarteRix.OpenStatistics");
        Assert.True(Host.Showing("UpdateUserPanel"));

        Host.Type("UpdateUserPanel/EmailField", "bob@mail.test");
        Host.Type("UpdateUserPanel/PasswordField", "secret1");
        Host.Tap("SyranexUpdateUser.SignupUser");
        Assert.True(UserInterface.GetInstance().HasSignedUp());
        // The player's name survives the guest becoming a signed-up user.
        Assert.Equal("Bob", PlayerInterface.GetInstance().GetPlayerName());
        Assert.False(Host.Showing("UpdateUserPanel"));
        Assert.True(Host.Showing("StatsPanel"));
        Assert.False(Host.Showing("workingPanel"));
    }

    [Fact]
    public void BackingOutOfARefusedSignupBeforeTheStatisticsLeavesNothingWaiting()
    {
        // A three-character password makes the signup refused, and HasSignedUp stays false.
        Host.NewPlayer();
        Host.Tap("SyranexHomeGameScreen.ShowMathlabScreen");
        Host.Tap("GarteRix.OpenStatistics");
        Host.Type("UpdateUserPanel/EmailField", "bob@mail.test");
        Host.Type("UpdateUserPanel/PasswordField", "abc");
        Host.Tap("SyranexUpdateUser.SignupUser");
        Assert.False(UserInterface.GetInstance().HasSignedUp());

        // Hiding the refused signup returns to MathPanel after a second, with no working panel
        // left showing.
        Host.Tap("SyranexUpdateUser.HideScreen");
        Engine.RunSeconds(1);
        Assert.True(Host.Showing("MathPanel"));
        Assert.False(Host.Showing("workingPanel"));
    }

    [Fact]
    public void TermsAcceptAndDeclineRunTheirCallbacksAndTheBenefitsPagesStep()
    {
        Host.Boot();
        // Terms are left off here so that the test can walk through decline first, then accept.
        FillCreateAccount("ann@mail.test", "secret1", false);
        var terms = Program.Find("TermsToggle").GetComponent<Toggle>();
        Program.Click("TermsToggle");
        Host.Tap("SyranexRegistration.ToggleTerms");
        Assert.True(Host.Showing("TermsPanel"));
        Host.Tap("SyranexTerms.DeclineTerms");
        // Declining turns the toggle back off and closes the terms panel.
        Assert.False(terms.isOn || Host.Showing("TermsPanel"));

        // Registering with terms declined marks the toggle; accepting later clears that mark.
        Host.Tap("SyranexRegistration.RegisterUser");
        Assert.True(Marked("TermsToggle"));
        Program.Click("TermsToggle");
        Host.Tap("SyranexRegistration.ToggleTerms");
        Host.Tap("SyranexTerms.AcceptTerms");
        Assert.True(terms.isOn && !Marked("TermsToggle"));

        // The benefit pages step one to three, each showing only its own screenshot, and
        // HideScreens closes the last one.
        Host.Tap("SyranexRegistration.ShowSignupBenefits");
        Assert.True(Host.Showing("ScreenShot1"));
        Host.Tap("SyranexBenefitsSignup.ShowScreenTwo");
        Host.Tap("SyranexBenefitsSignup.ShowScreenThree");
        Assert.True(Host.Showing("ScreenShot3") && !Host.Showing("ScreenShot1") && !Host.Showing("ScreenShot2"));
        Host.Tap("SyranexBenefitsSignup.HideScreens");
        Assert.False(Host.Showing("ScreenShot3"));
    }
}
