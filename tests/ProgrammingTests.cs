/*
 * Plays the programming subject's maze questions through the command panel and checks wins, lost
 * lives, recorded answers, tutorials and console line selection. StartProgramming creates a
 * programming player and, for a later level or seen tutorials, writes progress and subtopic to
 * SdkState.Server and boots the same device again; it then buys the small gold pack. Path parses
 * the current question's path variable into grid cells, and Moves, WallMove and EnterSolution turn
 * those cells into the buttons to click in the question's command style. Play runs the program,
 * and Answers reads the server's answer records for the player id in PlayerPrefs.
 */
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
        var device = Host.NewPlayer(programming: true);
        // A level-1 player with no tutorials seen needs nothing written, so the first boot is
        // kept.
        if (level > 1 || tutorialsSeen.Length > 0)
        {
            var id = PlayerPrefs.GetString("syranex_playerId");
            // SetProgress is called once with no tutorial, then once for each seen tutorial, all
            // at the given level.
            SdkState.Server.SetProgress(id, level, 0, null);
            foreach (var t in tutorialsSeen) SdkState.Server.SetProgress(id, level, 0, t);
            // The subtopic id is prog- plus the level padded to two digits, so level 3 gives
            // prog-03.
            SdkState.Server.SetSubtopic(id, "prog-" + level.ToString("00"));
            // Booting the same device again makes the game start from the progress just written.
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

    /// <summary>
    /// The path variable holds x,y cells separated by semicolons, starting at the first cell:
    /// "0,0;1,0" gives (0,0) then (1,0).
    /// </summary>
    static (int x, int y)[] Path => Vars["path"].Split(';').Select(c => c.Split(',')).Select(c => (int.Parse(c[0]), int.Parse(c[1]))).ToArray();

    /// <summary>The moves that walk the maze's path (up is a smaller row).</summary>
    static List<string> Moves()
    {
        var p = Path;
        // Each consecutive pair of cells gives one move, x compared first: cells (0,0),(1,0),(1,1)
        // give right then down, since a larger y is down. A path of n cells gives n - 1 moves; a
        // single cell gives none.
        return Enumerable.Range(1, p.Length - 1).Select(i => p[i].x > p[i - 1].x ? "right" : p[i].x < p[i - 1].x ? "left" : p[i].y > p[i - 1].y ? "down" : "up").ToList();
    }

    static void Click(string name)
    {
        var button = Program.Find(name).GetComponent<UnityEngine.UI.Button>();
        // Fails with the button's name instead of clicking something that cannot respond; half a
        // second of engine time follows each click.
        Assert.True(button.interactable && button.enabled, name + " is not clickable");
        Program.Click(name);
        Engine.RunSeconds(0.5f);
    }
    static void Play() { Host.Tap("SyranexProgrammingCommandPanel.ExecuteButton", "PlayButton"); Engine.RunSeconds(4); }

    /// <summary>
    /// Ordered counter-clockwise, so index plus 1 is a quarter turn left and plus 2 is the opposite
    /// direction.
    /// </summary>
    static readonly string[] Directions = { "right", "up", "left", "down" };
    /// <summary>
    /// For example, Back("up") is Directions[(1 + 2) % 4], which is down.
    /// </summary>
    static string Back(string move) => Directions[(System.Array.IndexOf(Directions, move) + 2) % 4];

    /// <summary>Builds the program that walks the path in the question's command style.</summary>
    static void EnterSolution()
    {
        var moves = Moves();
        var type = Vars["typeOfCommands"];
        // In the 3forwardTurns style the robot starts facing the first move, so the first step
        // needs no turn.
        if (type == "3forwardTurns")
        {
            int facing = System.Array.IndexOf(Directions, moves[0]);
            foreach (var m in moves)
            {
                int d = System.Array.IndexOf(Directions, m);
                // A move one index higher is a left turn, three higher a right turn, and the same
                // index adds no turn; facing right (0) and moving up (1) clicks turnleft, then
                // forward. A reversal cannot occur, since the path test below requires cells two
                // apart to be neither equal nor adjacent.
                if (d == (facing + 1) % 4) Click("turnleft");
                else if (d == (facing + 3) % 4) Click("turnright");
                facing = d;
                Click("forward");
            }
        }
        else if (type == "4directionsIndex")
        {
            // The 4directionsIndex style takes a direction followed by a repeat count.
            EnterRuns(moves);
        }
        else foreach (var m in moves) Click(m);
    }

    /// <summary>Each run of one move as the move and its repeat count; the last run may be given one step too many.</summary>
    static void EnterRuns(List<string> moves, bool overshootLast = false)
    {
        // i jumps by each run's length, so every move is entered exactly once.
        for (int i = 0; i < moves.Count;)
        {
            int n = 1;
            while (i + n < moves.Count && moves[i + n] == moves[i]) n++;
            Click(moves[i]);
            // The count clicked is the run length; with overshootLast the final run asks for one
            // step more unless it is already 5, so a final run of 2 clicks IndexPanel(Clone)/3.
            Click("IndexPanel(Clone)/" + (overshootLast && i + n == moves.Count && n < 5 ? n + 1 : n));
            i += n;
        }
    }

    /// <summary>A first command that leaves the path.</summary>
    static string WallMove()
    {
        var p = Path;
        (int x, int y)[] step = { (1, 0), (0, -1), (-1, 0), (0, 1) };
        // Tries right, up, left and down in that order and returns the first whose neighbour of
        // the start cell is off the path; step lines up with Directions, with up as y - 1. First
        // throws if all four neighbours are on the path.
        return Directions[Enumerable.Range(0, 4).First(d => !p.Contains((p[0].x + step[d].x, p[0].y + step[d].y)))];
    }

    static SyranexProgrammingCommandPanel Commands => SyranexProgrammingCommandPanel.INSTANCE;
    static bool ErrorShown => Prog.QuestionPanel.transform.Find("ErrorPanel").gameObject.activeSelf;
    /// <summary>
    /// Keeps only subtopic and correctness from each server answer, so the record equality below
    /// compares just those two.
    /// </summary>
    static List<AnswerRecordView> Answers => SdkState.Server.Answers(PlayerPrefs.GetString("syranex_playerId")).Select(a => new AnswerRecordView(a.subtopicId, a.correct)).ToList();
    record AnswerRecordView(string Subtopic, bool Correct);

    [Fact]
    public void SolvedMazeIsRecordedRightAndTheNextQuestionFollows()
    {
        StartProgramming(3);
        var question = Prog.CurrentQuestion;
        EnterSolution();
        Play();
        Assert.True(Host.Showing("ProgEndPanel"));
        Assert.Equal("Code complete", Host.Text("ProgEndPanel/TitlePanel/Text"));
        // Exactly one answer must be recorded, correct, under the level's subtopic.
        Assert.Equal(new[] { new AnswerRecordView("prog-03", true) }, Answers);
        Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        // ContinueQuestions must replace the question object with a new one.
        Assert.NotSame(question, Prog.CurrentQuestion);
        Assert.True(Host.Showing("QuestionPanel") && !Host.Showing("ProgEndPanel"));
        // Engine.Exceptions gathers exceptions raised during the run, and each test ends by
        // requiring it empty.
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>In text style with four directions, the wall marker is drawn from the command's name.</summary>
    [Fact]
    public void EachWallHitCostsALifeAndTheThirdAnswersWrong()
    {
        // PART_06 is marked seen; the theory below pairs it with level 14, so the question comes
        // without its tutorial.
        StartProgramming(14, "PART_06");
        for (int life = 1; life <= 3; life++)
        {
            Click(WallMove());
            Play();
            Assert.True(ErrorShown && Host.Showing("HittingAWall"));
            // Attempts counts the wall hits so far, and only the third one opens the end panel.
            Assert.Equal(life, Commands.Attempts);
            Assert.Equal(life == 3, Host.Showing("ProgEndPanel"));
            // Before the third hit, the error panel is closed and the console refreshed for a new
            // try.
            if (life < 3) { Host.Tap("SyranexProgrammingCommandPanel.CloseErrorPanel"); Host.Tap("SyranexProgrammingCommandPanel.RefreshButton"); }
        }
        Assert.Equal("Code incomplete", Host.Text("ProgEndPanel/TitlePanel/Text"));
        Assert.Equal(new[] { new AnswerRecordView("prog-14", false) }, Answers);
        Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        Assert.False(ErrorShown);
        // Continuing to the next question must hide the error and reset Attempts to zero.
        Assert.Equal(0, Commands.Attempts);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWallHitAfterAStepBackIsMarkedOnTheSideOfTheMoveThatHit()
    {
        StartProgramming(14, "PART_06");
        var moves = Moves();
        // One step along the path and one back returns to the start, so the third command hits the
        // same wall WallMove finds from there.
        foreach (var m in new[] { moves[0], Back(moves[0]), WallMove() }) Click(m);
        Play();
        // The marker's z rotation must be 90 degrees times the hitting move's Directions index,
        // within one degree: a hit moving up expects 90.
        Assert.Equal(90 * System.Array.IndexOf(Directions, WallMove()), GameObject.Find("HittingAWall").transform.localEulerAngles.z, 1);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Passing this whole list marks every tutorial as seen.
    /// </summary>
    static readonly string[] Tutorials = { "PART_01", "PART_02", "PART_03", "PART_04", "PART_05", "PART_06", "PART_07", "PART_08", "PART_09" };

    /// <summary>Each tutorial as the session's first question, and each but the first level's after the level before it is passed.</summary>
    [Theory]
    [InlineData(1, "PART_01", "down")]
    [InlineData(2, "PART_02", "down right")]
    [InlineData(4, "PART_07", "down left delete right")]
    [InlineData(6, "PART_04", "forward turnright forward turnleft forward")]
    [InlineData(9, "PART_03", "wait right up right right down right")]
    [InlineData(11, "PART_08", "forward turnright forward turnleft forward")]
    [InlineData(14, "PART_06", "wait left down down right right down down down right")]
    [InlineData(16, "PART_05", "down IndexPanel(Clone)/3")]
    [InlineData(18, "PART_09", "left up left line2 delete")]
    [InlineData(2, "PART_02", "down right", true)]
    [InlineData(4, "PART_07", "down left delete right", true)]
    [InlineData(6, "PART_04", "forward turnright forward turnleft forward", true)]
    [InlineData(9, "PART_03", "wait right up right right down right", true)]
    [InlineData(11, "PART_08", "forward turnright forward turnleft forward", true)]
    [InlineData(14, "PART_06", "wait left down down right right down down down right", true)]
    [InlineData(16, "PART_05", "down IndexPanel(Clone)/3", true)]
    [InlineData(18, "PART_09", "left up left line2 delete", true)]
    public void TutorialWalksItsStepsToTheLevelsQuestion(int level, string part, string steps, bool afterLevelUp = false)
    {
        // With afterLevelUp the player starts one level lower with every other tutorial seen and
        // solves a full level's questions, so the tutorial appears on level-up rather than at
        // start.
        if (afterLevelUp)
        {
            StartProgramming(level - 1, Tutorials.Where(t => t != part).ToArray());
            for (int i = 0; i < Syranex.Sdk.Interface.QuestionInterface.QuestionsPerLevel; i++)
            {
                EnterSolution();
                Play();
                Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
            }
        }
        else StartProgramming(level);
        Assert.True(Prog.IsTutorial);
        Assert.Equal(part, Prog.CurrentTutorialId.ToString());
        foreach (var step in steps.Split(' '))
        {
            // wait lets three seconds pass, delete removes a console line, line2 selects the
            // second console line, and any other step is a button click.
            if (step == "wait") Engine.RunSeconds(3);
            else if (step == "delete") Host.Tap("SyranexProgrammingCommandPanel.DeleteConsoleLine");
            else if (step == "line2") { Program.Click("Lines/2"); Engine.RunSeconds(0.5f); }
            else Click(step);
        }
        // Running the tutorial's program must show its panel, and stopping it must leave the
        // level's own question: level 9 expects prog-09.
        Play();
        Assert.True(Host.Showing("TutorialPanel"));
        Host.Tap("SyranexProgrammingCommandPanel.StopTutorial");
        Assert.False(Prog.IsTutorial);
        Assert.Equal("prog-" + level.ToString("00"), Prog.CurrentQuestion.subtopicId);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CourseIsCompletedAfterTheLastLevelsQuestions()
    {
        // Level 20 with every tutorial seen; the completion panel must stay hidden until its last
        // question is solved.
        StartProgramming(20, Tutorials);
        for (int i = 0; i < Syranex.Sdk.Interface.QuestionInterface.QuestionsPerLevel; i++)
        {
            Assert.False(Host.Showing("CompletionPanel"));
            EnterSolution();
            Play();
            Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        }
        Assert.True(Host.Showing("CompletionPanel"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void StepBackIsNotAWinAndAWinMidRepeatCostsNoLife()
    {
        StartProgramming(3);
        var moves = Moves();
        // Walking the whole path and then one step back ends off the goal, which must show an
        // error rather than the end panel.
        foreach (var m in moves) Click(m);
        Click(Back(moves[^1]));
        Play();
        Assert.True(ErrorShown);
        Assert.False(Host.Showing("ProgEndPanel"));

        // A new level-17 player in repeat-count style; overshooting the final run by one must
        // still win without an error.
        StartProgramming(17, "PART_05");
        moves = Moves();
        EnterRuns(moves, overshootLast: true);
        Play();
        Assert.True(Host.Showing("ProgEndPanel"));
        Assert.False(ErrorShown);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AStepForwardAfterAStepBackFollowsThePath()
    {
        StartProgramming(1, "PART_01");
        var moves = Moves();
        // A step out and back before walking the path must still end in a win.
        foreach (var m in new[] { moves[0], Back(moves[0]) }.Concat(moves)) Click(m);
        Play();
        Assert.True(Host.Showing("ProgEndPanel"));

        StartProgramming(3);
        moves = Moves();
        // Backing off the goal and stepping onto it again must win and record one correct answer.
        foreach (var m in moves.Append(Back(moves[^1])).Append(moves[^1])) Click(m);
        Play();
        Assert.True(Host.Showing("ProgEndPanel"));
        Assert.Equal(new[] { new AnswerRecordView("prog-03", true) }, Answers);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>A path cell beside an earlier one but its predecessor would let a step skip the path between them.</summary>
    [Fact]
    public void MazePathsNeverRunBesideThemselves()
    {
        StartProgramming(8);
        for (int i = 0; i < 300; i++)
        {
            // Asks for 300 fresh questions directly, without clicking anything, to sample many
            // generated paths.
            var path = Syranex.Sdk.Interface.QuestionInterface.GetInstance().AskQuestion(0, false, false, "en", false).varVals["path"]
                .Split(';').Select(c => c.Split(',')).Select(c => (x: int.Parse(c[0]), y: int.Parse(c[1]))).ToArray();
            // For each pair of cells at least two positions apart, the Manhattan distance must
            // exceed 1; cells (0,0) at position 0 and (0,1) at position 2 would fail.
            for (int a = 0; a < path.Length; a++)
                for (int b = a + 2; b < path.Length; b++)
                    Assert.True(System.Math.Abs(path[a].x - path[b].x) + System.Math.Abs(path[a].y - path[b].y) > 1, string.Join(";", path));
        }
    }

    static int Lines => GameObject.Find("Lines").transform.childCount;

    /// <summary>A line selected when the question is won is not kept for the next one; in index mode the last line selected and deleted leaves no selection behind.</summary>
    [Fact]
    public void ASelectionGoesWithItsLineAndItsQuestion()
    {
        StartProgramming(3);
        EnterSolution();
        // The second line is selected before the winning run; after continuing, one click must
        // give exactly one line, so that selection was not carried over.
        Program.Click("Lines/2");
        Play();
        Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        Click(Moves()[0]);
        Assert.Equal(1, Lines);

        StartProgramming(17, "PART_05");
        foreach (var m in Moves().Take(2)) { Click(m); Click("IndexPanel(Clone)/1"); }
        Program.Click("Lines/2");
        Host.Tap("SyranexProgrammingCommandPanel.DeleteConsoleLine");
        Host.Tap("SyranexProgrammingCommandPanel.DeleteConsoleLine");
        Assert.Equal(0, Lines);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SelectedLineIsDeletedAndATutorialDetourGivesItsQuestionAndLivesBackOnce()
    {
        StartProgramming(3);
        var moves = Moves();
        Click(moves[0]);
        Click(WallMove());
        Click(moves[1]);
        Assert.Equal(3, GameObject.Find("Lines").transform.childCount);
        // Invoking the middle line's button selects it, so the delete must remove only that line
        // and leave two.
        GameObject.Find("Lines").transform.GetChild(1).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Host.Tap("SyranexProgrammingCommandPanel.DeleteConsoleLine");
        Assert.Equal(2, GameObject.Find("Lines").transform.childCount);
        Host.Tap("SyranexProgrammingCommandPanel.RefreshButton");

        // One wall hit costs a life; the tutorial detour shows zero attempts while it plays and
        // restores the one hit afterwards.
        Click(WallMove());
        Play();
        Host.Tap("SyranexProgrammingCommandPanel.CloseErrorPanel");
        Host.Tap("SyranexProgrammingCommandPanel.ShowToturialForSubtopic");
        Assert.True(Prog.IsTutorial);
        Assert.Equal(0, Commands.Attempts);
        Host.Tap("SyranexProgrammingCommandPanel.StopTutorial");
        Assert.Equal("prog-03", Prog.CurrentQuestion.subtopicId);
        Assert.Equal(1, Commands.Attempts);
        // Lives left are counted as LiveHolder children whose image alpha is exactly 1, so two
        // means one life was lost.
        Assert.Equal(2, Prog.QuestionPanel.transform.Find("LiveHolder").Cast<Transform>().Count(h => h.GetComponent<UnityEngine.UI.Image>().color.a == 1));
        EnterSolution();
        Play();
        Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        Assert.Equal(0, Commands.Attempts);

        // The next level's tutorial is followed by that level's question, not the one left for the detour.
        for (int i = 1; i < Syranex.Sdk.Interface.QuestionInterface.QuestionsPerLevel; i++)
        {
            EnterSolution();
            Play();
            Host.Tap("SyranexRewardSystemProg.ContinueQuestions");
        }
        // The loop starts at 1 because one level-3 question was already solved; the level-up must
        // then show PART_07 and lead to prog-04.
        Assert.Equal("PART_07", Prog.CurrentTutorialId.ToString());
        foreach (var step in new[] { "down", "left", "delete", "right" })
            if (step == "delete") Host.Tap("SyranexProgrammingCommandPanel.DeleteConsoleLine"); else Click(step);
        Play();
        Host.Tap("SyranexProgrammingCommandPanel.StopTutorial");
        Assert.Equal("prog-04", Prog.CurrentQuestion.subtopicId);
        Assert.Empty(Engine.Exceptions);
    }
}
