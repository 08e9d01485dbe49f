/*
 * Drives the statistics screens end to end. One helper signs a guest up as a parent and records
 * answers through the question interface, and another writes a classroom file into the engine's
 * data folder. The tests then read labels, bar heights and graph points. The classroom tests open
 * a class, post an announcement that ends up in the same file, switch the statistics to a student
 * and back to the parent. Each test starts from a new player and ends by asserting that the engine
 * logged no exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Syranex.Sdk.Interface;
using UnityEngine;
using UnityHost;
using Xunit;

public class StatisticsTests
{

    /// <summary>A parent who signed up from the statistics (a guest is asked to) and whose child answered these questions of add-1.</summary>
    public static void SignedUpParent(params bool[] answers)
    {
        Host.NewPlayer();
        Host.Tap("GarteRix.OpenStatistics");
        Assert.True(Host.Showing("UpdateUserPanel"));
        Host.Type("EmailField", "bob@example.com");
        Host.Type("PasswordField", "secret1");
        Host.Tap("SyranexUpdateUser.SignupUser");
        var questions = MonoInterface<QuestionInterface>.GetInstance();
        Host.ChooseSubtopic("add-1");
        foreach (bool correct in answers)
        {
            var question = questions.AskQuestion(0, false, false, "en", false);
            // As in play: the panel holds the next question when this one is answered, and moves on to it.
            SyranexQuestionsBase.Instance.NextQuestion = questions.AskQuestion(0, false, false, "en", false);
            questions.AnswerQuestion(question, correct, new List<int>(), new List<float> { 4f }, 1);
            Engine.RunSeconds(1);
        }
        Host.Tap("SyranexStatistics.BackToMathlab");
        Host.Tap("GarteRix.OpenStatistics");
    }

    /// <summary>
    /// Returns the y values of a graph series' points in plotting order, so index 0 is the series'
    /// first point.
    /// </summary>
    static float[] Points(string series) => Program.Find(series).GetComponent<WMG_Series>().pointValues.ConvertAll(p => p.y).ToArray();

    /// <summary>
    /// Round-trip ISO 8601 text of the current UTC time minus the given days: 0 is now, 1 is a day
    /// earlier.
    /// </summary>
    static string Ago(int days) => DateTime.UtcNow.AddDays(-days).ToString("o");

    /// <summary>The teacher's Google Classroom account: two classes, one with three students, the other empty.</summary>
    static void Classroom() => File.WriteAllText(Path.Combine(Engine.DataPath, "classroom.json"), @"{""courses"": [
        {""id"": ""c1"", ""name"": ""Class 4B"", ""students"": [
            {""id"": ""s1"", ""name"": ""Ann"", ""grade"": 2, ""answers"": [{""subtopicId"": ""mul-1"", ""correct"": true, ""time"": """ + Ago(0) + @"""},
                {""subtopicId"": ""mul-1"", ""correct"": false, ""time"": """ + Ago(1) + @"""}, {""subtopicId"": ""add-5"", ""correct"": true, ""time"": """ + Ago(10) + @"""}]},
            {""id"": ""s2"", ""name"": ""Ben"", ""grade"": 3},
            {""id"": ""s3"", ""name"": ""Cid"", ""answers"": [{""subtopicId"": ""prog-01"", ""correct"": true}]}]},
        {""id"": ""c2"", ""name"": ""Class 5A""}]}");

    [Fact]
    public void ParentSeesTheSummarySubjectsAndWeeksOfTheRecordedAnswers()
    {
        // Three answers, two correct: 2 of 3 shows as 67% in the labels and as 66.7 on the graphs.
        SignedUpParent(true, true, false);

        Assert.True(Host.Showing("StatsPanel"));
        Assert.False(Host.Showing("UpdateUserPanel"));
        Assert.Equal("3", Host.Text("_summaryQuestions"));
        Assert.Equal("67%", Host.Text("_summaryPercent"));
        Assert.Equal("3 Questions", Host.Text("SubjectDistribution0/_numberOfQuestions"));
        // The expected heights 300 and 450 keep the same 2 to 3 ratio as the correct answers to
        // all answers.
        Assert.Equal(450, Program.Find("SubjectDistribution0/_bar").GetComponent<RectTransform>().sizeDelta.y, 1);
        Assert.Equal("67%", Host.Text("SubjectStats0/_percent"));
        Assert.Equal(300, Program.Find("SubjectStats0/_bar").GetComponent<RectTransform>().sizeDelta.y, 1);
        // WeekStats3 holds this week's answers, and a week with none still shows 0% rather than
        // staying blank.
        Assert.Equal("67%", Host.Text("WeekStats3/_percent"));
        Assert.Equal("0%", Host.Text("WeekStats2/_percent"));
        // This week's column, and the standalone questions against all players of grade 0 (Bob alone), each answered in 4 s.
        Assert.Equal(66.7, Points("ProgressGraph/Series")[0], 1);
        Assert.Equal(0, Points("ProgressGraph/Series")[1]);
        // Each style series has three points, and only the middle one carries these answers.
        Assert.Equal(new[] { 0, 66.7f, 0 }, Points("QuestionStyleGraph/Series1"));
        Assert.Equal(new[] { 0, 66.7f, 0 }, Points("QuestionStyleGraph/Series2"));
        Assert.False(Host.Showing("RatingsRow(Clone)"));
        // No ratings row exists until this toggle is clicked.
        Host.Click("GoodToggle");
        Assert.Equal("Add within 10", Host.Text("RatingsRow(Clone)/Panel/Subtopic"));
        Assert.Equal("66.7% / 66.7%", Host.Text("RatingsRow(Clone)/Panel/GradePercentage"));
        Assert.Equal("4s / 4s", Host.Text("RatingsRow(Clone)/Panel/TimeAverage"));
        // Joining the logged exceptions into the message shows them if this assertion fails.
        Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions));
    }

    [Fact]
    public void TeacherOpensAClassAStudentsStatisticsAndPostsAnAnnouncement()
    {
        SignedUpParent(true);
        // Written after sign-up and before the panel opens, the file supplies the classes and
        // students listed there.
        Classroom();
        Host.Tap("SyranexGoogleClassroom.OpenGoogleClassroomPanel", "true");
        Host.Click("Class 4B");
        Assert.True(Host.Showing("s1") && Host.Showing("s2"));

        Host.Tap("SyranexGoogleClassroom.ToogleAnnouncementPanel", "true");
        Host.Type("AnnouncementTitleText", "Homework");
        Host.Type("AnnouncementBodyText", "Ten questions of multiplication");
        Host.Tap("SyranexGoogleClassroom.MakeAnnouncement");
        Assert.Equal("Announcement Posted", Host.Text("AnnouncementStatus"));
        // Posting writes the announcement body back into the classroom file.
        Assert.Contains("Ten questions of multiplication", File.ReadAllText(Path.Combine(Engine.DataPath, "classroom.json")));

        Host.Tap("SyranexGoogleClassroom.ToogleStudentPanel", "true");
        // s1 has mul-1 right today, mul-1 wrong yesterday and add-5 right ten days ago: 3
        // questions, 2 right, 67%, with 1 of 2 this week and 1 of 1 in the week before.
        Host.Click("Ann");
        Assert.False(Host.Showing("ClassRoomPanel"));
        Assert.Equal("3", Host.Text("_summaryQuestions"));
        Assert.Equal("67%", Host.Text("_summaryPercent"));
        Assert.Equal("50%", Host.Text("WeekStats3/_percent"));
        Assert.Equal("100%", Host.Text("WeekStats2/_percent"));
        // Last week's and this week's columns; this month's alone.
        Assert.Equal(new[] { 100f, 50, 0 }, Points("ProgressGraph/Series")[..3]);
        Host.Click("MonthlyToggle");
        Assert.Equal("Monthly", Host.Text("XAxisType"));
        // All three of s1's answers fall in one monthly column: 2 of 3 gives 66.7.
        Assert.Equal(66.7, Points("ProgressGraph/Series")[0], 1);
        Assert.Equal(0, Points("ProgressGraph/Series")[1]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASubjectWithoutAnswersAndAStudentWithoutAnyShowNoQuestions()
    {
        SignedUpParent(true);
        Classroom();
        Host.Tap("SyranexGoogleClassroom.OpenGoogleClassroomPanel", "true");
        Host.Click("Class 4B");
        Host.Click("Cid");
        // Choosing a student closes the panel, so it is opened again before each pick.
        Host.Tap("SyranexGoogleClassroom.OpenGoogleClassroomPanel", "true");
        Host.Click("Class 4B");
        Host.Click("Ann");
        // s1 has no answers in the subject at index 1, so that subject shows zero questions and
        // 0%.
        Assert.Equal("0 Questions", Host.Text("SubjectDistribution1/_numberOfQuestions"));
        Assert.Equal("0%", Host.Text("SubjectStats1/_percent"));
        Host.Tap("SyranexGoogleClassroom.OpenGoogleClassroomPanel", "true");
        Host.Click("Class 4B");
        // s2 has a grade but no answers list, and every count reads zero.
        Host.Click("Ben");
        Assert.Equal("0", Host.Text("_summaryQuestions"));
        Assert.Equal("0%", Host.Text("_summaryPercent"));
        Assert.Equal("0 Questions", Host.Text("SubjectDistribution0/_numberOfQuestions"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnEmptyClassSaysSoAnEmptyAnnouncementFailsAndClosingShowsTheParentsOwnStatisticsAgain()
    {
        SignedUpParent(true);
        Classroom();
        Host.Tap("SyranexGoogleClassroom.OpenGoogleClassroomPanel", "true");
        Host.Click("Class 5A");
        // Class 5A has no students key and shows the empty-class text.
        Assert.True(Host.Showing("NoStudentsFoundText"));

        Host.Tap("SyranexGoogleClassroom.ToogleAnnouncementPanel", "true");
        // With no title or body typed, posting fails.
        Host.Tap("SyranexGoogleClassroom.MakeAnnouncement");
        Assert.Equal("Announcement Failed", Host.Text("AnnouncementStatus"));

        Host.Click("Class 4B");
        Host.Click("Ann");
        Assert.Equal("3", Host.Text("_summaryQuestions"));
        Host.Tap("SyranexGoogleClassroom.OpenGoogleClassroomPanel", "true");
        Host.Tap("SyranexGoogleClassroom.CloseGoogleClassroomPanel");
        Assert.False(Host.Showing("ClassRoomPanel"));
        // Closing the panel brings back the parent's own single correct answer, 1 at 100%, in
        // place of the student's 3.
        Assert.Equal("1", Host.Text("_summaryQuestions"));
        Assert.Equal("100%", Host.Text("_summaryPercent"));
        Assert.Empty(Engine.Exceptions);
    }
}
