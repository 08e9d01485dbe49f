/*
 * Covers free-mode limits and the subscription offer. It checks the daily answer allowance counted
 * by the SDK's test server and the grown-up screen and parental gate that guard settings and
 * purchases. It also checks the deals panel with store prices and savings, and purchases that the
 * fake store declines, or sells only for the server to refuse the receipt. Tests tap named
 * methods, click named objects, advance engine time, and check screens, labels, preferences and
 * the store's request list.
 */
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using UnityEngine;
using UnityHost;
using Xunit;

public class SubscriptionTests
{
    [Fact]
    public void PastTheDailyLimitTheGrownUpScreenShowsAndAGrownUpReachesTheInterruptScreen()
    {
        Host.NewPlayer();
        Host.Tap("SyranexRewardSystemMath.StartQuestions");
        Assert.True(Host.Showing("QuestionPanel"));
        Assert.False(Host.Showing("grownUpScreen"));

        // The server counts today's answers of the account; past its daily allowance the next question is refused.
        var player = MonoInterface<PlayerInterface>.GetInstance().GetPlayerId();
        // Fifteen correct answers recorded on the server for today put the account past its
        // allowance.
        for (int i = 0; i < 15; i++) SdkState.Server.RecordAnswer(player, "add-1", true, 3, 1);
        // Setting the flag to 1 first lets the assertion below show that the refused start resets
        // it to 0.
        PlayerPrefs.SetInt("syranex_lastquestionDateBeforeToday", 1);
        Host.Tap("SyranexRewardSystemMath.StartQuestions");
        Assert.True(Host.Showing("grownUpScreen"));
        Assert.Equal(0, PlayerPrefs.GetInt("syranex_lastquestionDateBeforeToday", 1));

        Host.Tap("SyranexFreeMode.GrownUpContinue");
        Assert.True(Host.Showing("ParentCheckPanel"));
        // Gate() with no argument passes the check, as the last test shows. The grown-up screen
        // then gives way to the interrupt screen, which the screens handler also holds as current.
        MathlabTests.Gate();
        Assert.False(Host.Showing("grownUpScreen"));
        Assert.True(Host.Showing("interrupt"));
        Assert.Equal(ScreensHandler.AllScreens.interrupt, Object.FindObjectOfType<ScreensHandler>().CurrentScreen);

        // The offer then counts down the time until the allowance renews.
        Host.Tap("SyranexFreeMode.openSubscription");
        Assert.True(Host.Showing("TimeLimit"));
        Assert.False(Host.Showing("BackButton"));
        // The label parses as a TimeSpan and must match the time left to the next UTC midnight,
        // give or take a minute or two.
        var left = System.TimeSpan.Parse(Host.Text("TimeLimitText"));
        Assert.InRange((System.DateTime.UtcNow.Date.AddDays(1) - System.DateTime.UtcNow - left).TotalMinutes, -1, 2);
        // It keeps counting while the offer is closed.
        Host.Tap("SyranexFreeMode.ClosePanel");
        // The expected label is the first reading minus exactly 301 seconds, for example 05:00:00
        // followed by 04:54:59.
        Engine.RunSeconds(300);
        Host.Tap("SyranexFreeMode.openSubscription");
        Assert.Equal(left - System.TimeSpan.FromSeconds(301), System.TimeSpan.Parse(Host.Text("TimeLimitText")));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheOfferShowsTheStoresPricesAndSavingsFromTheHomeScreenAndTheCrossPromotion()
    {
        Host.Boot();
        // A label after the deals is no deal, which the offer allows.
        new GameObject("Note").transform.SetParent(GarteRix.Instance.subsPrefab.transform.Find("Deals"), false);
        // A guest registers with only a nickname before using the home screen's subscription
        // button.
        Host.Tap("SyranexRegistration.SkipSignup");
        Host.Type("NicknameField", "Bob");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        Host.Tap("GarteRix.SubscriptionOpen");
        Assert.True(Host.Showing("Deals"));
        Assert.Equal("4.99 USD", Host.Text("monthly/Price/PriceText"));
        Assert.Equal("39.99 USD", Host.Text("annual/Price/PriceText"));
        Assert.Equal("9.99 USD", Host.Text("BuyOnlyThisBundle/Price/PriceText"));
        // Each savings label starts with a newline. For 33%, twelve months at 4.99 cost 59.88, and
        // 1 - 39.99 / 59.88 ≈ 0.332.
        Assert.Equal("\n33%", Host.Text("saveAnnualText"));
        Assert.Equal("\n97%", Host.Text("saveGeniusPackText"));
        // Opened from home below the daily limit, the offer shows neither the continue panel nor
        // the countdown.
        Assert.False(Host.Showing("ContinueToGamePanel"));
        Assert.False(Host.Showing("TimeLimit"));

        Host.Tap("SyranexFreeMode.ClosePanel");
        Assert.False(Host.Showing("_freeModePanel"));
        Host.Tap("SyranexCrossPromotion.ShowSubscribe");
        Assert.True(Host.Showing("Deals"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AGuestBuyingADealPassesTheGateAndMakesAnAccountThenTheStoreRefusesAndNothingUnlocks()
    {
        Host.NewPlayer();
        Host.Tap("GarteRix.SubscriptionOpen");
        // The deal button goes through the parental gate first, and a guest who passes it is sent
        // to account creation before the store is asked for anything.
        Program.Click("Deals/monthly");
        Assert.True(Host.Showing("ParentCheckPanel"));
        MathlabTests.Gate();
        Assert.True(Host.Showing("_createAccountScreen"));
        Assert.DoesNotContain("com.example.alarmy.monthly", Store.Requests);

        Host.Type("EmailField", "ann@mail.example");
        Host.Type("PasswordField", "secret1");
        Program.Click("TermsToggle");
        Host.Tap("SyranexRegistration.RegisterUser");
        // Two seconds of engine time let registration finish and the pending purchase reach the
        // store, which declines it unless SellNext is set.
        Engine.RunSeconds(2);
        Assert.Contains("com.example.alarmy.monthly", Store.Requests);
        Assert.Equal("Puchase failed. Payment was declined.", Host.Text("InfoMessageText"));
        Assert.Equal("", PlayerPrefs.GetString("syranex_Purchased"));
        Assert.False(SyranexSetupController.Instance.IsUserSubscribed());
        Assert.True(Host.Showing("Deals"));
        // After the decline the working panel is hidden again and no purchase is stored.
        Assert.False(SyranexWorkingScreen.Instance.workingPanel.activeSelf);

        // Restore (offered on Apple's platforms) finds nothing either.
        Host.Tap("SyranexErrorView.CloseErrorView");
        // Restore is tapped while the platform reads as iPhone. The finally block restores
        // LinuxPlayer even if the tap throws, so later code sees the usual platform.
        Application.platform = RuntimePlatform.IPhonePlayer;
        try { Host.Tap("SyranexFreeMode.RestorePurchases"); }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
        Host.Tap("SyranexErrorView.ShowErrorDetails");
        Assert.Equal("Restore Purchases failed", Host.Text("ErrorMessageText"));
        Assert.Equal("", PlayerPrefs.GetString("syranex_Purchased"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASoldPurchasesReceiptIsRefusedByTheServerNowAndWhenSentAgainAtTheNextStart()
    {
        var device = Host.NewPlayer();
        Host.Tap("GarteRix.SubscriptionOpen");
        Program.Click("Deals/annual");
        MathlabTests.Gate();
        Host.Type("EmailField", "bo@mail.example");
        Host.Type("PasswordField", "secret1");
        Program.Click("TermsToggle");
        Host.Tap("SyranexRegistration.RegisterUser");
        Engine.RunSeconds(2);
        Host.Tap("SyranexErrorView.CloseErrorView");

        // Signed up now, the buyer goes straight to the store, which this time sells.
        Store.SellNext = true;
        Program.Click("Deals/annual");
        MathlabTests.Gate();
        Assert.False(Store.SellNext);
        // The store sells, but the server's receipt check fails, so nothing is stored as
        // purchased.
        Assert.Equal("The receipt for com.example.alarmy.annual could not be validated", Host.Text("InfoMessageText"));
        Assert.Equal("", PlayerPrefs.GetString("syranex_Purchased"));
        Assert.False(SyranexWorkingScreen.Instance.workingPanel.activeSelf);
        Host.Tap("SyranexErrorView.CloseErrorView");
        Host.Tap("SyranexErrorView.CloseErrorView");
        Host.Tap("GarteRix.SubscriptionOpen");
        Assert.True(Host.Showing("Deals"));
        Assert.False(Host.Showing("ContinueToGamePanel"));
        // Preferences are saved so they survive the reboot on the same device. At that start the
        // receipt is sent again and refused with the same message.
        PlayerPrefs.Save();

        Host.Boot(device);
        Assert.Equal("The receipt for com.example.alarmy.annual could not be validated", Host.Text("InfoMessageText"));
        Assert.Equal("", PlayerPrefs.GetString("syranex_Purchased"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheParentalGatePassesOnTheRealSliderAndFailsOnTheDecoyOrBack()
    {
        Host.NewPlayer();
        Host.Tap("GarteRix.SettingsButtonPressed");
        Assert.True(Host.Showing("ParentCheckPanel"));
        // SliderFake is the decoy: it closes the gate without opening settings and leaves the math
        // panel showing.
        MathlabTests.Gate("SliderFake");
        Assert.False(Host.Showing("ParentCheckPanel"));
        Assert.True(Host.Showing("MathPanel"));
        Assert.False(Host.Showing("settingsPanel"));

        Host.Tap("GarteRix.SettingsButtonPressed");
        // Back also closes the gate and keeps the math panel.
        Host.Tap("SyranexParentalControl.BackClicked");
        Assert.False(Host.Showing("ParentCheckPanel"));
        Assert.True(Host.Showing("MathPanel"));

        // A slider let go before its end slides back and decides nothing.
        Host.Tap("GarteRix.SettingsButtonPressed");
        // Let go at 0.8, short of the end, the slider is back at 0 after two seconds, and the gate
        // stays open.
        Program.Slide("ParentCheckPanel/Slider", 0.8f);
        Engine.RunSeconds(2);
        Assert.Equal(0, Program.Find("ParentCheckPanel/Slider").GetComponent<UnityEngine.UI.Slider>().value);
        Assert.True(Host.Showing("ParentCheckPanel"));
        MathlabTests.Gate();
        Assert.True(Host.Showing("settingsPanel"));

        // A fail callback that offers the gate again, after the decoy or Back, finds it shown and working.
        bool passed = false;
        // Declaring retry as null first lets the lambda refer to itself as the fail callback.
        System.Action retry = null;
        retry = () => SyranexParentalControl.INSTANCE.ShowParentalControl(() => passed = true, retry, true);
        retry();
        MathlabTests.Gate("SliderFake");
        Assert.True(Host.Showing("ParentCheckPanel"));
        Host.Tap("SyranexParentalControl.BackClicked");
        // After the decoy and after Back, retry offers the gate again, and it is still shown.
        Assert.True(Host.Showing("ParentCheckPanel"));
        MathlabTests.Gate();
        // Only the real slider sets passed, and the gate closes after it does.
        Assert.True(passed && !Host.Showing("ParentCheckPanel"));
        Assert.Empty(Engine.Exceptions);
    }
}
