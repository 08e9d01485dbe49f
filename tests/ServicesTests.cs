/*
 * Checks the game's links to outside services and shared helpers: the error popup and its queue,
 * the language file, sounds and voice-overs, analytics and attribution events, push messages and
 * the review prompt. At finds the last object in Engine.Objects whose path ends with the given
 * names, so it also reaches inactive objects, and Text and Shown read through it. Each test starts
 * a device with Host, taps handlers by name, then reads panels, PlayerPrefs, Engine.Logs and the
 * services' recorded state.
 */
using System;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityHost;
using Xunit;

public class ServicesTests
{

    /// <summary>The object on this path of names, shown or not.</summary>
    static GameObject At(string path) => Engine.Objects.Last(g => Program.Path(g).EndsWith("/" + path));
    static string Text(string path) => At(path).GetComponent<TMPro.TextMeshProUGUI>().text;
    /// <summary>
    /// activeInHierarchy is false whenever the object or any parent is inactive.
    /// </summary>
    static bool Shown(string path) => At(path).activeInHierarchy;

    [Fact]
    public void ErrorPopupShowsDetailsCopiesAndCloses()
    {
        Host.NewPlayer();
        // Restoring purchases fails on this platform, which opens the error view with a general
        // message and a more-info button.
        Host.Tap("SyranexFreeMode.RestorePurchases");
        Assert.True(Shown("ErrorView/Panel/InfoScreen"));
        Assert.Equal("An unexpected error occured! Please try restarting the game.", Text("Layout/InfoMessageText"));
        Assert.True(Shown("Layout/MoreInfoButton"));

        // The details screen replaces the info screen and shows the failed operation and the
        // platform's message.
        Host.Tap("SyranexErrorView.ShowErrorDetails");
        Assert.False(Shown("ErrorView/Panel/InfoScreen"));
        Assert.Equal("Restore Purchases failed", Text("Content/ErrorMessageText"));
        Assert.Equal("Not supported on this platform LinuxPlayer", Text("Content/ErrorDetailsText"));
        Host.Tap("SyranexErrorView.CopyToClipboard");
        // The copied text lists message, details and stack trace in that order, each under its own
        // heading.
        Assert.StartsWith("Message:\nRestore Purchases failed\n\nDetails:\nNot supported on this platform LinuxPlayer\n\nStack Trace:\n", UniClipboard.Text);

        Host.Tap("SyranexErrorView.CloseErrorView");
        Assert.False(Shown("ErrorView/Panel"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ErrorsWaitTheirTurnWithACountAndRepeatsAreDropped()
    {
        Host.Boot();
        // A too-short password, so both register taps raise the same password notice.
        AccountTests.FillCreateAccount("a@b.cd", "abc", false);
        Host.Tap("SyranexRegistration.RegisterUser");
        Host.Tap("SyranexRegistration.RegisterUser");
        Host.Tap("SyranexRegistration.BackFromCreateAccountScreen");
        // Signing in as an unknown account adds a server refusal behind the notice.
        AccountTests.SignIn("nobody@b.cd", "abcdefg");

        // The server's refusal waits behind the password notice; the repeated notice was dropped.
        Assert.Equal("Password should be at least 6 characters long", Text("Layout/InfoMessageText"));
        Assert.False(Shown("Layout/MoreInfoButton"));
        // The count shows errors waiting behind the shown one: 1 means the second identical notice
        // was not queued.
        Assert.Equal("1", Text("Layout/ErrorCountText"));
        Assert.False(Shown("WorkingScreen/workingPanel"));

        Host.Tap("SyranexErrorView.CloseErrorView");
        Assert.True(Shown("ErrorView/Panel"));
        Assert.NotEqual("Password should be at least 6 characters long", Text("Layout/InfoMessageText"));
        // Closing moves on to the queued error, and the count is empty once nothing waits; the
        // second close hides the panel.
        Assert.Equal("", Text("Layout/ErrorCountText"));
        Host.Tap("SyranexErrorView.CloseErrorView");
        Assert.False(Shown("ErrorView/Panel"));
    }

    [Fact]
    public void DeviceLanguageFileTranslatesThePanelsAndAnUnknownLanguageKeepsTheDefaults()
    {
        // A programming player's panels (the tutorial's end, the offer), then a maths player's (the reward panel) and the statistics.
        Host.NewPlayer(programming: true);
        Assert.Equal("How do I restore my purchase?", Text("Content/Restore/Text"));
        Assert.Equal("SIGN IN", Text("_signinScreen/SigninButton/Text"));
        // No element may fail to localise and the language file must load for the English device.
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Failed to localise element"));
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Syranex Language: Failed to load"));
        // A signed-up parent's statistics screens are checked for localisation failures too.
        StatisticsTests.SignedUpParent();
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Failed to localise element"));

        // German fails to load a language file, so texts keep their defaults: the restore text
        // stays empty and the subject label reads Math.
        Application.systemLanguage = SystemLanguage.German;
        // The finally block restores English so later tests see the usual system language.
        try
        {
            Host.NewPlayer();
            Assert.Contains(Engine.Logs, l => l.Contains("Syranex Language: Failed to load language file!"));
            Assert.Equal("", Text("Content/Restore/Text"));
            Assert.Equal("Math", Host.Text("playerSubject"));
            Assert.Empty(Engine.Exceptions);
        }
        finally { Application.systemLanguage = SystemLanguage.English; }
    }

    [Fact]
    public void SoundsMusicAndTheGradesVoiceOverPlayAndStop()
    {
        Host.NewPlayer();
        Assert.True(SoundManager.instance.musicSource.isPlaying);
        // The tap with null is expected to play the button click sound.
        Program.Tap("SyranexFreeMode.RestorePurchases", null);
        Assert.True(At("AudioManager/ButtonClick").GetComponent<AudioSource>().isPlaying);

        // The player's grade (0) has its questions' voice-overs downloaded and loaded, in English.
        var voices = At("AudioManager/VoiceOver").transform.Cast<Transform>().Select(t => t.GetComponent<AudioSource>()).ToList();
        // Three voice-over sources must exist with English clips in this order, so add is at index
        // 2.
        Assert.Equal(new[] { "count_en", "compare_en", "add_en" }, voices.Select(v => v.clip.name));
        // Play and stop take the name without the language suffix.
        SyranexAudioManager.Instance.PlayVoiceOverSound("add");
        Assert.True(voices[2].isPlaying);
        Assert.False(SyranexAudioManager.SoundNotFound);
        SyranexAudioManager.Instance.StopVoiceOverSound("add");
        Assert.False(voices[2].isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EventsReachBothServicesAttributionIsSetAndPushIsLogged()
    {
        // Both event lists are static and shared across tests, so each is cleared under its own
        // lock before booting.
        lock (FB.Events) FB.Events.Clear();
        lock (Firebase.Analytics.FirebaseAnalytics.Events) Firebase.Analytics.FirebaseAnalytics.Events.Clear();
        Host.Boot();
        // Firebase's dependency check answers on the thread pool, as on a device; events wait for it.
        var firebase = Program.Find("FirebaseAnalytics").GetComponent<FirebaseAnalytics>();
        // The private isInitialised field is read by reflection to wait for the dependency check.
        var ready = typeof(FirebaseAnalytics).GetField("isInitialised", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // SpinUntil polls for up to five seconds; a false result fails the test.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => (bool)ready.GetValue(firebase), 5000));
        Engine.RunSeconds(2); // the push object comes a second after the frame that sees the check's answer
        Host.Tap("SyranexRegistration.SkipSignup");

        Assert.Contains(FB.Events, e => e.Name == "fb_mobile_activate_app");
        Assert.Contains(FB.Events, e => e.Name == "SkippedSignUp" && e.Parameters["game"].Equals("alarmy"));
        var skipped = Firebase.Analytics.FirebaseAnalytics.Events.Single(e => e.Name == "SkippedSignUp");
        Assert.Contains(skipped.Parameters, p => p.Name == "game" && p.Value == "alarmy");

        // The attribution settings must carry the app id, the device id from PlayerPrefs as
        // customer user id, and the callback object's name.
        Assert.Equal("com.example.alarmy", AppsFlyer.Settings["appId"]);
        Assert.Equal(PlayerPrefs.GetString("syranex_deviceId"), AppsFlyer.Settings["customerUserId"]);
        Assert.Equal("AppsFlyerTrackerCallbacks", AppsFlyer.Settings["callbackObject"]);

        // The push handlers must log the token and the sender, and the setup controller must keep
        // the token.
        Push.Token("token-1");
        Push.Message("sender-1");
        Assert.Contains("Received Registration Token: token-1", Engine.Logs);
        Assert.Contains("Received a new message from: sender-1", Engine.Logs);
        Assert.Equal("token-1", SyranexSetupController.Instance.PushNotificationToken());
    }

    [Fact]
    public void ReviewIsAskedOnResumeAfterFifteenPlaysAndSevenDays()
    {
        var device = Host.NewPlayer();
        // Fourteen saved plays plus this boot make 15.
        PlayerPrefs.SetInt("SyranexTimesPlayed", 14);
        PlayerPrefs.Save();
        Host.Boot(device);
        Assert.Equal(15, PlayerPrefs.GetInt("SyranexTimesPlayed"));
        // With a recent last play, resuming must not ask; the prompt needs both 15 plays and an
        // older last play.
        Engine.Pause(true);
        Engine.Pause(false);
        Assert.False(Shown("Review/ReviewPanel"));

        // The last play is set to eight days before today as a UTC file-time string, past the
        // seven-day mark.
        PlayerPrefs.SetString("SyranexLastPlayLong", DateTime.Now.Date.AddDays(-8).ToFileTimeUtc().ToString());
        Engine.Pause(true);
        Engine.Pause(false);
        Assert.True(Shown("Review/ReviewPanel"));
        // GoToReview must open exactly one URL, the review page.
        Host.Tap("SyranexReview.GoToReview");
        Assert.Equal(new[] { "https://www.review.example" }, Engine.OpenedUrls);
        Host.Tap("SyranexReview.CloseReviewPanel");
        Assert.False(Shown("Review/ReviewPanel"));
    }
}
