/*
 * Plays the alarm-clock level by sending the engine's contact and animation-event messages
 * straight to named objects. It then reads each Animator's integer "state" parameter and the
 * Universe singleton's flags. The same file also steps the level-page swipe menu, the consent menu
 * and the switch to the learning module. Send runs the engine for one second after each message,
 * so the reactions settle before a check is made.
 */
using UnityEngine;
using UnityHost;
using Xunit;

/// <summary>The alarm-clock level (contacts and animation events sent as the engine would) and the game's menus.</summary>
public class AlarmClockTests
{
    static void Send(string name, string message)
    {
        Program.Send(name, message);
        Engine.RunSeconds(1);
    }

    /// <summary>
    /// Reads the Animator's integer "state"; the tests compare it only with the numbers they
    /// expect.
    /// </summary>
    static int State(string name) => Program.Find(name).GetComponent<Animator>().GetInteger("state");

    [Fact]
    public void LandingByTheMonsterWakesItAndWinsWithTheCoffee()
    {
        Host.Boot();
        // The order matters: the coffee trigger, then entering the monster's trigger, then landing
        // on the floor stops the timer; the Win event afterwards wakes the monster.
        Send("Alarmy", "OnTriggerEnter2D Coffee");
        Send("Alarmy", "OnTriggerEnter2D Monster");
        Send("Alarmy", "OnCollisionEnter2D Floor");
        Assert.Equal(3, State("Alarmy"));
        Assert.Equal(1, State("Coffee"));
        Assert.True(Universe.instance.timerStop);
        Send("Alarmy", "Win");
        Assert.True(Object.FindObjectOfType<Monster>().isAwake);
        Assert.True(Universe.instance.isWin && Universe.instance.isCollectedCoffee);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PassingTheMonsterThenLandingAwayFromItDoesNotWin()
    {
        Host.Boot();
        Send("Alarmy", "OnTriggerEnter2D Monster");
        // Leaving the monster's trigger before landing means the floor contact neither sets the
        // winning state nor stops the timer.
        Send("Alarmy", "OnTriggerExit2D Monster");
        Send("Alarmy", "OnCollisionEnter2D Floor");
        Assert.NotEqual(3, State("Alarmy"));
        Assert.False(Universe.instance.timerStop);
    }

    [Theory]
    [InlineData("OnCollisionEnter2D Spikes", 4, "DoPop")]
    [InlineData("OnCollisionEnter2D Electricity", 2, "Lose")]
    [InlineData("OnTriggerEnter2D Electricity", 2, "Lose")]
    public void SpikesOrElectricityLoseTheLevel(string contact, int state, string animationEvent)
    {
        // Each contact sets its state and disables tapping at once; only the named animation event
        // then marks the loss and stops the timer.
        Host.Boot();
        Send("Alarmy", contact);
        Assert.Equal(state, State("Alarmy"));
        Assert.False(Universe.instance.canTap);
        Send("Alarmy", animationEvent);
        Assert.True(Universe.instance.isLose && Universe.instance.timerStop);
        Assert.False(Universe.instance.isWin);
    }

    [Fact]
    public void LevelPagesSwipeSnapBackAndStepWithArrowsAndDots()
    {
        Host.Boot();
        var pages = Object.FindObjectOfType<SwipeMenu>();
        var menus = pages.menus.transform;
        // A 600-pixel drag to the left over four steps moves the menu to page 1, at x -720, which
        // lights that page's dot and shows the left arrow.
        Gestures.Swipe(new Vector2(900, 960), new Vector2(300, 960), 4);
        Engine.RunSeconds(1);
        Assert.Equal(1, pages.curToggle);
        Assert.Equal(-720, menus.position.x, 1);
        Assert.True(pages.leftButton.activeSelf && pages.toggles[1].GetComponent<BToggle>().isOn);

        // A short drag to the right moves the menu only while dragging; after a second it snaps
        // back to -720.
        Gestures.Swipe(new Vector2(300, 960), new Vector2(600, 960), 4);
        Assert.Equal(-520, menus.position.x, 1);
        Engine.RunSeconds(1);
        Assert.Equal(-720, menus.position.x, 1);

        // At -1440 the right arrow hides, so this is the last page.
        Host.Tap("SwipeMenu.BT_Right");
        Assert.Equal(-1440, menus.position.x, 1);
        Assert.False(pages.rightButton.activeSelf);
        // After the first page's dot and a left step, the menu rests on page 0 at x 0 with the
        // left arrow hidden.
        Host.Tap("SwipeMenu.BT_Toggle", "0");
        Host.Tap("SwipeMenu.BT_Left");
        Assert.Equal(0, pages.curToggle);
        Assert.Equal(0, menus.position.x, 1);
        Assert.False(pages.leftButton.activeSelf);
    }

    [Fact]
    public void ConsentMenuAtANewDevicesStartPausesTheGameUntilAcceptedAndOpensTheLinks()
    {
        // With consent false, Boot leaves the consent dialog open so its effects can be checked.
        var device = Host.Boot(consent: false);
        Assert.True(Host.Showing("Dialog"));
        float time = Universe.instance.levelTime;
        // The frame rate is set to 30 so the FPS label has a known value; it is restored to -1 at
        // the end because the setting is global.
        Application.targetFrameRate = 30;
        Host.Tap("GDPRMenu.BT_Terms");
        Host.Tap("GDPRMenu.BT_Privacy");
        // The level timer does not advance while the dialog is open, even across two taps of one
        // second each.
        Assert.Equal(time, Universe.instance.levelTime);
        Assert.Equal("30 fps", Host.Text("FPS"));
        Assert.Equal(2, Engine.OpenedUrls.Count);

        Host.Tap("GDPRMenu.BT_Ok");
        Send("GDPRMenu", "a_Hide");
        Assert.False(Host.Showing("GDPRMenu"));
        Assert.True(Universe.instance.levelTime > time);
        // Booting the same device again skips the consent menu, and time runs at normal scale.
        Host.Boot(device, consent: false);
        Assert.False(Host.Showing("GDPRMenu"));
        Assert.Equal(1, Time.timeScale);
        Application.targetFrameRate = -1;
    }

    [Fact]
    public void TheGameOpensTheLearningModuleAndStopsItsMusic()
    {
        Host.NewPlayer();
        // Closing the home panel starts the game's music, so the music stopping can be checked
        // after the learning module opens.
        Host.Tap("SyranexHomeGameScreen.ClosePanel");
        Assert.True(SoundManager.instance.musicSource.isPlaying);
        Host.Tap("ShowMathlabScript.DisplayMathlabScreen");
        Assert.True(Host.Showing("homeGameScreen"));
        Assert.False(SoundManager.instance.musicSource.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }
}
