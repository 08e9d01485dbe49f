/*
 * Answers maths questions through the shop's gold sets, then checks what the question screen shows
 * and what the game server records. NewPlayer makes a grade-5 player, turns random topics off,
 * chooses a subtopic through PlayerInterface and resets the next question so that choice is used,
 * then opens the shop. Ask adds the large set and asserts the first question comes from the chosen
 * subtopic. The tests tap answer widgets and then submit with AnswerQuestionAlternative,
 * AlternativeNext or DoneButtonPressed, and Recorded reads the current player's answers from the
 * server.
 */
using System.Linq;
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using Xunit;

public class MathsTests
{
    static SyranexQuestionsBase Questions => SyranexQuestionsBase.Instance;

    /// <summary>A fresh grade-5 player whose chosen subtopic is this one (as the Mathlab's subtopic toggle sets it) opens the shop.</summary>
    static void NewPlayer(string subtopicId)
    {
        // NewPlayer(5) taps IncreaseGrade five times; without ResetNextQuestion the chosen
        // subtopic might not be the one the next question is drawn from.
        Host.NewPlayer(5);
        SyranexQuestionsBase.RandomTopics = false;
        Host.ChooseSubtopic(subtopicId);
        Questions.ResetNextQuestion();
        Host.Tap("SyranexShop.OpenShop");
    }

    /// <summary>The large set of the shop: its first question of the subtopic is shown.</summary>
    static void Ask(string subtopicId)
    {
        NewPlayer(subtopicId);
        Host.Tap("SyranexShop.GoldLarge");
        Engine.RunSeconds(2);
        // Two extra seconds let the set's first question appear before it is checked.
        Assert.True(Questions.AreQuestionsShowing());
        Assert.Equal(subtopicId, Questions.CurrentQuestion.subtopicId);
    }

    static System.Collections.Generic.List<SyranexServer.AnswerRecord> Recorded() =>
        SdkState.Server.Answers(MonoInterface<PlayerInterface>.GetInstance().GetPlayer().id);

    static void Choose(int option)
    {
        // Button names combine the option count with a one-based index: choosing option 1 of 3
        // taps "AnswerButton3_2".
        Host.Tap("SyranexQuestionsMath.MultipleChoiceButtonPressed", "AnswerButton" + Questions.CurrentQuestion.options.Count + "_" + (option + 1));
        Host.Tap("SyranexQuestionsMath.AnswerQuestionAlternative");
    }

    /// <summary>
    /// Reads the sprite name from the button's Image child, where the right or wrong mark is shown.
    /// </summary>
    static string Sprite(string button) => Program.Find(button + "/Image").GetComponent<Image>().sprite.name;

    [Fact]
    public void RightChoiceOfThreeIsRecordedAndTheNextQuestionFollows()
    {
        Ask("add-1");
        var first = Questions.CurrentQuestion;
        Assert.Equal(first.varVals["X"] + " + " + first.varVals["Y"] + " = ?", Host.Text("QText"));
        Assert.Equal(first.options[1], Host.Text("AnswerButton3_2/Text"));
        // answer[0] holds the index of the right option, which Choose turns into the button name.
        Choose(first.answer[0]);
        Engine.RunSeconds(2);
        // Single also proves that exactly one answer was recorded.
        Assert.True(Recorded().Single().correct);
        Assert.NotSame(first, Questions.CurrentQuestion);
        Assert.True(Questions.AreQuestionsShowing());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WrongChoiceOfTwoShowsTheRightOneThenASimilarQuestionFollows()
    {
        Ask("num-2");
        var q = Questions.CurrentQuestion;
        // With two options, 1 - answer[0] is always the wrong index: for a right index of 0 it
        // picks 1, so "AnswerButton2_2" is marked wrong and "AnswerButton2_1" right.
        Choose(1 - q.answer[0]);
        Assert.Equal("Tap the greater number", Host.Text("QText")); // no "?" for the choice to fill in
        Assert.Contains("multipleChoiceWrong", Sprite("AnswerButton2_" + (2 - q.answer[0])));
        Assert.Contains("multipleChoiceCorrect", Sprite("AnswerButton2_" + (q.answer[0] + 1)));
        // A wrong answer is not recorded until AlternativeNext moves on, so nothing has been
        // recorded at this point.
        Assert.Empty(Recorded());
        Host.Tap("SyranexQuestionsMath.AlternativeNext");
        Engine.RunSeconds(2);
        Assert.False(Recorded().Single().correct);
        Assert.NotSame(q, Questions.CurrentQuestion);
        // The question after a wrong answer comes from the same subtopic.
        Assert.Equal("num-2", Questions.CurrentQuestion.subtopicId);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASubtopicChosenAfterAWrongAnswerIsAskedInsteadOfTheRepeat()
    {
        NewPlayer("add-3");
        Host.Tap("SyranexShop.GoldSmall");
        // A lone 0 on the keypad is submitted and then moved past; the set is then cancelled, and
        // add-4 is chosen and reset before the next small set.
        Host.Tap("SyranexQuestionsMath.GetIndexValue", "IndexPanel/Number0");
        Host.Tap("SyranexQuestionsMath.AnswerQuestionAlternative");
        Host.Tap("SyranexQuestionsMath.AlternativeNext");
        Engine.RunSeconds(2);
        Host.Tap("SyranexQuestionsMath.CancelButtonPressed");
        Host.ChooseSubtopic("add-4");
        Questions.ResetNextQuestion();
        Host.Tap("SyranexShop.GoldSmall");
        Engine.RunSeconds(2);
        Assert.Equal("add-4", Questions.CurrentQuestion.subtopicId);
        Assert.Equal("add-4", MonoInterface<PlayerInterface>.GetInstance().GetPlayer().subtopicId);
    }

    /// <summary>The game reads a question's answer style from the player's subtopic, which follows each mystery question served, also after the load screen.</summary>
    [Fact]
    public void MysteryQuestionsAreEachShownInTheirOwnSubtopicsStyle()
    {
        Host.NewPlayer(1);
        Host.Tap("SyranexHomeGameScreen.ShowMathlabScreen");
        Host.Click("Start Here");
        Host.Tap("SyranexShop.OpenShop");
        // Four large sets are started; each time the player's subtopic, both locally and on the
        // server, has followed the mystery question that was served.
        for (int i = 0; i < 4; i++)
        {
            Host.Tap("SyranexShop.GoldLarge");
            Engine.RunSeconds(2);
            Assert.Equal(Questions.CurrentQuestion.subtopicId, MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().id);
            Assert.Equal(Questions.CurrentQuestion.subtopicId, SdkState.Server.Players(MonoInterface<UserInterface>.GetInstance().GetUser().id)[0].subtopicId); // kept on the server too
            Host.Tap("SyranexQuestionsMath.CancelButtonPressed");
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WrongBarAnswerWalksTheBarToTheRightNumber()
    {
        Ask("num-1");
        var right = Questions.CurrentQuestion.answer[0];
        // Sliding to 5 when the answer is 0, and to 0 otherwise, guarantees a wrong answer, after
        // which the bar is moved to the right number and that number is marked.
        Program.Slide("Bar/Slider", right == 0 ? 5 : 0);
        Host.Tap("SyranexQuestionsMath.AnswerQuestionAlternative");
        Assert.Equal(right, Program.Find("Bar/Slider").GetComponent<Slider>().value);
        Assert.Contains("SliderFieldCorrect", Program.Find("NumbersSmall/" + right).GetComponent<Image>().sprite.name);
        Host.Tap("SyranexQuestionsMath.AlternativeNext");
        Engine.RunSeconds(2);
        Assert.False(Recorded().Single().correct);
        // The marks on both numbers are cleared for the next question.
        Assert.All(new[] { right, right == 0 ? 5 : 0 }, n => Assert.Null(Program.Find("NumbersSmall/" + n).GetComponent<Image>().sprite)); // the next question's marks are plain
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void KeypadAnswerIsTypedIntoTheBoxAndChecked()
    {
        Ask("add-3");
        var answer = Questions.CurrentQuestion.options[0];
        // The answer is options[0] as a string, so each of its characters is tapped as a keypad
        // digit.
        foreach (var digit in answer) Host.Tap("SyranexQuestionsMath.GetIndexValue", "IndexPanel/Number" + digit);
        Assert.Equal(answer, Host.Text("Textbox/InputField"));
        // Program.Tap is used instead of Host.Tap so no second passes, and the correct mark is
        // read before the next question replaces it.
        Program.Tap("SyranexQuestionsMath.AnswerQuestionAlternative", null);
        Assert.Contains("TextFieldCorrect", Program.Find("Textbox/InputField").GetComponent<Image>().sprite.name);
        Engine.RunSeconds(2);
        Assert.True(Recorded().Single().correct);
        Assert.DoesNotContain("TextField", Program.Find("Textbox/InputField").GetComponent<Image>().sprite?.name ?? ""); // the next question's field is plain
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData("add-4")]
    [InlineData("geo-1")]
    public void GridCellsTappedOnTheVisualHintAreChecked(string subtopicId)
    {
        Ask(subtopicId);
        var q = Questions.CurrentQuestion;
        // A "solution" entry lists x,y pairs separated by semicolons, and each pair maps to
        // colorgridCell y*6+x, so "2,1" gives colorgridCell8; without it, the answer indices name
        // gridbuttonsCell objects.
        var cells = q.varVals.TryGetValue("solution", out var solution)
            ? solution.Split(';').Select(c => c.Split(',')).Select(c => "colorgridCell" + (int.Parse(c[1]) * 6 + int.Parse(c[0])))
            : q.answer.Select(i => "gridbuttonsCell" + i);
        foreach (var cell in cells) Program.Click(cell);
        // A second passes before Done, so the recorded time is at least one.
        Engine.RunSeconds(1);
        Host.Tap("SyranexQuestionsMath.DoneButtonPressed");
        Assert.True(Recorded().Single().correct);
        Assert.True(Recorded().Single().seconds >= 1); // the time taken to answer
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>A question text's picture and package placeholders, formatted as the question screen formats them.</summary>
    [Fact]
    public void PicturesAndPackagesInAQuestionTextBecomeTheirSprites()
    {
        Host.NewPlayer(1);
        var q = new Syranex.Core.Entities.Questions.Question();
        q.varVals["X"] = "12";
        // Placeholder indices select from the sprite list: PICTURE0 takes the first name and
        // PACKAGE1 the second, with the X value 12 appended.
        var text = SyranexSpriteManager.FormatQuestionText("Count PICTURE0 in XPACKAGE1", new System.Collections.Generic.List<string> { "circleTwoMedium", "bagLarge" }, q);
        Assert.Contains("name=\"circleTwoMedium1\"", text); // a counted category, not the blank
        Assert.EndsWith(" in <sprite=\"Syranex/EMPTYsmall\" name=\"bagLarge12\">", text); // the letter X alone makes way for the package
    }

    [Fact]
    public void ShopSetKeepsItsProgressAndPaysItsGoldWhenDone()
    {
        float paid = 0;
        // The handler adds up every amount paid and is removed in finally, because the event is
        // static and would otherwise outlive the test.
        SyranexRewardSystem.RewardHandler reward = (id, amount) => paid += amount;
        SyranexRewardSystem.RewardEvent += reward;
        try
        {
            NewPlayer("add-1");
            // One right answer and then cancel pays nothing, but the shop keeps "1/5" (compared in
            // lower case).
            Host.Tap("SyranexShop.GoldSmall");
            Choose(Questions.CurrentQuestion.answer[0]);
            Engine.RunSeconds(2);
            Host.Tap("SyranexQuestionsMath.CancelButtonPressed");
            Assert.False(Questions.AreQuestionsShowing());
            Assert.Equal(0, paid);
            Assert.Equal("1/5 questions", Host.Text("ItemPanel/small/QuestionCountText").ToLowerInvariant());

            Host.Tap("SyranexShop.GoldSmall");
            // Four more right answers, with i running from 1 to 4, complete the five-question set
            // and bring up EndPanel.
            for (int i = 1; i < 5; i++) { Choose(Questions.CurrentQuestion.answer[0]); Engine.RunSeconds(2); }
            Assert.True(Host.Showing("EndPanel"));
            // GiveUp pays 30 in total and resets the small set's stored count to 0.
            Host.Tap("SyranexRewardSystemMath.GiveUp");
            Assert.Equal(30, paid);
            Assert.Equal(0, PlayerPrefs.GetInt("SyranexReward-goldsmall"));
            Assert.Empty(Engine.Exceptions);
        }
        finally { SyranexRewardSystem.RewardEvent -= reward; }
    }
}
