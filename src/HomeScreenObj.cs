using System.Collections.Generic;

/// <summary>
/// The home screen's game list as the server sends it: one entry per platform ("ios" or
/// "android"), each with the games to link to. Field names follow the JSON keys.
/// </summary>
[System.Serializable]
public class HomeScreenObj
{
    public List<Platform> platforms = new List<Platform>();

    [System.Serializable]
    public class Platform
    {
        public string id;
        public List<Game> games = new List<Game>();
    }

    [System.Serializable]
    public class Game
    {
        public string id;
        public string iconlink;
        public string gameurl;
    }
}
