using System.Collections.Generic;
using System.Linq;
using Syranex.Sdk;
using UnityEngine;
using UnityHost;
using Xunit;

public class ProgrammingTests
{
    /// <summary>A new programming player who takes the small shop set; reaching a level first plays its tutorial.</summary>
    static string StartProgramming(int level = 1, params string[] tutorialsSeen)
    {
        var device = Host.Boot();
        Host.Tap("SyranexRegistration.SkipSignup");
        Host.Type("NicknameField", "Ada");
        Host.Tap("SyranexPlayerCreator.IncreaseSubject");
        Host.Tap("SyranexPlayerCreator.RegisterPlayer");
        if (level > 1 || tutorialsSeen.Length > 0)
        {
            var id = PlayerPrefs.GetString("syranex_playerId");
            SdkState.Server.SetProgress(id, level, 0, null);
            foreach (var t in tutorialsSeen) SdkState.Server.SetProgress(id, level, 0, t);
            SdkState.Server.SetSubtopic(id, "prog-" + level.ToString("00"));
            Host.Boot(device);
        }
        Engine.RunSeconds(2);
        Host.Tap("SyranexShop.OpenShop");
        Host.Tap("SyranexShop.GoldSmall");
        Engine.RunSeconds(2);
        return device;
    }

    static SyranexQuestionsProg Prog => (SyranexQuestionsProg)SyranexQuestionsBase.Instance;
    static Dictionary<string, string> Vars => Prog.CurrentQuestion.varVals;

    static (int x, int y)[] Path => Vars["path"].Split(';').Select(c => c.Split(',')).Select(c => (int.Parse(c[0]), int.Parse(c[1]))).ToArray();

    /// <summary>The moves that walk the maze's path (up is a smaller row).</summary>
    static List<string> Moves()
    {
        var p = Path;
        return Enumerable.Range(1, p.Length - 1).Select(i => p[i].x > p[i - 1].x ? "right" : p[i].x < p[i - 1].x ? "left" : p[i].y > p[i - 1].y ? "down" : "up").ToList();
    }

    static void Click(string name) { Program.Click(name); Engine.RunSeconds(0.5f); }
    static void Play() { Host.Tap("SyranexProgrammingCommandPanel.ExecuteButton", "PlayButton"); Engine.RunSeconds(4); }

    static readonly string[] Directions = { "right", "up", "left", "down" };

    /// <summary>Builds the program that walks the path in the question's command style.</summary>
    static void EnterSolution()
    {
        var moves = Moves();
        var type = Vars["typeOfCommands"];
        if (type == "3forwardTurns")
        {
            int facing = System.Array.IndexOf(Directions, moves[0]);
            foreach (var m in moves)
            {
                int d = System.Array.IndexOf(Directions, m);
                if (d == (facing + 1) % 4) Click("turnleft");
                else if (d == (facing + 3) % 4) Click("turnright");
                facing = d;
                Click("forward");
            }
        }
        else if (type == "4directionsIndex")
        {
            for (int i = 0; i < moves.Count;)
            {
                int n = 1;
                while (i + n < moves.Count && moves[i + n] == moves[i]) n++;
                Click(moves[i]);
                Click("IndexPanel(Clone)/" + n);
                i += n;
            }
        }
        else foreach (var m in moves) Click(m);
    }

    /// <summary>A first command that leaves the path.</summary>
    static string WallMove()
    {
        var p = Path;
        (int x, int y)[] step = { (1, 0), (0, -1), (-1, 0), (0, 1) };
        return Directions[Enumerable.Range(0, 4).First(d => !p.Contains((p[0].x + step[d].x, p[0].y + step[d].y)))];
    }

    [Theory]
    [InlineData(9)]
    [InlineData(10)]
    [InlineData(14)]
    [InlineData(15)]
    [InlineData(16)]
    public void ExploreLevel(int level)
    {
        StartProgramming(level, "PART_01", "PART_02", "PART_03", "PART_04", "PART_05", "PART_06", "PART_07", "PART_08", "PART_09");
        Assert.False(Prog.IsTutorial);
        System.Console.WriteLine(level + " " + Prog.CurrentQuestion.tag + " " + Vars["typeOfCommands"] + " " + Vars["path"]);
        EnterSolution();
        Play();
        System.Console.WriteLine(string.Join("\n", Engine.Logs.TakeLast(40)));
        System.Console.WriteLine(string.Join("\n", Engine.Exceptions));
        Assert.True(Host.Showing("ProgEndPanel"));
        Assert.Empty(Engine.Exceptions);
        Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        Engine.RunSeconds(2);
        var wm = WallMove();
        if (Vars["typeOfCommands"] == "3forwardTurns") { int f = System.Array.IndexOf(Directions, Moves()[0]), w = System.Array.IndexOf(Directions, wm); if (w == (f + 1) % 4) Click("turnleft"); else if (w != f) Click("turnright"); if (w == (f + 2) % 4) Click("turnright"); Click("forward"); }
        else if (Vars["typeOfCommands"] == "4directionsIndex") { Click(wm); Click("IndexPanel(Clone)/1"); }
        else Click(wm);
        Play();
        Assert.True(Host.Showing("ErrorPanel"));
        Assert.Empty(Engine.Exceptions);
        Assert.True(Host.Showing("HittingAWall"));
    }

    [Fact]
    public void Explore()
    {
        StartProgramming();
        Assert.True(Prog.IsTutorial);
        foreach (var m in Moves()) Click(m);
        Play();
        Assert.True(Host.Showing("TutorialPanel"));
        Host.Tap("SyranexProgrammingCommandPanel.StopTutorial");
        Engine.RunSeconds(2);
        Assert.False(Prog.IsTutorial);
        Assert.Equal("prog-01", Prog.CurrentQuestion.subtopicId);
        foreach (var m in Moves()) Click(m);
        Play();
        Assert.True(Host.Showing("ProgEndPanel"));
        Assert.Empty(Engine.Exceptions);
        var first = Prog.CurrentQuestion;
        Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        Engine.RunSeconds(2);
        Assert.NotSame(first, Prog.CurrentQuestion);
        Assert.True(Host.Showing("QuestionPanel"));
        var commands = SyranexProgrammingCommandPanel.INSTANCE;
        for (int life = 1; life <= 3; life++)
        {
            var wrong = new[] { "right", "up", "left", "down" }.First(m => m != Moves()[0]);
            Click(wrong);
            Play();
            Assert.Equal(life, commands.Attempts);
            System.Console.WriteLine("life " + life + " error " + Host.Showing("ErrorPanel") + " end " + Host.Showing("ProgEndPanel") + " " + string.Join(";", Engine.Exceptions.Select(e => e.Message)));
            if (life < 3) { Host.Tap("SyranexProgrammingCommandPanel.CloseErrorPanel"); Host.Tap("SyranexProgrammingCommandPanel.RefreshButton"); }
        }
        Assert.True(Host.Showing("ProgEndPanel"));
        Assert.Empty(Engine.Exceptions);
    }
}
