using System;
using System.Linq;
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using UnityEngine;
using UnityHost;
using Xunit;
using Xunit.Abstractions;

public class MathlabTests
{
    readonly ITestOutputHelper o;
    public MathlabTests(ITestOutputHelper o) { this.o = o; }

    void Gate() { Program.Slide("ParentCheckPanel/Slider", 1); Engine.RunSeconds(2); }

    [Fact]
    public void Explore()
    {
        Host.Boot();
        Host.Tap("SyranexRegistration.SkipSignup");
        Host.Type("NicknameField", "Bob");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        Engine.RunSeconds(2);
        var buttons = Engine.Objects.Where(g => g.name == "GameButton(Clone)").ToList();
        o.WriteLine("games " + buttons.Count + " working " + Host.Showing("WorkingScreen") + " " + string.Join(",", Engine.Objects.Where(g=>g.activeInHierarchy && g.transform.parent?.name=="WorkingScreen").Select(g=>g.name)));
        Program.Click("GameButton(Clone)"); Engine.RunSeconds(1); o.WriteLine("gate " + Host.Showing("ParentCheckPanel"));
        Gate(); o.WriteLine("urls " + string.Join(" ", Engine.OpenedUrls));
        Host.Tap("SyranexCrossPromotion.OpenCrossPromoPanel", "false");
        Program.Click("Word Castle"); Gate(); o.WriteLine("urls " + string.Join(" ", Engine.OpenedUrls));
        Host.Tap("SyranexCrossPromotion.CloseCrossPromoPanel"); o.WriteLine("cp " + Host.Showing("CrossPromoPanel"));
        Host.Tap("SyranexHomeGameScreen.ShowMathlabScreen"); Engine.RunSeconds(2);
        Host.Tap("GarteRix.SettingsButtonPressed"); o.WriteLine("gate " + Host.Showing("ParentCheckPanel") + " math " + Host.Showing("MathPanel"));
        Gate(); o.WriteLine("settings " + Host.Showing("settingsPanel"));
        Host.Tap("GarteRix.HelpOpen"); o.WriteLine("help " + Host.Showing("_helpPanel"));
        Host.Tap("GarteRix.PressedFAQListItem", "Content/Data"); o.WriteLine("data " + Host.Showing("DataText")); Program.Link("DataText");
        o.WriteLine("urls " + string.Join(" ", Engine.OpenedUrls));
        Host.Tap("GarteRix.HelpClose"); o.WriteLine("help " + Host.Showing("_helpPanel"));
        Host.Tap("GarteRix.PrivacyOpen"); Host.Tap("GarteRix.GoToManageSubscriptions"); o.WriteLine("urls " + string.Join(" ", Engine.OpenedUrls));
        Host.Tap("GarteRix.SubscriptionOpen"); Engine.RunSeconds(3); o.WriteLine("sub " + Host.Showing("_subscriptionPanel") + " free " + Host.Showing("SubscribeBundle(Clone)"));
        Host.Tap("GarteRix.MenuClose"); o.WriteLine("settings " + Host.Showing("settingsPanel") + " math " + Host.Showing("MathPanel"));
        foreach (var e in Engine.Exceptions) o.WriteLine(e.ToString());
    }
}
