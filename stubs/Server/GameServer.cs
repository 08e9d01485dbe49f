// Stands in for the Syranex game server: accounts, players, answers, curriculum, session rules and game lists, in process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SyranexServer
{
    /// <summary>A refusal the server answers with; its message is the text shown to the user.</summary>
    public class ServerError : Exception { public ServerError(string message) : base(message) { } }

    public class Account { public string id, email, salt, hash, deviceId; public bool guest, terms; }
    public class PlayerRecord
    {
        public string id, userId, nickname, subject, subtopicId;
        public int gender, grade, progLevel = 1, progSeen;
        public List<string> tutorials = new List<string>();
    }
    public class AnswerRecord { public string playerId, userId, subtopicId; public bool correct; public float seconds; public int attempts; public DateTime time; }
    public class SessionRecord { public string userId; public int seconds; public bool maxReached; public DateTime time; }
    public class Mail { public string to, text; }

    // Curriculum file: topics with levels and subtopics; each subtopic names a template (a string map) and may override its keys.
    public class Curriculum
    {
        public List<TopicData> topics;
        public Dictionary<string, Dictionary<string, string>> templates;
        public List<RuleData> rules;
        public List<GameData> games;
        public PromoData promotion;
    }
    public class TopicData { public string name, subject; public List<LevelData> levels; }
    public class LevelData { public int number, grade; public List<SubtopicData> subtopics; }
    public class SubtopicData { public string id, name, style, template, tutorial; public Dictionary<string, string> set; }
    public class RuleData { public string game, platform; public int duration, dailyQuestions; }
    public class GameData { public string id, name, link, icon, platform, url; }
    public class PromoData { public int active, displayLimit, sessionInterval; public string link, imageLink; public Dictionary<string, string> text; }
    public class DailyLimit { public int questionsToday, limit, minutesToReset, sessionMinutesToday, sessionLimit; public bool reached, durationReached; }

    public class GameServer
    {
        class Store
        {
            public List<Account> accounts = new List<Account>();
            public List<PlayerRecord> players = new List<PlayerRecord>();
            public List<AnswerRecord> answers = new List<AnswerRecord>();
            public List<SessionRecord> sessions = new List<SessionRecord>();
            public List<Mail> mails = new List<Mail>();
        }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        readonly object _lock = new object();
        readonly string _file;
        readonly Store _store;
        readonly Curriculum _curriculum;

        /// <summary>Opens the server whose data lives in dataFolder; the curriculum is read from curriculum.json beside the assembly.</summary>
        public GameServer(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            _file = Path.Combine(dataFolder, "syranex_server.json");
            _store = File.Exists(_file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_file), Options) : new Store();
            var curriculumFile = Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "Server", "curriculum.json");
            _curriculum = JsonSerializer.Deserialize<Curriculum>(File.ReadAllText(curriculumFile), Options);
        }

        T Locked<T>(Func<T> work, bool save)
        {
            lock (_lock)
            {
                var result = work();
                if (save) File.WriteAllText(_file, JsonSerializer.Serialize(_store, Options));
                // Replies are copies, as over a network: the caller never holds the server's own records.
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(result, Options), Options);
            }
        }

        static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 12);
        static string Hash(string salt, string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));

        static void CheckCredentials(string email, string password)
        {
            email = email ?? "";
            int at = email.IndexOf('@');
            if (at < 1 || email.IndexOf('.', at) < at + 2 || email.EndsWith(".") || email.Contains(" ")) throw new ServerError("Invalid email");
            if (password == null || password.Length < 6) throw new ServerError("Password should be at least 6 characters long");
        }

        Account ByEmail(string email) => _store.accounts.FirstOrDefault(a => !a.guest && string.Equals(a.email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
        Account ById(string userId) => _store.accounts.FirstOrDefault(a => a.id == userId) ?? throw new ServerError("User not found");
        PlayerRecord Player(string playerId) => _store.players.FirstOrDefault(p => p.id == playerId) ?? throw new ServerError("Player not found");

        void SetPassword(Account a, string password) { a.salt = NewId(); a.hash = Hash(a.salt, password); }

        /// <summary>Gives the account an email and password of its own, once they and the terms are accepted.</summary>
        void SignUp(Account a, string email, string password, bool terms)
        {
            CheckCredentials(email, password);
            if (!terms) throw new ServerError("Please accept the terms");
            var other = ByEmail(email);
            if (other != null && other != a) throw new ServerError("Email already in use");
            a.email = email.Trim(); a.guest = false; a.terms = true;
            SetPassword(a, password);
        }

        public Account Register(string email, string password, bool terms) => Locked(() =>
        {
            var a = new Account { id = NewId() };
            SignUp(a, email, password, terms);
            _store.accounts.Add(a);
            return a;
        }, true);

        /// <summary>The guest account of a device, made on its first skip.</summary>
        public Account Guest(string deviceId) => Locked(() =>
        {
            var a = _store.accounts.FirstOrDefault(x => x.guest && x.deviceId == deviceId);
            if (a == null) _store.accounts.Add(a = new Account { id = NewId(), guest = true, deviceId = deviceId });
            return a;
        }, true);

        public Account SignIn(string email, string password) => Locked(() =>
        {
            var a = ByEmail(email) ?? throw new ServerError("Email not found");
            if (a.hash != Hash(a.salt, password ?? "")) throw new ServerError("Password mismatch");
            return a;
        }, false);

        /// <summary>Turns a guest account into a signed-up one, keeping its players.</summary>
        public Account Upgrade(string userId, string email, string password, bool terms) => Locked(() =>
        {
            var a = ById(userId);
            SignUp(a, email, password, terms);
            return a;
        }, true);

        /// <summary>Gives the account a new password and mails it; answers the message to show.</summary>
        public string ResetPassword(string email) => Locked(() =>
        {
            var a = ByEmail(email) ?? throw new ServerError("Email not found");
            var password = NewId().Substring(0, 8);
            SetPassword(a, password);
            _store.mails.Add(new Mail { to = a.email, text = "Your new password is " + password });
            return "Please check your email: a new password was sent to " + a.email;
        }, true);

        public Account Account(string userId) => Locked(() => ById(userId), false);

        public bool AcceptTerms(string userId) => Locked(() => ById(userId).terms = true, true);

        public List<PlayerRecord> Players(string userId) => Locked(() => _store.players.Where(p => p.userId == userId).ToList(), false);

        /// <summary>Creates (id null) or updates a player of the account; nicknames are unique within an account.</summary>
        public PlayerRecord SavePlayer(string userId, PlayerRecord p) => Locked(() =>
        {
            ById(userId);
            if (string.IsNullOrWhiteSpace(p.nickname)) throw new ServerError("Please enter a nickname");
            if (_store.players.Any(o => o.userId == userId && o.id != p.id && string.Equals(o.nickname, p.nickname.Trim(), StringComparison.OrdinalIgnoreCase)))
                throw new ServerError("Player exist");
            var stored = p.id == null ? null : Player(p.id);
            if (stored == null) _store.players.Add(stored = new PlayerRecord { id = NewId(), userId = userId });
            stored.nickname = p.nickname.Trim(); stored.gender = p.gender; stored.grade = p.grade; stored.subject = p.subject;
            stored.subtopicId = p.subtopicId ?? stored.subtopicId;
            return stored;
        }, true);

        public PlayerRecord SetSubtopic(string playerId, string subtopicId) => Locked(() =>
        {
            if (!_curriculum.topics.Any(t => t.levels.Any(l => l.subtopics.Any(s => s.id == subtopicId)))) throw new ServerError("Unknown subtopic " + subtopicId);
            var p = Player(playerId);
            p.subtopicId = subtopicId;
            return p;
        }, true);

        public PlayerRecord SetProgress(string playerId, int level, int seen, string tutorialSeen) => Locked(() =>
        {
            var p = Player(playerId);
            p.progLevel = Math.Clamp(level, 1, 20); p.progSeen = Math.Max(0, seen);
            if (tutorialSeen != null && !p.tutorials.Contains(tutorialSeen)) p.tutorials.Add(tutorialSeen);
            return p;
        }, true);

        /// <summary>The question templates (the curriculum).</summary>
        public Curriculum Templates() => Locked(() => _curriculum, false);

        public AnswerRecord RecordAnswer(string playerId, string subtopicId, bool correct, float seconds, int attempts) => Locked(() =>
        {
            var p = Player(playerId);
            var a = new AnswerRecord { playerId = playerId, userId = p.userId, subtopicId = subtopicId, correct = correct, seconds = seconds, attempts = attempts, time = DateTime.UtcNow };
            _store.answers.Add(a);
            return a;
        }, true);

        /// <summary>The voice-over clips of a grade's questions: each question's audio name, recorded in English ("_en").</summary>
        public List<string> VoiceOvers(int grade) => Locked(() => _curriculum.topics.SelectMany(t => t.levels).Where(l => l.grade == grade).SelectMany(l => l.subtopics)
            .Select(s => s.set != null && s.set.TryGetValue("audio", out var a) ? a : _curriculum.templates.TryGetValue(s.template ?? "", out var t) && t.TryGetValue("audio", out a) ? a : null)
            .Where(a => !string.IsNullOrEmpty(a)).Distinct().Select(a => a + "_en").ToList(), false);

        public List<AnswerRecord> Answers(string playerId) => Locked(() => _store.answers.Where(a => a.playerId == playerId).ToList(), false);

        /// <summary>The answers of all players now in that grade.</summary>
        public List<AnswerRecord> GradeAnswers(int grade) => Locked(() => _store.answers.Where(a => _store.players.Any(p => p.id == a.playerId && p.grade == grade)).ToList(), false);

        RuleData Rule(string game, string platform) =>
            _curriculum.rules.FirstOrDefault(r => r.game == game && r.platform == platform) ?? _curriculum.rules.FirstOrDefault(r => r.game == game) ?? _curriculum.rules.First(r => r.game == "default");

        public RuleData SessionRule(string game, string platform) => Locked(() => Rule(game, platform), false);

        /// <summary>Today's answered questions of the account against the game's daily allowance; the day turns at UTC midnight.</summary>
        public DailyLimit CheckDailyLimit(string userId, string game) => Locked(() =>
        {
            ById(userId);
            var now = DateTime.UtcNow;
            var rule = Rule(game, null);
            var today = _store.answers.Count(a => a.userId == userId && a.time.Date == now.Date);
            var sessions = _store.sessions.Where(x => x.userId == userId && x.time.Date == now.Date).ToList();
            var minutes = sessions.Sum(x => x.seconds) / 60;
            return new DailyLimit
            {
                questionsToday = today, limit = rule.dailyQuestions, reached = today >= rule.dailyQuestions,
                sessionMinutesToday = minutes, sessionLimit = rule.duration, durationReached = sessions.Any(x => x.maxReached) || minutes >= rule.duration,
                minutesToReset = (int)Math.Ceiling((now.Date.AddDays(1) - now).TotalMinutes)
            };
        }, false);

        public int SessionDone(string userId, int seconds, bool maxReached) => Locked(() =>
        {
            ById(userId);
            _store.sessions.Add(new SessionRecord { userId = userId, seconds = seconds, maxReached = maxReached, time = DateTime.UtcNow });
            return _store.sessions.Count(s => s.userId == userId);
        }, true);

        /// <summary>Whether the account (or device) owns the product. The server sells nothing, so it finds none.</summary>
        public bool Subscribed(string productId, string deviceId, string userId, out string message)
        {
            lock (_lock)
            {
                var owner = userId != null ? "account " + ById(userId).id : "device " + deviceId;
                message = "No subscription for " + productId + " on " + owner;
                return false;
            }
        }

        /// <summary>No receipt is validated.</summary>
        public string ValidateReceipt(string receipt, string productId) =>
            string.IsNullOrEmpty(receipt) ? "No receipt was sent for " + productId : "The receipt for " + productId + " could not be validated";

        public PromoData Promotion(string language) => Locked(() => _curriculum.promotion, false);

        /// <summary>The other games to promote: every game of the list but the asking one.</summary>
        public List<GameData> CrossPromotionGames(string game) => Locked(() => _curriculum.games.Where(g => g.id != game && g.platform == null).ToList(), false);

        /// <summary>The home-screen list per platform ("ios", "android").</summary>
        public List<GameData> HomeScreenGames(string platform) => Locked(() => _curriculum.games.Where(g => g.platform == null || g.platform == platform).ToList(), false);
    }
}
