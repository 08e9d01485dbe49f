/*
 * Boots the host and checks where a device lands: the splash switches to scene one at about four
 * seconds of engine time, a new device gets the registration screens, and a device with a stored
 * player gets its home screen.
 */
using UnityHost;
using Xunit;

public class StartTests
{
    [Fact]
    public void SplashHandsOverToSceneOneAfterFourSecondsOfGameTime()
    {
        Host.Boot(toSceneOne: false);
        Engine.RunSeconds(3.9f);
        Assert.Equal(0, Engine.ActiveScene);
        // 3.9 s plus 0.2 s crosses the four-second mark, so the scene is checked once just before
        // it and once just after it.
        Engine.RunSeconds(0.2f);
        Assert.Equal(1, Engine.ActiveScene);
    }

    [Fact]
    public void NewDeviceGetsTheRegistrationScreens()
    {
        Host.Boot();
        Assert.True(Host.Showing("InitialScreen"));
        Assert.False(Host.Showing("homeGameScreen"));
    }

    [Fact]
    public void ReturningDeviceGetsItsPlayersHomeScreen()
    {
        var device = Host.NewPlayer();

        Host.Boot(device);
        Assert.False(Host.Showing("InitialScreen"));
        Assert.True(Host.Showing("homeGameScreen"));
        Assert.Equal("Bob", Host.Text("playerName"));
        Assert.Empty(Engine.Exceptions);
    }
}
