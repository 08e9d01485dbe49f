/*
 * Drives the game's player creation, editing, picking and subject-switching screens through Host
 * taps and typing, then checks the player records stored on SdkState.Server, the avatar kept in
 * PlayerPrefs under a key built from the player id, and which panels show. Stored reads the
 * records of the current user, so record assertions see only that user's players. GuestOnMathlab
 * gives most tests one new player already on the Mathlab screen; the others boot a fresh device,
 * or one with an account from AccountTests, and sign in first.
 */
using System.Linq;
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using SyranexServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Looks up the current user's id on each call, so it follows sign-ins made earlier in a test;
    /// ToArray takes one snapshot for Assert.Single and Assert.Empty to check.
    /// </summary>
    static PlayerRecord[] Stored() => SdkState.Server.Players(UserInterface.GetInstance().GetUser().id).ToArray();

    /// <summary>A guest with one maths player, Bob, on the Mathlab menu.</summary>
    static void GuestOnMathlab()
    {
        Host.NewPlayer();
        Host.Tap("SyranexHomeGameScreen.ShowMathlabScreen");
    }

    [Fact]
    public void CreatingAPlayerSavesItsChoicesAndTheAvatarUnderTheKeyTheGameReads()
    {
        Host.Boot();
        Host.Tap("SyranexRegistration.SkipSignup");
        Host.Type("NicknameField", "Eve");
        foreach (var step in new[] { "IncreaseGrade", "IncreaseGrade", "IncreaseGender", "IncreaseSubject", "IncreaseAvatar", "IncreaseAvatar" })
            Host.Tap("SyranexPlayerCreator." + step);
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");

        var eve = Assert.Single(Stored());
        Assert.Equal(("Eve", 2, 2, "prog"), (eve.nickname, eve.grade, eve.gender, eve.subject));
        // The avatar is not in the stored record; it is read back from PlayerPrefs under the key
        // prefix plus the new record's id.
        Assert.Equal(2, PlayerPrefs.GetInt("skidosavatar_" + eve.id));
        Assert.True(Host.Showing("homeGameScreen"));
        Assert.Equal("Eve", Host.Text("playerName"));
        // A prog subject must load the programming questions panel, named with the (Clone) suffix
        // Unity gives instantiated prefabs.
        Assert.True(Host.Showing("ProgQuestionsPanel(Clone)"));
    }

    [Fact]
    public void AnEmptyNicknameIsRefused()
    {
        Host.Boot();
        Host.Tap("SyranexRegistration.SkipSignup");
        // With the nickname still empty, enabling the creator's buttons must leave the create
        // button non-interactable.
        Host.Tap("SyranexPlayerCreator.EnableButtonsCreatePlayer");
        Assert.False(Program.Find("CreatePlayerScreen/CreatePlayerButton").GetComponent<Button>().interactable);

        // Calling RegisterPlayer directly gets past the disabled button, so the message and the
        // empty store test the method's own check.
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        Assert.Equal("Please enter a nickname", Host.Text("InfoMessageText"));
        Assert.Empty(Stored());
        Assert.True(Host.Showing("CreatePlayerScreen"));
    }

    [Fact]
    public void EditingFromTheMathlabUpdatesTheCurrentPlayer()
    {
        GuestOnMathlab();
        // Set before the edit page opens, so the page starts on avatar 3 and saving must keep it.
        PlayerPrefs.SetInt("skidosavatar_" + PlayerInterface.GetInstance().GetPlayerId(), 3);
        Host.Tap("GarteRix.OpenUpdatePlayerPage");
        Assert.Equal("Bob", Program.Find("NicknameField").GetComponent<InputField>().text);

        Host.Type("NicknameField", "Bobby");
        Host.Tap("SyranexPlayerCreator.IncreaseGrade");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        var bob = Assert.Single(Stored());
        Assert.Equal(("Bobby", 1, "math"), (bob.nickname, bob.grade, bob.subject));
        Assert.Equal(3, PlayerPrefs.GetInt("skidosavatar_" + bob.id));
        Assert.Equal("BOBBY", Host.Text("PlayerNameText"));

        // A saved avatar past the settings' list opens as the first avatar (a stepping editor would never open).
        PlayerPrefs.SetInt("skidosavatar_" + bob.id, SyranexSetupController.Instance.GetSyranexSettings().Avatars.Count);
        // Running the tap on a worker with a ten-second limit turns a hang while opening the page
        // into a failed assertion instead of a stuck run.
        Assert.True(System.Threading.Tasks.Task.Run(() => Host.Tap("GarteRix.OpenUpdatePlayerPage")).Wait(10000));
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        // Saving without stepping the avatar writes back index 0, the first avatar.
        Assert.Equal(0, PlayerPrefs.GetInt("skidosavatar_" + bob.id));
    }

    [Fact]
    public void EditingAfterARefusedSaveStillRenamesThePlayer()
    {
        GuestOnMathlab();
        Host.Tap("GarteRix.OpenUpdatePlayerPage");
        // The first save fails on the empty nickname; the second must still rename the existing
        // record rather than add one, which Assert.Single checks.
        Host.Type("NicknameField", "");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        Assert.Equal("Please enter a nickname", Host.Text("InfoMessageText"));

        Host.Type("NicknameField", "Rob");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        Assert.Equal("Rob", Assert.Single(Stored()).nickname);
    }

    [Fact]
    public void EditingFromTheStatisticsGoesBackToThem()
    {
        Host.Boot(AccountTests.DeviceWithAccount("ann@mail.test", "secret1", "Ann"));
        AccountTests.SignIn("ann@mail.test", "secret1");
        Host.Tap("SyranexHomeGameScreen.ShowMathlabScreen");
        Host.Tap("GarteRix.OpenStatistics");
        Host.Tap("GarteRix.OpenUpdatePlayerPageFromStatistics");
        Host.Tap("SyranexPlayerCreator.DecreaseGender");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");

        Assert.Equal(2, Assert.Single(Stored()).gender);
        // A save started from the statistics must return to StatsPanel and close the creator.
        Assert.True(Host.Showing("StatsPanel"));
        Assert.False(Host.Showing("CreatePlayerScreen"));
    }

    [Fact]
    public void PickingAPlayerLogsItInAndShowsIt()
    {
        Host.Boot(AccountTests.DeviceWithAccount("ann@mail.test", "secret1", "Ann", "Cid"));
        AccountTests.SignIn("ann@mail.test", "secret1");
        // The pick panel starts on the account's first player; one IncreasePlayer step moves to
        // the second.
        Assert.Equal("Ann", Host.Text("PickPlayerPanel/Avatar/Text"));
        Host.Tap("SyranexPickPlayer.IncreasePlayer");
        Host.Tap("SyranexPickPlayer.SelectPlayer");

        Assert.Equal("Cid", PlayerInterface.GetInstance().GetPlayerName());
        // The picked player's id must also be written to PlayerPrefs under syranex_playerId.
        Assert.Equal(PlayerInterface.GetInstance().GetPlayerId(), PlayerPrefs.GetString("syranex_playerId"));
        Assert.False(Host.Showing("PickPlayerPanel"));
        Assert.Equal("Cid", Host.Text("playerName"));
    }

    [Fact]
    public void SwitchingSubjectSavesThePlayerAndLoadsTheOtherPanelThenANewPlayerIsNew()
    {
        GuestOnMathlab();
        // The toggle is clicked before the switch handler is tapped; the stored subject and the
        // loaded panel are checked after each switch.
        Program.Click("ProgSubjectToggle");
        Host.Tap("GarteRix.SwitchToProgSubject");
        Assert.Equal("prog", Assert.Single(Stored()).subject);
        Assert.True(Host.Showing("ProgQuestionsPanel(Clone)"));
        Assert.False(Host.Showing("MathQuestionsPanel(Clone)"));

        Program.Click("MathSubjectToggle");
        Host.Tap("GarteRix.SwitchToMathSubject");
        Assert.Equal("math", Assert.Single(Stored()).subject);
        Assert.True(Host.Showing("MathQuestionsPanel(Clone)"));

        // Adding a player after the switches must create a second record, listed after the
        // existing one, rather than overwrite it.
        Host.Tap("GarteRix.ChangePlayer");
        Host.Tap("SyranexPickPlayer.AddPlayer");
        Host.Type("NicknameField", "Dan");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        Assert.Equal(new[] { "Bob", "Dan" }, Stored().Select(p => p.nickname));
    }
}
