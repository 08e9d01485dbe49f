// The maker's SDK, the statistics service: topics, levels, stars and summaries computed from the recorded answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syranex.Core;
using Syranex.Core.Entities.Statistic;
using Syranex.Core.Subject;
using Syranex.Sdk.Model.Player;
using SyranexServer;
using Answer = (string subtopicId, bool correct, System.DateTime time, double seconds);

namespace Syranex.Sdk.Interface
{
    public class StatisticInterface : MonoInterface<StatisticInterface>
    {
        readonly Dictionary<string, List<AnswerRecord>> _answers = new Dictionary<string, List<AnswerRecord>>();

        /// <summary>Coroutine: fetches the player's recorded answers, which the other members read.</summary>
        public IEnumerator DownloadSubtopicStatistic(PlayerModel player)
        {
            yield return null;
            if (player == null) yield break;
            var answers = SdkState.Server.Answers(player.id);
            lock (_answers) _answers[player.id] = answers;
        }

        internal void Add(AnswerRecord record)
        {
            lock (_answers)
            {
                // A player not read yet gets all its answers, this one included, on the first read.
                if (_answers.TryGetValue(record.playerId, out var list)) list.Add(record);
            }
        }

        List<AnswerRecord> Answers(string playerId)
        {
            lock (_answers)
            {
                if (!_answers.TryGetValue(playerId, out var list)) _answers[playerId] = list = SdkState.Server.Answers(playerId);
                return list.ToList();
            }
        }

        static IEnumerable<SdkState.Entry> Entries(SubjectType subject) =>
            SdkState.Entries().Where(e => SdkState.SubjectOf(e.Topic) == subject);

        static int ProgLevel(PlayerModel player)
        {
            var p = SdkState.Progress;
            return p != null && p.id == player.id ? p.progLevel : 1;
        }

        SubtopicStatistic SubtopicStat(SdkState.Entry e, List<AnswerRecord> answers, bool includeStats)
        {
            var mine = includeStats ? answers.Where(a => a.subtopicId == e.Sub.id).ToList() : new List<AnswerRecord>();
            return new SubtopicStatistic
            {
                Id = e.Sub.id, LocalisedName = e.Sub.name, EnglishName = e.Sub.name, AnswersCount = mine.Count,
                CorrectAnswersPercent = mine.Count == 0 ? 0 : 100.0 * mine.Count(a => a.correct) / mine.Count,
            };
        }

        /// <summary>A subtopic earns stars from 5 answers: 1, 2 from 60 %, 3 from 80 % correct; a level has its weakest subtopic's stars.</summary>
        static int Stars(List<SubtopicStatistic> stats) =>
            stats.Count == 0 ? 0 : stats.Min(s => s.AnswersCount < 5 ? 0 : 1 + (s.CorrectAnswersPercent >= 60 ? 1 : 0) + (s.CorrectAnswersPercent >= 80 ? 1 : 0));

        List<Level> MakeLevels(IEnumerable<SdkState.Entry> entries, PlayerModel player, bool includeStats)
        {
            var answers = includeStats ? Answers(player.id) : new List<AnswerRecord>();
            return entries.GroupBy(e => e.Level).OrderBy(g => g.Key.number).Select(g =>
            {
                var stats = g.Select(e => SubtopicStat(e, answers, includeStats)).ToList();
                return new Level { LevelNumber = g.Key.number, SubtopicStats = stats, Stars = includeStats ? Stars(stats) : 0 };
            }).ToList();
        }

        /// <summary>The topics of the player's subject at its grade; with stats, the levels covered (a star or more; programming: levels passed).</summary>
        public List<Operation> GetOperations(bool includeStats, PlayerModel player)
        {
            if (player == null) return new List<Operation>();
            int grade = SdkState.ShownGrade(player.Grade);
            var topics = Entries(player.Subject).Where(e => player.Subject == SubjectType.PROGRAMMING || e.Level.grade == grade).GroupBy(e => e.Topic);
            return topics.Select(t =>
            {
                bool prog = player.Subject == SubjectType.PROGRAMMING;
                var levels = MakeLevels(t, player, includeStats && !prog);
                return new Operation
                {
                    LocalisedName = t.Key.name, EnglishName = t.Key.name, LevelsTotal = levels.Count,
                    LevelsCovered = !includeStats ? 0 : prog ? (t.Key.name == SdkState.ProgTopic ? ProgLevel(player) - 1 : 0) : levels.Count(l => l.Stars > 0),
                };
            }).ToList();
        }

        /// <summary>
        /// The levels of a topic at the player's grade; programming with levelUnlock: levels 1 to playerLevel. A name that is
        /// no topic (the mystery button) gives the levels of every topic of the grade.
        /// </summary>
        public List<Level> GetLevels(string topicName, PlayerModel player, bool includeStats, bool levelUnlock, int playerLevel)
        {
            if (player == null) return new List<Level>();
            var entries = Entries(player.Subject).Where(e => e.Topic.name != SdkState.TutorialTopic).ToList();
            var topic = entries.Where(e => string.Equals(e.Topic.name, topicName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (topic.Count > 0) entries = topic;
            if (player.Subject == SubjectType.PROGRAMMING)
                entries = entries.Where(e => !levelUnlock || e.Level.number <= Math.Max(1, playerLevel)).ToList();
            else
            {
                int grade = SdkState.ShownGrade(player.Grade);
                entries = entries.Where(e => e.Level.grade == grade).ToList();
            }
            return MakeLevels(entries, player, includeStats);
        }

        static List<LevelRange> Ranges(string topicName, Func<int, bool> gradeWanted) =>
            Entries(SubjectType.MATHEMATICS).Where(e => e.Topic.name == topicName && e.Level.grade >= 0 && gradeWanted(e.Level.grade))
                .GroupBy(e => e.Level.grade).OrderBy(g => g.Key)
                .Select(g => new LevelRange { Grade = g.Key, LevelStart = g.Min(e => e.Level.number), LevelEnd = g.Max(e => e.Level.number) }).ToList();

        /// <summary>The topic's levels in the grades below, one range per grade.</summary>
        public List<LevelRange> GetLowerGradeLevels(int grade, string englishTopicName) => Ranges(englishTopicName, g => g < grade);

        /// <summary>The topic's levels in the grades above; programming (unlockLevel): the levels still locked.</summary>
        public IEnumerable<LevelRange> GetHigherGradeLevels(int grade, string englishTopicName, bool unlockLevel, PlayerModel player)
        {
            if (!unlockLevel) return Ranges(englishTopicName, g => g > grade);
            int last = Entries(SubjectType.PROGRAMMING).Where(e => e.Topic.name == englishTopicName).Select(e => e.Level.number).DefaultIfEmpty(0).Max();
            int level = player == null ? 1 : ProgLevel(player);
            return level < last ? new List<LevelRange> { new LevelRange { Grade = grade, LevelStart = level + 1, LevelEnd = last } } : new List<LevelRange>();
        }

        /// <summary>Brings the player's programming progress up to this level and questions seen (never back).</summary>
        public void MarkAllQuestionsBeforeLevelAsSeen(int level, int questionsSeenInLevel, PlayerModel player)
        {
            if (player == null) return;
            var current = SdkState.Server.Players(SdkState.User?.id).FirstOrDefault(p => p.id == player.id);
            if (current == null) return;
            if (level < current.progLevel || (level == current.progLevel && questionsSeenInLevel <= current.progSeen)) return;
            SdkState.SaveProgress(player.id, level, questionsSeenInLevel, null);
        }

        /// <summary>
        /// The player's summary from its answers: totals, per subject, the last four weeks (Weekly[0] this week), per subtopic and
        /// per question style against all players of the grade, and the weekly, monthly and quarterly progress columns.
        /// </summary>
        public Summary GetSummary(string playerId, int grade) =>
            playerId == null ? null : Summarise(Answers(playerId).Select(a => (a.subtopicId, a.correct, a.time, (double)a.seconds)), grade);

        /// <summary>
        /// A summary from a table of answers (a Google Classroom student's): {"grade": n, "answers": [{"subtopicId", "correct", "time" (ISO date), "seconds"}]}.
        /// With useDefaultGrade and grade 0 the table's grade is used.
        /// </summary>
        public Summary GetSummaryFromHashtable(Hashtable data, int grade, bool useDefaultGrade)
        {
            if (data == null) return null;
            if (useDefaultGrade && grade == 0 && data["grade"] != null) grade = Convert.ToInt32(data["grade"]);
            var answers = (data["answers"] as ArrayList ?? new ArrayList()).OfType<Hashtable>().Select(a =>
                ((string)a["subtopicId"], Convert.ToBoolean(a["correct"]), a["time"] == null ? DateTime.UtcNow : DateTime.Parse((string)a["time"]).ToUniversalTime(),
                 a["seconds"] == null ? 0 : Convert.ToDouble(a["seconds"])));
            return Summarise(answers, grade);
        }

        /// <summary>The graph's question styles: a visual hint within the question (questionvh, vhgrid_*) is Integrated, a question told in words (switched, WordProblem) Language.</summary>
        static string StyleGroup(string subtopicId) => QuestionStyle.Parse(SdkState.Find(subtopicId)?.Sub.style) switch
        {
            QuestionStyle.QuestionStyleType.questionvh or QuestionStyle.QuestionStyleType.vhgrid_multichoice or QuestionStyle.QuestionStyleType.vhgrid_colorgrid => "Integrated",
            QuestionStyle.QuestionStyleType.switched or QuestionStyle.QuestionStyleType.WordProblem => "Language",
            _ => "Standalone",
        };

        static Summary Summarise(IEnumerable<Answer> source, int grade)
        {
            var answers = source.ToList();
            var gradeAnswers = SdkState.Server.GradeAnswers(grade).Select(a => (a.subtopicId, a.correct, a.time, (double)a.seconds)).ToList();
            double Percent(IEnumerable<Answer> list) { var l = list.ToList(); return l.Count == 0 ? 0 : 100.0 * l.Count(a => a.correct) / l.Count; }
            // The player's figures against the grade's, rounded to a tenth as the panel shows them.
            SubtopicSummary Compare(string name, Func<string, bool> wanted)
            {
                List<Answer> mine = answers.Where(a => wanted(a.subtopicId)).ToList(), all = gradeAnswers.Where(a => wanted(a.subtopicId)).ToList();
                return new SubtopicSummary
                {
                    LocalisedName = name, QuestionsAnswered = mine.Count, CorrectAnswersPercent = Math.Round(Percent(mine), 1), GradeAnswersPercent = Math.Round(Percent(all), 1),
                    AverageTime = Math.Round(mine.Select(a => a.seconds).DefaultIfEmpty(0).Average(), 1), GradeAverageTime = Math.Round(all.Select(a => a.seconds).DefaultIfEmpty(0).Average(), 1),
                };
            }
            var summary = new Summary { Grade = grade, QuestionsAnswered = answers.Count, CorrectAnswersPercent = Percent(answers) };
            foreach (var (key, subject) in new[] { ("math", SubjectType.MATHEMATICS), ("prog", SubjectType.PROGRAMMING) })
            {
                var mine = answers.Where(a => SdkState.Find(a.subtopicId) is SdkState.Entry e && SdkState.SubjectOf(e.Topic) == subject).ToList();
                if (mine.Count == 0) continue;
                summary.Subjects[key + "amount"] = mine.Count;
                summary.Subjects[key + "correct"] = (float)Percent(mine);
            }
            summary.Subtopics = answers.Select(a => a.subtopicId).Distinct().Select(id => Compare(SdkState.Find(id)?.Sub.name ?? id, s => s == id)).ToArray();
            summary.QuestionStyles = new[] { "Integrated", "Standalone", "Language" }.Select(n => Compare(n, s => StyleGroup(s) == n)).ToArray();
            // Period k back ends k periods before now; the progress graph has a column from the period of the oldest answer on, 12 at most.
            var now = DateTime.UtcNow;
            DateTime End(int months, int days, int k) => now.AddMonths(-months * k).AddDays(-days * k);
            ASummary[] Periods(int months, int days, int count) => Enumerable.Range(0, count).Select(k =>
            {
                var part = answers.Where(a => a.time <= End(months, days, k) && a.time > End(months, days, k + 1)).ToList();
                return new ASummary { QuestionsAnswered = part.Count, CorrectAnswersPercent = Percent(part) };
            }).ToArray();
            ASummary[] Columns(int months, int days)
            {
                int n = 1;
                while (n < 12 && answers.Any(a => a.time <= End(months, days, n))) n++;
                return Periods(months, days, n).Reverse().ToArray();
            }
            summary.Weekly = Periods(0, 7, 4);
            (summary.Weeks, summary.Months, summary.Quarters) = (Columns(0, 7), Columns(1, 0), Columns(3, 0));
            return summary;
        }
    }
}
