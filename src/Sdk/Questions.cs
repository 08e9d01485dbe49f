// The maker's SDK, the question service: builds questions from the saved templates and records the answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Subject;
using Syranex.Core.TutorialIds;

namespace Syranex.Sdk.Interface
{
    /// <summary>
    /// Question service, one shared instance via MonoInterface: AskQuestion picks a subtopic entry
    /// and Build fills a Question from its template, while AnswerQuestion records results and
    /// advances programming levels.
    /// </summary>
    public class QuestionInterface : MonoInterface<QuestionInterface>
    {
        /// <summary>Correct answers that complete a programming level.</summary>
        public const int QuestionsPerLevel = 3;

        /// <summary>
        /// Raised last in AnswerQuestion with the correct flag, once its checks have passed and the
        /// answer is recorded.
        /// </summary>
        public event Action<bool> FinishedQuestion;
        /// <summary>
        /// Raised only when AnswerQuestion has moved the player to the next programming level and
        /// its subtopic.
        /// </summary>
        event Action _updatedPlayer;
        /// <summary>
        /// AskQuestion can run on worker threads, and System.Random is not thread-safe, so Next and
        /// Shuffle lock on this instance.
        /// </summary>
        readonly System.Random _random = new System.Random();
        /// <summary>
        /// Entry served by the latest AskQuestion; repeatQuestion reuses it only for maths, and
        /// only while the player is still on it.
        /// </summary>
        SdkState.Entry _last;
        /// <summary>
        /// Volatile so FirstTimeTutorial on another thread sees the value the latest AskQuestion
        /// wrote.
        /// </summary>
        volatile bool _firstTime;
        /// <summary>
        /// Set by AskQuestion when it opens a tutorial, and by PlayerInterface.SetPlayerSubtopic
        /// when a player leaves a non-tutorial subtopic for a tutorial.
        /// </summary>
        internal string TutorialReturn;

        /// <summary>handler runs when the SDK has changed the player (a programming level passed).</summary>
        public void AddUpdatedPlayerEvent(Action handler) => _updatedPlayer += handler;

        public void RemoveUpdatedPlayerEvent(Action handler) => _updatedPlayer -= handler;

        /// <summary>
        /// A null or unknown id makes Find return null, so the comparison gives false.
        /// </summary>
        public bool IsTutorialQuestion(string subtopicId) => SdkState.Find(subtopicId)?.Topic.name == SdkState.TutorialTopic;

        /// <summary>True while the tutorial shown was opened by the player's arrival at its level, false when replayed.</summary>
        public bool FirstTimeTutorial() => _firstTime;

        /// <summary>The subtopic to go back to when a tutorial ends.</summary>
        public string SubtopicIdFromTutorial() =>
            TutorialReturn ?? SdkState.StartSubtopic(SubjectType.PROGRAMMING, 0, SdkState.Progress?.progLevel ?? 1);

        /// <summary>
        /// The first matching entry in index order wins; null when no programming subtopic has that
        /// level number.
        /// </summary>
        public string GetSubtopicIdForProgrammingLevel(int level) =>
            SdkState.Entries().FirstOrDefault(e => e.Topic.name == SdkState.ProgTopic && e.Level.number == level)?.Sub.id;

        /// <summary>The tutorial of the highest level up to this one that has one.</summary>
        public TutorialId GetTutorialIdForTutoButton(int level, SubjectType subject)
        {
            // The stable sort plus LastOrDefault picks the highest qualifying level. For example,
            // at level 7 with tutorials on levels 1 and 4, level 4's is used. The constant applies
            // when none qualifies.
            var tutorial = SdkState.Entries().Where(e => SdkState.SubjectOf(e.Topic) == subject && e.Topic.name != SdkState.TutorialTopic && e.Sub.tutorial != null && e.Level.number <= level)
                .OrderBy(e => e.Level.number).LastOrDefault()?.Sub.tutorial ?? "PART_01";
            // Enum.Parse throws when the stored name is not a TutorialId member.
            return (TutorialId)Enum.Parse(typeof(TutorialId), tutorial);
        }

        /// <summary>
        /// Builds the next question (worker-thread safe). Maths: the player's subtopic, a random subtopic of the grade when
        /// randomTopics, the last subtopic again when repeatQuestion and the player is still on it; the player then follows the
        /// subtopic served. Programming: the player's
        /// level, or its tutorial the first time the level is reached. The template texts are the same in every language.
        /// </summary>
        public Question AskQuestion(int grade, bool randomTopics, bool isTutorial, string language, bool repeatQuestion)
        {
            if (!SdkState.TemplatesSaved) throw new InvalidOperationException("The question templates are not saved yet");
            // The player's fields are copied under one lock so they agree with each other; the
            // rest of the method uses only the copies.
            PlayerModelSnapshot(out var playerId, out var subject, out var subtopicId);
            var current = SdkState.Find(subtopicId);
            SdkState.Entry e;
            if (subject == SubjectType.PROGRAMMING)
            {
                // Cleared on every programming question, so FirstTimeTutorial is true only for the
                // call that opens a tutorial.
                _firstTime = false;
                // A player standing on a tutorial subtopic gets that tutorial again.
                if (current?.Topic.name == SdkState.TutorialTopic) e = current;
                else
                {
                    // If the player is not on a programming level subtopic, the return target is
                    // used: TutorialReturn, else the start subtopic for the saved level (1 without
                    // progress).
                    var level = current?.Topic.name == SdkState.ProgTopic ? current : SdkState.Find(SubtopicIdFromTutorial());
                    var tutorial = level.Sub.tutorial;
                    var progress = SdkState.Progress;
                    // Each tutorial opens once per player, tracked by progress.tutorials; with no
                    // progress loaded, the level is served directly.
                    if (tutorial != null && progress != null && !progress.tutorials.Contains(tutorial))
                    {
                        e = SdkState.TutorialSubtopic(tutorial);
                        _firstTime = true;
                        TutorialReturn = level.Sub.id;
                        // Marks the tutorial seen before it is served. SaveProgress refreshes
                        // SdkState.Progress, so the next call passes this check and serves the
                        // level itself.
                        SdkState.SaveProgress(playerId, progress.progLevel, progress.progSeen, tutorial);
                    }
                    else e = level;
                }
            }
            else if (repeatQuestion && _last != null && _last.Sub.id == subtopicId) e = _last;
            else if (randomTopics || current == null || SdkState.SubjectOf(current.Topic) != subject)
            {
                // Uses the player's grade or the nearest lower grade with maths levels. For
                // example, grade 5 with levels only in grades 3 and 6 uses 3; with none lower it
                // uses 0.
                int top = SdkState.ShownGrade(grade);
                var pool = SdkState.Entries().Where(x => SdkState.SubjectOf(x.Topic) == subject && x.Level.grade == top).ToList();
                if (pool.Count == 0) throw new InvalidOperationException("No subtopics for grade " + grade);
                // Without randomTopics, the first entry in index order of that grade is taken.
                e = randomTopics ? pool[Next(pool.Count)] : pool[0];
            }
            else e = current;
            // Stored for programming too, though only the maths branch reads it.
            _last = e;
            // The player follows the maths subtopic served, as the game reads its answer style from the player's subtopic.
            if (subject != SubjectType.PROGRAMMING) lock (SdkState.Sync) SdkState.Player.subtopicId = e.Sub.id;
            return Build(e);
        }

        /// <summary>
        /// Throws when no player is logged in; this happens before any question state changes.
        /// </summary>
        static void PlayerModelSnapshot(out string id, out SubjectType subject, out string subtopicId)
        {
            lock (SdkState.Sync)
            {
                var p = SdkState.Player ?? throw new InvalidOperationException("No player is logged in");
                id = p.id; subject = p.Subject; subtopicId = p.subtopicId;
            }
        }

        int Next(int max) { lock (_random) return _random.Next(max); }
        /// <summary>
        /// Both bounds are inclusive, so Next(2, 5) yields 2 to 5. A reversed range returns min.
        /// </summary>
        int Next(int min, int max) { lock (_random) return max < min ? min : _random.Next(min, max + 1); }
        /// <summary>
        /// The random sort keys are drawn while ToList runs inside the lock.
        /// </summary>
        List<T> Shuffle<T>(IEnumerable<T> items) { lock (_random) return items.OrderBy(_ => _random.Next()).ToList(); }

        static string Fmt(double v)
        {
            v = Math.Round(v, 2);
            // Rounded to two places, with integers shown without decimals and invariant culture:
            // 3.0 gives "3", 2.456 gives "2.46", 0.5 gives "0.5".
            return v.ToString(v == Math.Floor(v) ? "0" : "0.##", CultureInfo.InvariantCulture);
        }

        Question Build(SdkState.Entry e)
        {
            // A copy, so the subtopic's set overrides never change the shared template that other
            // subtopics use.
            var spec = new Dictionary<string, string>(SdkState.Templates.templates[e.Sub.template]);
            if (e.Sub.set != null) foreach (var kv in e.Sub.set) spec[kv.Key] = kv.Value;
            string Get(string key, string fallback = null) => spec.TryGetValue(key, out var v) ? v : fallback;
            var kind = Get("kind");
            var q = new Question
            {
                subtopicId = e.Sub.id, audio = Get("audio", ""), VHName = Get("vh", ""), tag = Get("tag", e.Topic.name.ToLowerInvariant()),
                operation = Get("operation", e.Topic.name.ToLowerInvariant()), sublevel = int.Parse(Get("sublevel", "0")),
            };
            var text = Get("text", "");
            // For standalone subtopics the template text becomes qText and an intro line takes its
            // place; a maze always keeps its text in text.
            bool standalone = e.Sub.style == "standalone" && kind != "maze";
            q.text = standalone ? Get("intro", "Find the answer") : text;
            q.qText = standalone ? text : "";
            q.sqList.Add(text);
            var vars = new Dictionary<string, double>();
            // Variables are defined left to right, so a later one can use an earlier one; "a..b"
            // draws an integer with both ends truncated and inclusive. For example, "X=2..5;Y=X+1"
            // could give X=4, Y=5.
            foreach (var part in Get("vars", "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var name = part.Substring(0, part.IndexOf('='));
                var rhs = part.Substring(name.Length + 1);
                var range = rhs.Split("..");
                vars[name] = range.Length == 2 ? Next((int)Eval(range[0], vars), (int)Eval(range[1], vars)) : Eval(rhs, vars);
            }
            switch (kind)
            {
                case "mc":
                {
                    var answer = Eval(Get("answer"), vars);
                    // Decoys sit 1 to 6 steps either side of the answer: steps of 1 for whole
                    // answers, 0.1 otherwise.
                    double step = answer == Math.Floor(answer) ? 1 : 0.1;
                    // Negative values and any decoy whose text equals the answer's are dropped.
                    // For answer 4, the candidates are 5,3,6,2,7,1,8,0,9,10.
                    var wrong = Enumerable.Range(1, 6).SelectMany(d => new[] { answer + d * step, answer - d * step }).Where(v => v >= 0).Select(Fmt).Distinct().Where(v => v != Fmt(answer));
                    // Picks options-1 random decoys, adds the answer and shuffles again, so its
                    // position is random. Fewer decoys than needed gives fewer options.
                    var options = Shuffle(Shuffle(wrong).Take(int.Parse(Get("options", "3")) - 1).Append(Fmt(answer)));
                    q.options = options; q.answer.Add(options.IndexOf(Fmt(answer)));
                    break;
                }
                case "choice":
                {
                    // Each choice is an expression evaluated with the variables; the answer is
                    // found by matching its formatted text.
                    var options = Shuffle(Get("choices").Split(';').Select(c => Fmt(Eval(c, vars))));
                    q.options = options; q.answer.Add(options.IndexOf(Fmt(Eval(Get("answer"), vars))));
                    break;
                }
                case "textbox":
                    // A single option holds the expected text, and its index 0 is the answer.
                    q.options.Add(Fmt(Eval(Get("answer"), vars))); q.answer.Add(0); q.inputMethod = "textbox";
                    break;
                case "bar":
                {
                    var range = Get("range").Split("..").Select(int.Parse).ToArray();
                    for (int v = range[0]; v <= range[1]; v++) q.options.Add(v.ToString());
                    // Options list every integer of the range, and the answer is clamped then
                    // offset. For example, range 5..9 with answer 7 gives index 2, and answer 12
                    // clamps to 9, giving index 4.
                    q.answer.Add(Math.Clamp((int)Eval(Get("answer"), vars), range[0], range[1]) - range[0]); q.inputMethod = "bar";
                    break;
                }
                case "symbol": BuildSymbol(q, vars, Get("ops").Split(',')); break;
                case "grid": BuildGrid(q, vars, int.Parse(Get("cells"))); break;
                case "colorgrid": BuildColorGrid(q, Get("gridsize"), Get("mirror"), int.Parse(Get("cells"))); break;
                case "maze": BuildMaze(q, Get); break;
                // A missing kind also ends here, since Get returns null.
                default: throw new InvalidOperationException("Unknown template kind " + kind + " in " + e.Sub.id);
            }
            // Runs after the builders, so the Z set and the Y reset by BuildSymbol reach varVals
            // too.
            foreach (var kv in vars) q.varVals[kv.Key] = Fmt(kv.Value);
            return q;
        }

        /// <summary>Sublevel-1 question: options are operator symbols (0 plus, 1 minus, 4 times); one alone gives Z.</summary>
        void BuildSymbol(Question q, Dictionary<string, double> vars, string[] ops)
        {
            // Codes 0, 1 and 4 add, subtract and multiply; any other code divides.
            double Apply(string op, double x, double y) => op == "0" ? x + y : op == "1" ? x - y : op == "4" ? x * y : x / y;
            var x = vars["X"]; var y = vars["Y"];
            // Keeps operators whose result no other operator shares and is not negative, so Z
            // names one operator. For X=2, Y=2 with ops 0,1,4, the results are 4,0,4, so only
            // minus stays.
            var unique = ops.Where(op => ops.Count(o => Apply(o, x, y) == Apply(op, x, y)) == 1 && Apply(op, x, y) >= 0).ToList();
            // Fallback: Y becomes 1 and the sign rule is dropped. X=2 then gives 3, 1 and 2, all
            // distinct.
            if (unique.Count == 0) { vars["Y"] = y = 1; unique = ops.Where(op => ops.Count(o => Apply(o, x, y) == Apply(op, x, y)) == 1).ToList(); }
            var chosen = unique[Next(unique.Count)];
            vars["Z"] = Apply(chosen, x, y);
            q.options = Shuffle(ops); q.answer.Add(q.options.IndexOf(chosen)); q.sublevel = 1;
        }

        /// <summary>Grid cells are sums "a + b"; the answer is every cell whose sum is X.</summary>
        void BuildGrid(Question q, Dictionary<string, double> vars, int cells)
        {
            int target = (int)vars["X"];
            for (int i = 0; i < cells; i++)
            {
                // Each cell is a right sum with chance 1 in 3, and the last cell is forced right
                // if none was, so at least one answer exists.
                bool right = Next(3) == 0 || (i == cells - 1 && q.answer.Count == 0);
                int a = Next(0, target), b = right ? target - a : Next(0, target);
                // A wrong sum that hits the target by chance is pushed to target+1. For target 5,
                // 2+3 becomes 2+4.
                if (!right && a + b == target) b = target - a + 1;
                if (a + b == target) q.answer.Add(i);
                q.options.Add(a + " + " + b);
            }
        }

        /// <summary>Colour grid: "pattern" lies in the first half, "solution" is its mirror ("c,r;..." with single digits).</summary>
        void BuildColorGrid(Question q, string gridsize, string mirror, int cells)
        {
            // gridsize reads as columns x rows, for example "6x4".
            var size = gridsize.Split('x').Select(int.Parse).ToArray();
            int cols = size[0], rows = size[1];
            bool vertical = mirror == "vertical";
            var pattern = new List<(int c, int r)>();
            // Ends only once the chosen half holds at least cells distinct cells.
            while (pattern.Count < cells)
            {
                // Pattern cells lie in the left columns for a vertical mirror, the top rows
                // otherwise.
                var cell = vertical ? (Next(cols / 2), Next(rows)) : (Next(cols), Next(rows / 2));
                if (!pattern.Contains(cell)) pattern.Add(cell);
            }
            q.varVals["show"] = "1"; q.varVals["mirror"] = mirror; q.varVals["gridsize"] = gridsize;
            q.varVals["pattern"] = Join(pattern);
            // A vertical mirror flips the column and a horizontal one flips the row. With 6
            // columns, column 1 maps to 4.
            q.varVals["solution"] = Join(pattern.Select(p => vertical ? (cols - 1 - p.c, p.r) : (p.c, rows - 1 - p.r)));
        }

        /// <summary>Cells as "column,row;..." (or "x,y;...").</summary>
        static string Join(IEnumerable<(int, int)> cells) => string.Join(";", cells.Select(c => c.Item1 + "," + c.Item2));

        /// <summary>
        /// Ordered so adding 1 or 3 modulo 4 turns a quarter either way; y grows downward, so (0,
        /// -1) is up.
        /// </summary>
        static readonly (int dx, int dy)[] Directions = { (1, 0), (0, -1), (-1, 0), (0, 1) };

        /// <summary>A maze on a 6x6 grid: the "path" cells from start to goal, "cpcoords" the goal, optional "obstaclecoords" beside the path.</summary>
        void BuildMaze(Question q, Func<string, string, string> get)
        {
            const int side = 6;
            List<(int x, int y)> path = null;
            // A template path is used as given, and generation is skipped.
            if (get("path", null) != null)
                path = get("path", null).Split(';').Select(p => p.Split(',')).Select(p => (int.Parse(p[0]), int.Parse(p[1]))).ToList();
            int steps = int.Parse(get("steps", "2")), turns = int.Parse(get("turns", "0"));
            for (int attempt = 0; path == null && attempt < 1000; attempt++)
            {
                // Turns happen at distinct step indices 1 to steps-1; for steps 4 and turns 2, two
                // of 1, 2, 3 are used. With too few indices the count falls short and the attempt
                // is rejected.
                var cuts = Shuffle(Enumerable.Range(1, steps - 1)).Take(turns).OrderBy(c => c).ToList();
                // A random start cell and heading each attempt.
                var candidate = new List<(int x, int y)> { (Next(side), Next(side)) };
                int dir = Next(4);
                for (int s = 0; s < steps; s++)
                {
                    // At a cut the heading turns 90 degrees, left or right at random.
                    if (cuts.Contains(s)) dir = (dir + (Next(2) == 0 ? 1 : 3)) % 4;
                    var last = candidate[candidate.Count - 1];
                    var cell = (x: last.x + Directions[dir].dx, y: last.y + Directions[dir].dy);
                    // A new cell touches no earlier path cell but the one before it, so the path never runs beside itself.
                    if (cell.x < 0 || cell.y < 0 || cell.x >= side || cell.y >= side
                        || candidate.Take(candidate.Count - 1).Any(c => Math.Abs(c.x - cell.x) + Math.Abs(c.y - cell.y) <= 1)) { candidate = null; break; }
                    candidate.Add(cell);
                }
                if (candidate != null && cuts.Count == turns) path = candidate;
            }
            // Thrown after 1000 rejected attempts.
            if (path == null) throw new InvalidOperationException("No maze of " + steps + " steps and " + turns + " turns fits the grid");
            int changes = 0;
            // Turns are counted from the final path, including a given one: each cell whose step
            // differs from the previous step adds one.
            for (int i = 2; i < path.Count; i++)
                if (path[i].x - path[i - 1].x != path[i - 1].x - path[i - 2].x || path[i].y - path[i - 1].y != path[i - 1].y - path[i - 2].y) changes++;
            q.tag = get("tag", "picture");
            q.varVals["typeOfCommands"] = get("commands", "4directions");
            q.varVals["turns"] = changes.ToString();
            q.varVals["path"] = Join(path);
            // The goal is the path's last cell.
            q.varVals["cpcoords"] = Join(path.Skip(path.Count - 1));
            // Obstacle candidates are in-grid orthogonal neighbours of the path that are not on
            // it, deduplicated and shuffled.
            var free = Shuffle(path.SelectMany(c => Directions.Select(d => (x: c.x + d.dx, y: c.y + d.dy)))
                .Where(c => c.x >= 0 && c.y >= 0 && c.x < side && c.y < side && !path.Contains(c)).Distinct());
            int obstacles = int.Parse(get("obstacles", "0"));
            if (obstacles > 0 && free.Count > 0) q.varVals["obstaclecoords"] = Join(free.Take(obstacles));
        }

        /// <summary>Arithmetic on numbers and the template's variables: + - * / ( ) and max(a,b), min(a,b).</summary>
        static double Eval(string expr, Dictionary<string, double> vars)
        {
            int i = 0;
            // Spaces are removed first; a recursive descent then has to consume the whole string,
            // or the expression is rejected.
            var s = expr.Replace(" ", "");
            double value = Sum(s, ref i, vars);
            if (i != s.Length) throw new FormatException("Bad expression " + expr);
            return value;
        }

        static double Sum(string s, ref int i, Dictionary<string, double> vars)
        {
            double v = Product(s, ref i, vars);
            // Left-associative: "8-3-2" gives 3.
            while (i < s.Length && (s[i] == '+' || s[i] == '-')) { char op = s[i++]; double r = Product(s, ref i, vars); v = op == '+' ? v + r : v - r; }
            return v;
        }

        static double Product(string s, ref int i, Dictionary<string, double> vars)
        {
            double v = Atom(s, ref i, vars);
            // Same precedence, left to right: "8/2*3" gives 12.
            while (i < s.Length && (s[i] == '*' || s[i] == '/')) { char op = s[i++]; double r = Atom(s, ref i, vars); v = op == '*' ? v * r : v / r; }
            return v;
        }

        static double Atom(string s, ref int i, Dictionary<string, double> vars)
        {
            // Unary minus applies to the next atom alone: "-2*3" gives -6.
            if (s[i] == '-') { i++; return -Atom(s, ref i, vars); }
            // The increment after Sum steps past the closing bracket.
            if (s[i] == '(') { i++; double v = Sum(s, ref i, vars); i++; return v; }
            int start = i;
            // A number is digits and dots, parsed in invariant culture.
            if (char.IsDigit(s[i])) { while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++; return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture); }
            while (i < s.Length && char.IsLetter(s[i])) i++;
            var name = s.Substring(start, i - start);
            // A name followed by a bracket is a two-argument call: the increments skip the comma
            // and the closing bracket. Every name but max acts as min.
            if (i < s.Length && s[i] == '(')
            {
                i++;
                double a = Sum(s, ref i, vars); i++;
                double b = Sum(s, ref i, vars); i++;
                return name == "max" ? Math.Max(a, b) : Math.Min(a, b);
            }
            // Variable names are matched case-sensitively.
            return vars.TryGetValue(name, out var value) ? value : throw new FormatException("Unknown variable " + name);
        }

        /// <summary>
        /// Records the answer (main thread): on the server, in the statistics and, for programming, in the level progress
        /// ("syranex_CurrentProgrammingLevel"/"syranex_QuestionsSeenInLevel" + player id). Then raises FinishedQuestion.
        /// </summary>
        public void AnswerQuestion(Question question, bool correct, List<int> selectedAnswers, List<float> answerTimes, int attempts)
        {
            var player = MonoInterface<PlayerInterface>.GetInstance().GetPlayer();
            if (player == null || question == null) throw new InvalidOperationException("No player or question to record an answer for");
            // Uses the last recorded answer time, or 0 when there is none.
            float seconds = answerTimes != null && answerTimes.Count > 0 ? answerTimes[answerTimes.Count - 1] : 0f;
            // Saved on the server first; the record it returns is added to the statistics.
            var record = SdkState.Server.RecordAnswer(player.id, question.subtopicId, correct, seconds, attempts);
            MonoInterface<StatisticInterface>.GetInstance().Add(record);
            var entry = SdkState.Find(question.subtopicId);
            var progress = SdkState.Progress;
            // Only correct answers on the level the player is currently at count; replaying an
            // earlier level leaves progress alone.
            if (correct && entry?.Topic.name == SdkState.ProgTopic && progress != null && entry.Level.number == progress.progLevel)
            {
                int level = progress.progLevel, seen = progress.progSeen + 1;
                // For example, level 4 with 2 seen becomes 3 seen, which reaches
                // QuestionsPerLevel, so the player moves to level 5 with 0 seen. At level 20 the
                // count keeps rising.
                if (seen >= QuestionsPerLevel && level < 20) { level++; seen = 0; }
                var saved = SdkState.SaveProgress(player.id, level, seen, null);
                if (level != progress.progLevel)
                {
                    // On a level change the next level's subtopic is set on the server and on the
                    // player, then the updated-player handlers run.
                    var next = GetSubtopicIdForProgrammingLevel(level);
                    SdkState.Server.SetSubtopic(player.id, next);
                    lock (SdkState.Sync) player.subtopicId = next;
                    _updatedPlayer?.Invoke();
                }
                // The saved record is written to PlayerPrefs, so the game reads the server's
                // values.
                SdkState.RememberProgress(saved);
            }
            FinishedQuestion?.Invoke(correct);
        }
    }
}
