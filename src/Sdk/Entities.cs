// The maker's SDK, entities handed to the game: user, player, question, subtopic, statistics, session rule.
using System.Collections.Generic;
using Syranex.Core.Gender;
using Syranex.Core.Subject;
using Syranex.Core.TutorialIds;

namespace Syranex.Core.Entities
{
    public class User
    {
        public string id;
        public string Email;
        public bool Guest;
    }

    public class SessionRule
    {
        public int Duration;
        public int DailyQuestions;
    }
}

namespace Syranex.Core.Entities.Player { }

namespace Syranex.Sdk.Model.Player
{
    public class PlayerModel
    {
        public string id;
        public string Nickname;
        public GenderType Gender;
        public int Grade;
        public SubjectType Subject;
        public string subtopicId;
    }
}

namespace Syranex.Core.Entities.Topics
{
    public class TopicName
    {
        public string localisedName;
        public string englishName;
    }
}

namespace Syranex.Core.Entities.Questions
{
    using Syranex.Core.Entities.Topics;

    public class Question
    {
        public string subtopicId, tag, audio, operation, VHName, text, qText, inputMethod = "";
        public int sublevel;
        public Dictionary<string, string> varVals = new Dictionary<string, string>();
        public List<string> categoryIdQuestion = new List<string>(), categoryIdVh = new List<string>(), sqList = new List<string>(), options = new List<string>();
        public List<int> answer = new List<int>();
    }

    /// <summary>A subtopic of the curriculum: its topic ("operation"), its own name and its level.</summary>
    public class Subtopic
    {
        public string id;
        public int level;
        public QuestionStyle.QuestionStyleType questionStyle;
        public TopicName operation;
        public TopicName subtopic;
    }

    /// <summary>Maps the programming tutorials to the curriculum's tutorial subtopics.</summary>
    public static class TutorialIds
    {
        public static TutorialId GetTutorialIdBySubtopicId(string subtopicId)
        {
            var s = Syranex.Sdk.SdkState.Find(subtopicId);
            if (s?.Sub.tutorial == null || s.Topic.name != Syranex.Sdk.SdkState.TutorialTopic)
                throw new System.ArgumentException("Not a tutorial subtopic: " + subtopicId);
            return (TutorialId)System.Enum.Parse(typeof(TutorialId), s.Sub.tutorial);
        }

        /// <summary>The subtopic ids are the same in every language.</summary>
        public static string GetSubtopicIdByTutorialId(TutorialId id, string language) =>
            Syranex.Sdk.SdkState.TutorialSubtopic(id.ToString())?.Sub.id ?? throw new System.ArgumentException("No subtopic for " + id + " (" + language + ")");
    }
}

namespace Syranex.Core.Entities.Statistic
{
    public class Operation
    {
        public string LocalisedName, EnglishName;
        public int LevelsTotal, LevelsCovered;
    }

    public class SubtopicStatistic
    {
        public string Id, LocalisedName, EnglishName;
        public int AnswersCount;
        public double CorrectAnswersPercent;
    }

    public class Level
    {
        public int LevelNumber, Stars;
        public List<SubtopicStatistic> SubtopicStats = new List<SubtopicStatistic>();
    }

    public class LevelRange
    {
        public int LevelStart, LevelEnd, Grade;
    }

    public class ASummary
    {
        public double CorrectAnswersPercent;
        public int QuestionsAnswered;
    }

    public class SubtopicSummary : ASummary
    {
        public string LocalisedName;
        public double GradeAnswersPercent, AverageTime, GradeAverageTime;
    }

    /// <summary>
    /// Subjects holds the counts under "mathamount"/"progamount" and the percents correct under "mathcorrect"/"progcorrect"; Weekly[0] is this week.
    /// Subtopics: the answered subtopics; QuestionStyles: "Integrated", "Standalone", "Language"; Weeks/Months/Quarters: the progress columns, oldest first, up to 12.
    /// </summary>
    public class Summary : ASummary
    {
        public int Grade;
        public Dictionary<string, float> Subjects = new Dictionary<string, float>();
        public ASummary[] Weekly = new ASummary[0], Weeks = new ASummary[0], Months = new ASummary[0], Quarters = new ASummary[0];
        public SubtopicSummary[] Subtopics = new SubtopicSummary[0], QuestionStyles = new SubtopicSummary[0];
    }
}
