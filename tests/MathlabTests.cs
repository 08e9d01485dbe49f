/*
 * Exercises the Mathlab menu. Its topic, level and subtopic buttons get their stars and progress
 * from answers and progress recorded on the game server. The file also covers settings, help and
 * subscription behind the parental gate, the home screen's game list, and the cross-promotion
 * panel and advert. Server data is usually written first and the same device then booted again, so
 * the menu is built from it at start. Labels reads button texts in sibling order, Button finds an
 * active button by its label, and Gate drags a gate slider to its end. Opened links are read from
 * Engine.OpenedUrls.
 */
using System;
using System.Linq;
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using Xunit;

/// <summary>The Mathlab menu, its settings and help, the home screen and cross promotion.</summary>
public class MathlabTests
{
    static string PlayerId => MonoInterface<PlayerInterface>.GetInstance().GetPlayerId();

    /// <summary>
    /// Runs two more seconds after the tap's one second, so the menu's buttons are built before
    /// they are read.
    /// </summary>
    static void OpenMathlab()
    {
        Host.Tap("SyranexHomeGameScreen.ShowMathlabScreen");
        Engine.RunSeconds(2);
    }

    /// <summary>A grown-up drags the real slider of the parental gate (or the decoy) to its end.</summary>
    public static void Gate(string slider = "Slider")
    {
        // Drags to the slider's end value of 1; "SliderFake" is the decoy, and the tests expect it
        // to open nothing.
        Program.Slide("ParentCheckPanel/" + slider, 1);
        Engine.RunSeconds(2);
    }

    /// <summary>The labels of the menu's buttons, in their order on screen.</summary>
    static string[] Labels() => Program.Find("MathPanel/Scroll View/Viewport/Content").transform.Cast<Transform>()
        .Select(t => t.Find("TopicName").GetComponent<TMPro.TMP_Text>().text).ToArray();

    /// <summary>
    /// Matches on the visible TopicName text and returns that label's parent, which is the button;
    /// it throws if no active button has the label.
    /// </summary>
    static Transform Button(string label) => Engine.Objects.First(g => g.activeInHierarchy && g.name == "TopicName" && g.GetComponent<TMPro.TMP_Text>().text == label).transform.parent;

    /// <summary>The lit stars of a topic, level or subtopic button.</summary>
    static int Stars(string label) => new[] { "Star 1", "Star 2", "Star 3" }.Count(s => Button(label).Find(s).GetComponent<Image>().enabled);

    [Fact]
    public void MenuListsTopicsLevelsAndSubtopicsWithStarsFromAnswersAndPlaysTheChosenSubtopic()
    {
        // NewPlayer(1) taps IncreaseGrade once; the device is kept so the answers written below
        // are read when it boots again.
        var device = Host.NewPlayer(1);
        // Five rounds: num-3 is answered right every time, while add-3 is right in the first three
        // rounds (i is 0, 1 or 2) and wrong in the last two.
        for (int i = 0; i < 5; i++)
        {
            SdkState.Server.RecordAnswer(PlayerId, "num-3", true, 3, 1);
            SdkState.Server.RecordAnswer(PlayerId, "add-3", i < 3, 3, 1);
        }
        Host.Boot(device);
        OpenMathlab();
        Assert.Equal(new[] { "Start Here", "Numbers", "Addition", "Subtraction", "Geometry" }, Labels());
        // Numbers gets three stars and the progress text "1 / 1"; Addition gets one star, and
        // Subtraction, with no answers, gets none.
        Assert.Equal((3, "1 / 1"), (Stars("Numbers"), Button("Numbers").Find("ProgressText").GetComponent<Text>().text));
        Assert.Equal(1, Stars("Addition"));
        Assert.Equal(0, Stars("Subtraction"));

        Host.Click("Addition");
        // Levels are grouped into ranges, and the ranges "Level 1 - 2" and "Level 5 - 5" are not
        // interactable.
        Assert.Equal(new[] { "Level 1 - 2", "Level 3", "Level 4", "Level 5 - 5" }, Labels());
        Assert.False(Button("Level 1 - 2").GetComponent<Button>().interactable);
        Assert.False(Button("Level 5 - 5").GetComponent<Button>().interactable);
        Assert.Equal(2, Stars("Level 3")); // shown as the topic opens, before any level is clicked
        Assert.Equal(50, Program.Find("LevelsTop/Progress").GetComponent<RectTransform>().sizeDelta.x);

        // Clicking a level inserts its subtopics directly after it, before the next range.
        Host.Click("Level 4");
        Assert.Equal(new[] { "Level 1 - 2", "Level 3", "Level 4", "Sum grid", "Level 5 - 5" }, Labels());
        Host.Click("Sum grid");
        // StartPlay stores the chosen subtopic as the first player's subtopic on the server and
        // shows the home screen.
        Host.Tap("GarteRix.StartPlay");
        Assert.True(Host.Showing("homeGameScreen"));
        Assert.False(Host.Showing("MathPanel"));
        Assert.Equal("add-4", SdkState.Server.Players(MonoInterface<UserInterface>.GetInstance().GetUser().id)[0].subtopicId);

        // The shop's small gold set then serves questions from that same subtopic.
        Host.Tap("SyranexShop.OpenShop");
        Host.Tap("SyranexShop.GoldSmall");
        Host.Tap("SyranexRewardSystemMath.StartQuestions");
        Engine.RunSeconds(2);
        Assert.True(Host.Showing("QuestionPanel"));
        Assert.Equal("add-4", SyranexQuestionsBase.Instance.CurrentQuestion.subtopicId);
    }

    [Fact]
    public void MysteryQuestionsPlayRandomTopicsUntilASubtopicIsChosen()
    {
        Host.NewPlayer(1);
        OpenMathlab();
        // Start Here turns on random topics; choosing a subtopic through the menu turns them off
        // again.
        Host.Click("Start Here");
        Assert.True(SyranexQuestionsBase.RandomTopics);
        Assert.True(Host.Showing("homeGameScreen"));

        OpenMathlab();
        Host.Click("Numbers");
        Host.Click("Level 2");
        Host.Click("Greater up to 50");
        Assert.False(SyranexQuestionsBase.RandomTopics);
    }

    [Fact]
    public void BackAndHomeReturnFromTheLevelsToTheTopicsAndFromTheTopicsToTheHomeScreen()
    {
        Host.NewPlayer(1);
        OpenMathlab();
        Host.Click("Addition");
        // TopicBack returns to the topics; Home from the levels goes to the topics, and a second
        // Home leaves the Mathlab for the home screen.
        Host.Tap("GarteRix.TopicBack");
        Assert.True(Host.Showing("TopicsTop"));
        Host.Click("Addition");
        Host.Tap("GarteRix.Home");
        Assert.Equal((true, false), (Host.Showing("TopicsTop"), Host.Showing("LevelsTop")));
        Host.Tap("GarteRix.Home");
        Assert.False(Host.Showing("MathPanel"));
        Assert.True(Host.Showing("homeGameScreen"));
    }

    [Fact]
    public void ProgrammingShowsPassedLevelsAsOneRangeTheCurrentOneAndTheLockedRestWithItsProgress()
    {
        var device = Host.NewPlayer(0, programming: true);
        // Progress 5 on a programming player gives levels 1 to 4 as one passed range, level 5
        // alone, and 6 to 20 as the locked range.
        SdkState.Server.SetProgress(PlayerId, 5, 0, null);
        Host.Boot(device);
        OpenMathlab();
        Assert.Equal("4 / 20", Button("Move The Character").Find("ProgressText").GetComponent<Text>().text);
        Host.Click("Move The Character");
        Assert.Equal(new[] { "Level 1 - 4", "Level 5", "Level 6 - 20" }, Labels());
        // The progress bar width is compared to 20 at three decimal places.
        Assert.Equal(20, Program.Find("LevelsTop/Progress").GetComponent<RectTransform>().sizeDelta.x, 3);
    }

    [Fact]
    public void SettingsAndHelpOpenBehindTheParentalGateCloseAgainAndOpenTheirAddresses()
    {
        Host.NewPlayer(1);
        OpenMathlab();
        // Backing out of the gate returns to MathPanel; opening settings hides MathPanel until the
        // real slider is passed.
        Host.Tap("GarteRix.SettingsButtonPressed");
        Host.Tap("SyranexParentalControl.BackClicked");
        Assert.True(Host.Showing("MathPanel"));
        Assert.False(Host.Showing("settingsPanel"));

        Host.Tap("GarteRix.SettingsButtonPressed");
        Assert.False(Host.Showing("MathPanel"));
        Gate();
        Assert.True(Host.Showing("settingsPanel"));
        Host.Tap("GarteRix.HelpOpen");
        // The same FAQ item toggles its text: the first press opens it so its link can be
        // followed, and the second press closes it.
        Host.Tap("GarteRix.PressedFAQListItem", "Content/MoreSyranex");
        Program.Link("MoreSyranexText");
        Host.Tap("GarteRix.PressedFAQListItem", "Content/MoreSyranex");
        Assert.False(Host.Showing("MoreSyranexText"));
        Host.Tap("GarteRix.HelpClose");
        Host.Tap("GarteRix.PrivacyOpen");
        Host.Tap("GarteRix.GoToManageSubscriptions");
        // Exactly these three links, in this order, come from the help text's link and the privacy
        // and subscription steps.
        Assert.Equal(new[] { "https://learning-apps.example/portfolio/", "http://learning-apps.example/privacy-policy/", "https://play.google.com/store/account/subscriptions" }, Engine.OpenedUrls);
        Host.Tap("GarteRix.SubscriptionOpen");
        // Without a subscription, the subscription button shows the offer bundle instead of the
        // subscriber's panel.
        Assert.True(Host.Showing("SubscribeBundle(Clone)")); // unsubscribed: the offer, not the subscriber's screen
        Assert.False(Host.Showing("_subscriptionPanel"));
        Host.Tap("GarteRix.MenuClose");
        Assert.Equal((false, true), (Host.Showing("settingsPanel"), Host.Showing("MathPanel")));

        Host.Tap("GarteRix.OnHelpClicked");
        // The decoy slider does not open help; only the real slider does.
        Gate("SliderFake");
        Assert.False(Host.Showing("_helpPanel"));
        Host.Tap("GarteRix.OnHelpClicked");
        Gate();
        Assert.True(Host.Showing("_helpPanel"));
    }

    [Fact]
    public void HomeScreenShowsThePlayerSubscribeAndTheServersGamesWhichOpenBehindTheGate()
    {
        Host.NewPlayer(2);
        // NewPlayer(2) taps IncreaseGrade twice, and the home screen shows the player's name,
        // "GRADE 2" and the subject.
        Assert.Equal(("Bob", "GRADE 2", "Math"), (Host.Text("playerName"), Host.Text("playerGrade"), Host.Text("playerSubject")));
        Assert.NotNull(Program.Find("homeGameScreen").transform.parent.GetComponent<SyranexHomeGameScreen>().avatarImage.sprite);
        // Without a subscription the play button is hidden and the subscribe panel shows.
        Assert.Equal((false, true), (Host.Showing("playButton"), Host.Showing("subscribePanel")));
        Assert.False(Host.Showing("workingPanel"));
        var games = Engine.Objects.Where(g => g.activeInHierarchy && g.name == "GameButton(Clone)").ToList();
        Assert.Equal(3, games.Count); // the iOS list without this game: mathlab, wordcastle, shapezoo

        // Tapping a game opens nothing until the gate is passed; then exactly that game's link
        // opens.
        games[2].GetComponent<Button>().onClick.Invoke();
        Engine.RunSeconds(1);
        Assert.Empty(Engine.OpenedUrls);
        Gate();
        Assert.Equal(new[] { "https://games.example/shapezoo" }, Engine.OpenedUrls);
    }

    [Fact]
    public void HomeScreenIsFreedWhenAnIconStallsOrDoesNotDecodeOrTheListLacksThisPlatform()
    {
        // A stalled icon download keeps the working panel up until the download gives up within
        // twenty seconds; finally clears the stall so later tests are unaffected.
        Network.Stalled.Add("https://games.example/icons/mathlab.png");
        try
        {
            Host.NewPlayer();
            Assert.True(Host.Showing("workingPanel"));
            Engine.RunSeconds(20); // the download gives up
        }
        finally { Network.Stalled.Clear(); }
        Assert.False(Host.Showing("workingPanel"));
        // Only the stalled icon's button lacks a sprite; the other two buttons still get theirs.
        Assert.Equal(new[] { false, true, true }, Engine.Objects.Where(g => g.name == "GameButton(Clone)").Select(g => g.GetComponent<Button>().image.sprite != null));

        // The server's list names a kept icon file that is no image, then a list for Android alone.
        var icon = System.IO.Path.Combine(Engine.DataPath, "icon.png");
        // A kept file that does not decode as an image, together with a list naming only one
        // platform, must still end with the working panel hidden.
        System.IO.File.WriteAllText(icon, "no image");
        foreach (var platform in new[] { "ios", "android" })
        {
            var game = new HomeScreenObj.Game { id = "wordcastle", iconlink = icon, gameurl = "https://games.example/wordcastle" };
            SyranexHomeGameScreen.Instance.LoadHomeScreenGamesData(new HomeScreenObj { platforms = { new HomeScreenObj.Platform { id = platform, games = { game } } } });
            Engine.RunSeconds(1);
            Assert.False(Host.Showing("workingPanel"));
        }
    }

    [Fact]
    public void MoreGamesListComesFromTheServerAndOpensItsLinksOnlyPastTheRealSlider()
    {
        Host.NewPlayer(1);
        // The panel opens with the subscribe button showing and lists the games the server names,
        // in that order.
        Host.Tap("SyranexCrossPromotion.OpenCrossPromoPanel", "false");
        Assert.True(Host.Showing("SubscribeButton"));
        var names = Engine.Objects.Where(g => g.activeInHierarchy && g.name == "CrossPromotionGame(Clone)").Select(g => g.GetComponentInChildren<Text>().text);
        Assert.Equal(new[] { "Mathlab", "Word Castle" }, names);
        Host.Click("Word Castle");
        // The decoy slider opens no link; the real one opens the game's link with this game's tag.
        Gate("SliderFake");
        Assert.Empty(Engine.OpenedUrls);
        Host.Click("Word Castle");
        Gate();
        Assert.Equal(new[] { "https://games.example/get?game=wordcastle&from=alarmy" }, Engine.OpenedUrls);
        Host.Tap("SyranexCrossPromotion.CloseCrossPromoPanel");
        Assert.False(Host.Showing("CrossPromoPanel"));
    }

    [Fact]
    public void AdvertShowsEveryThirdSessionWithTheServersTextAndLinkUpToTheDailyLimitWhichResetsNextDay()
    {
        var device = Host.NewPlayer(1);
        int shown = 0;
        // Sessions 2 to 12 each boot the same device; the advert is counted only when it shows,
        // and each time it opens the server's link behind the gate.
        for (int session = 2; session <= 12; session++)
        {
            Host.Boot(device);
            if (!Host.Showing("CrossPromotionAdvert(Clone)")) continue;
            shown++;
            Assert.Equal("Try Mathlab, our new maths game!", Host.Text("DownloadText"));
            Host.Click("DownloadButton");
            Gate();
            Assert.Equal(new[] { "https://games.example/mathlab" }, Engine.OpenedUrls);
            Host.Click("CloseButton");
            Assert.False(Host.Showing("CrossPromotionAdvert(Clone)"));
        }
        // Three adverts are shown in total, as the comment gives, and the daily limit blocks any
        // more.
        Assert.Equal(3, shown); // sessions 3, 6 and 9; the limit of three a day stops the one of session 12

        // The stored day is a tick count held as a string; moving it back by one day and setting
        // three sessions without an advert makes the next boot show the advert again.
        var day = new DateTime(long.Parse(PlayerPrefs.GetString("crossPromotionCurrentDate")));
        PlayerPrefs.SetString("crossPromotionCurrentDate", day.AddDays(-1).Ticks.ToString());
        PlayerPrefs.SetInt("sessionsWithoutCrossPromotion", 3); // the third session since the last advert
        Host.Boot(device);
        Assert.True(Host.Showing("CrossPromotionAdvert(Clone)"));
    }
}
