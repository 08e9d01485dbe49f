using System.IO;
using System.Linq;
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using SyranexServer;
using UnityEngine;
using UnityHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as its users do, on a device of its own (a fresh data folder) or on the same one again.</summary>
static class Host
{
    static readonly System.Reflection.FieldInfo Loading = typeof(SyranexQuestionsBase).GetField("_questionLoading", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    /// <summary>The data folder of a device never used before.</summary>
    public static string NewDevice() => Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());

    /// <summary>Starts the game; where the start shows the consent menu, its user accepts it unless told not to.</summary>
    public static string Boot(string device = null, bool toSceneOne = true, bool consent = true)
    {
        if (device != null) Engine.End(); // the session before ends as a quit ends it
        Engine.Reset();
        Engine.DataPath = device ?? NewDevice();
        SdkState.Server = new GameServer(Engine.DataPath);
        Scenes.Register();
        // The question loader's thread takes a few milliseconds, less than a device's frame but many of the host's frames.
        Engine.Working = () => SyranexQuestionsBase.Instance is { } q && (bool)Loading.GetValue(q) && MonoInterface<SetupInterface>.GetInstance().AreQuestionTemplatesSaved();
        Engine.LoadScene(0);
        if (toSceneOne) Engine.RunSeconds(5);
        if (consent && Showing("GDPRMenu"))
        {
            Tap("GDPRMenu.BT_Ok");
            Program.Send("GDPRMenu", "a_Hide");
        }
        return Engine.DataPath;
    }

    /// <summary>A new device with a guest and the player Bob of that grade and subject, on the home screen.</summary>
    public static string NewPlayer(int grade = 0, bool programming = false)
    {
        var device = Boot();
        Tap("SyranexRegistration.SkipSignup");
        Type("NicknameField", "Bob");
        for (int i = 0; i < grade; i++) Tap("SyranexPlayerCreator.IncreaseGrade");
        if (programming) Tap("SyranexPlayerCreator.IncreaseSubject");
        Tap("SyranexPlayerCreator.RegisterPlayer");
        Engine.RunSeconds(2);
        return device;
    }

    public static void Tap(string target, string argument = null)
    {
        Program.Tap(target, argument);
        Engine.RunSeconds(1);
    }

    public static void Click(string target)
    {
        Program.Click(target);
        Engine.RunSeconds(1);
    }

    /// <summary>Makes this the current player's chosen subtopic, as the Mathlab's subtopic toggle does.</summary>
    public static void ChooseSubtopic(string subtopicId) =>
        GarteRix.Instance.StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().SetPlayerSubtopic(subtopicId, "", "", Syranex.Core.Subject.SubjectType.math, null, null));

    public static void Type(string field, string text) => Program.Type(field, text);

    public static bool Showing(string name) => Engine.Objects.Any(g => g.name == name && g.activeInHierarchy);

    public static string Text(string name) => Program.Find(name).GetComponents<Component>()
        .Select(c => c.GetType().GetProperty("text")?.GetValue(c) as string).FirstOrDefault(t => t != null);
}
