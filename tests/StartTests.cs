using System.IO;
using UnityHost;
using Xunit;

public class StartTests
{
    internal static void Boot()
    {
        Engine.Reset();
        Engine.DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Scenes.Register();
        Engine.LoadScene(0);
    }

    [Fact]
    public void SplashHandsOverToSceneOneAfterFourSecondsOfGameTime()
    {
        Boot();
        Engine.RunSeconds(3.9f);
        Assert.Equal(0, Engine.ActiveScene);
        Engine.RunSeconds(0.2f);
        Assert.Equal(1, Engine.ActiveScene);
    }
}
