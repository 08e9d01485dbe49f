// The host's part that the unwritten scenes would hold: scene 0 (the splash) and scene 1 (the game's singletons).
using UnityEngine;
using UnityHost;

public static class Scenes
{
    /// <summary>Registers the scene builders with the engine stand-in.</summary>
    public static void Register()
    {
        Engine.RegisterScene(0, Splash);
        Engine.RegisterScene(1, Game);
    }

    static void Splash()
    {
        new GameObject("SplashScreen").AddComponent<SyranexSplashScreen>();
    }

    static void Game()
    {
        new GameObject("Syranex");
    }
}
