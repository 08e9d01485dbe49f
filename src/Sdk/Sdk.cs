// The maker's SDK, its shared state and the account, player and setup services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Syranex.Core.Entities;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Entities.Topics;
using Syranex.Core.Gender;
using Syranex.Core.Subject;
using Syranex.Sdk.Model.Player;
using SyranexServer;
using UnityEngine;

namespace Syranex.Sdk
{
    /// <summary>
    /// What the client keeps: the server connection, the signed-in user, the players, the current player and the saved
    /// question templates. The first use must be on the main thread (it reads the data folder and PlayerPrefs); after that
    /// the members the game calls from worker threads read only this state.
    /// </summary>
    public static class SdkState
    {
        public const string TutorialTopic = "Tutorials", ProgTopic = "Move The Character", AvatarKey = "skidosavatar_";
        public class Entry { public TopicData Topic; public LevelData Level; public SubtopicData Sub; }

        internal static readonly object Sync = new object();
        static GameServer _server;
        static string _folder;
        static Dictionary<string, Entry> _index = new Dictionary<string, Entry>();
        internal static Curriculum Templates;
        internal static volatile bool TemplatesSaved;
        internal static User User;
        internal static List<PlayerModel> Players = new List<PlayerModel>();
        internal static PlayerModel Player;
        internal static PlayerRecord Progress;
        internal static string GameName;

        /// <summary>The game server; by default kept in Application.persistentDataPath. Setting it (a test's data folder) forgets the signed-in state.</summary>
        public static GameServer Server
        {
            get { Init(); return _server; }
            set { lock (Sync) { _server = value; _folder = null; User = null; Player = null; Progress = null; Players = new List<PlayerModel>(); Templates = null; _index = new Dictionary<string, Entry>(); TemplatesSaved = false; } Init(); }
        }

        static string TemplatesFile => Path.Combine(_folder, "syranex_templates.json");

        internal static void Init()
        {
            lock (Sync)
            {
                if (_folder != null) return;
                _folder = Application.persistentDataPath;
                _server ??= new GameServer(_folder);
                if (File.Exists(TemplatesFile)) UseTemplates(JsonSerializer.Deserialize<Curriculum>(File.ReadAllText(TemplatesFile), Json));
                var userId = PlayerPrefs.GetString("syranex_userId", "");
                if (userId == "") return;
                try { SignedIn(_server.Account(userId), PlayerPrefs.GetString("syranex_playerId", "")); }
                catch (ServerError e) { Debug.LogWarning("Saved user not restored: " + e.Message); }
            }
        }

        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        static void UseTemplates(Curriculum c)
        {
            Templates = c;
            _index = c.topics.SelectMany(t => t.levels.SelectMany(l => l.subtopics.Select(s => new Entry { Topic = t, Level = l, Sub = s }))).ToDictionary(e => e.Sub.id);
            TemplatesSaved = true;
        }

        /// <summary>Downloads the question templates and saves them in the data folder (main thread: writes "syranex_baseSaved").</summary>
        internal static void SaveTemplates()
        {
            Init();
            if (!TemplatesSaved)
            {
                var c = _server.Templates();
                File.WriteAllText(TemplatesFile, JsonSerializer.Serialize(c, Json));
                lock (Sync) UseTemplates(c);
            }
            PlayerPrefs.SetFloat("syranex_baseSaved", 2f);
            PlayerPrefs.Save();
        }

        internal static void ForgetTemplates()
        {
            Init();
            lock (Sync) TemplatesSaved = false;
            if (File.Exists(TemplatesFile)) File.Delete(TemplatesFile);
        }

        public static Entry Find(string subtopicId)
        {
            lock (Sync) return subtopicId != null && _index.TryGetValue(subtopicId, out var e) ? e : null;
        }

        internal static IEnumerable<Entry> Entries() { lock (Sync) return _index.Values.ToList(); }

        public static Entry TutorialSubtopic(string part) => Entries().FirstOrDefault(e => e.Topic.name == TutorialTopic && e.Sub.tutorial == part);

        internal static SubjectType SubjectOf(TopicData t) => SubjectOf(t.subject);
        static SubjectType SubjectOf(string subject) => subject == "prog" ? SubjectType.PROGRAMMING : SubjectType.MATHEMATICS;

        /// <summary>The grade whose levels a maths player sees: its own, or the nearest lower one that has levels.</summary>
        internal static int ShownGrade(int grade) =>
            Entries().Where(e => SubjectOf(e.Topic) == SubjectType.MATHEMATICS && e.Level.grade <= grade).Select(e => e.Level.grade).DefaultIfEmpty(0).Max();

        /// <summary>The first subtopic a player of this grade and subject starts with (programming: its current level's).</summary>
        internal static string StartSubtopic(SubjectType subject, int grade, int progLevel)
        {
            var all = Entries().Where(e => SubjectOf(e.Topic) == subject && e.Topic.name != TutorialTopic).ToList();
            if (subject == SubjectType.PROGRAMMING) return all.FirstOrDefault(e => e.Level.number == progLevel)?.Sub.id ?? all.FirstOrDefault()?.Sub.id;
            var near = ShownGrade(grade);
            return all.FirstOrDefault(e => e.Level.grade == near)?.Sub.id;
        }

        internal static PlayerModel Model(PlayerRecord r) => new PlayerModel
        {
            id = r.id, Nickname = r.nickname, Gender = (GenderType)r.gender, Grade = r.grade,
            Subject = SubjectOf(r.subject), subtopicId = r.subtopicId
        };

        internal static PlayerRecord Record(PlayerModel p) => new PlayerRecord
        {
            id = p.id, nickname = p.Nickname, gender = (int)p.Gender, grade = p.Grade, subject = p.Subject == SubjectType.PROGRAMMING ? "prog" : "math", subtopicId = p.subtopicId
        };

        /// <summary>Makes the account current with its players; the remembered player, else the first, becomes the current one.</summary>
        internal static void SignedIn(Account a, string playerId)
        {
            lock (Sync)
            {
                User = new User { id = a.id, Email = a.email, Guest = a.guest };
                var records = _server.Players(a.id);
                Players = records.Select(Model).ToList();
                var r = records.FirstOrDefault(p => p.id == playerId) ?? records.FirstOrDefault();
                Player = r == null ? null : Model(r);
                Progress = r;
            }
        }

        /// <summary>Keeps the device's user and player in PlayerPrefs (main thread).</summary>
        internal static void Remember()
        {
            PlayerPrefs.SetString("syranex_userId", User?.id ?? "");
            PlayerPrefs.SetInt("syranex_skippedSignup", User != null && User.Guest ? 1 : 0);
            // Accounts made here sign in by email, never through Google Classroom.
            PlayerPrefs.SetInt("syranex_googleClassroomType", 0);
            PlayerPrefs.SetString("syranex_playerId", Player?.id ?? "");
            if (Progress != null) RememberProgress(Progress);
            PlayerPrefs.Save();
        }

        /// <summary>Keeps a player's programming level and the questions seen in it where the game reads them (main thread).</summary>
        internal static void RememberProgress(PlayerRecord p)
        {
            PlayerPrefs.SetInt("syranex_CurrentProgrammingLevel" + p.id, p.progLevel);
            PlayerPrefs.SetInt("syranex_QuestionsSeenInLevel" + p.id, p.progSeen);
            PlayerPrefs.Save();
        }

        /// <summary>Saves a player's programming progress on the server; it becomes the current progress if that player is current.</summary>
        internal static PlayerRecord SaveProgress(string playerId, int level, int seen, string tutorial)
        {
            var saved = Server.SetProgress(playerId, level, seen, tutorial);
            lock (Sync) if (Progress?.id == saved.id) Progress = saved;
            return saved;
        }

        internal static void SetPlayer(PlayerRecord r)
        {
            lock (Sync)
            {
                Progress = r;
                Player = Model(r);
                var i = Players.FindIndex(p => p.id == r.id);
                if (i >= 0) Players[i] = Player; else Players.Add(Player);
            }
            Remember();
        }

        internal static Hashtable Details(Exception e) => new Hashtable { { "error", e.GetType().Name }, { "message", e.Message } };

        /// <summary>Runs a server call: a refusal goes to onInfo (a message for the player), a failure to onError.</summary>
        internal static bool Call(Action work, Action<string> onInfo, Action<string, Hashtable> onError)
        {
            try { work(); return true; }
            catch (ServerError e) { onInfo?.Invoke(e.Message); }
            catch (Exception e) when (e is IOException || e is JsonException || e is InvalidOperationException) { onError?.Invoke(e.Message, Details(e)); }
            return false;
        }
    }
}

namespace Syranex.Sdk.Interface
{
    /// <summary>Gives each service as one instance for the process; safe to call from any thread.</summary>
    public class MonoInterface<T> where T : MonoInterface<T>, new()
    {
        static T _instance;
        static readonly object Lock = new object();

        public static T GetInstance()
        {
            lock (Lock) return _instance ??= new T();
        }
    }

    public class UserInterface : MonoInterface<UserInterface>
    {
        public bool HasUser() { SdkState.Init(); return SdkState.User != null; }

        public bool HasSignedUp() { SdkState.Init(); return SdkState.User != null && !SdkState.User.Guest; }

        public User GetUser() { SdkState.Init(); return SdkState.User; }

        /// <summary>Signs in as this device's guest; onSuccess gets its player count, then its templates are saved.</summary>
        public void SkipSignup(string deviceId, Action<string> onInfo, Action<string, object> onError, Action<int> onSuccess, Action onFinishedDownloadingSubtopics)
        {
            SignIn(() => SdkState.Server.Guest(deviceId), onInfo, onError, onSuccess, onFinishedDownloadingSubtopics);
        }

        /// <summary>alreadyPurchased: a store purchase made before signing in; the server validates no receipt, so nothing is sent.</summary>
        public void Login(string email, string password, string deviceId, bool alreadyPurchased, Action<string> onInfo, Action<string, object> onError,
            Action<int> onSuccess, Action onFinishedDownloadingSubtopics)
        {
            SignIn(() => SdkState.Server.SignIn(email, password), onInfo, onError, onSuccess, onFinishedDownloadingSubtopics);
        }

        void SignIn(Func<Account> account, Action<string> onInfo, Action<string, object> onError, Action<int> onSuccess, Action onFinished)
        {
            if (!SdkState.Call(() => SdkState.SignedIn(account(), PlayerPrefs.GetString("syranex_playerId", "")), onInfo, (m, d) => onError?.Invoke(m, d))) return;
            SdkState.Remember();
            int count = SdkState.Players.Count;
            bool hasPlayer = SdkState.Player != null && count == 1;
            if (hasPlayer) SdkState.SaveTemplates();
            onSuccess?.Invoke(count);
            if (hasPlayer) onFinished?.Invoke();
        }

        public void RegisterNewUser(string email, string password, bool termsAccepted, Action<string> onInfo, Action<string, Hashtable> onError, Action onSuccess)
        {
            if (!SdkState.Call(() => SdkState.SignedIn(SdkState.Server.Register(email, password, termsAccepted), null), onInfo, onError)) return;
            SdkState.Remember();
            onSuccess?.Invoke();
        }

        /// <summary>Gives the current (guest) user an email and password; its players stay.</summary>
        public void SignupUpdate(string email, string password, bool termsAccepted, Action<string> onInfo, Action<string, Hashtable> onError, Action onSuccess)
        {
            var user = SdkState.User;
            if (user == null) { onError?.Invoke("No user to update", new Hashtable { { "email", email } }); return; }
            if (!SdkState.Call(() => SdkState.SignedIn(SdkState.Server.Upgrade(user.id, email, password, termsAccepted), SdkState.Player?.id), onInfo, onError)) return;
            SdkState.Remember();
            onSuccess?.Invoke();
        }

        /// <summary>Coroutine: the server mails a new password; onSuccess gets the message to show.</summary>
        public IEnumerator ResetPassword(string email, Action<string> onInfo, Action<string, Hashtable> onError, Action<string> onSuccess)
        {
            yield return null;
            string message = null;
            if (SdkState.Call(() => message = SdkState.Server.ResetPassword(email), onInfo, onError)) onSuccess?.Invoke(message);
        }

        public void AcceptTerms()
        {
            var user = SdkState.User;
            if (user != null) SdkState.Call(() => SdkState.Server.AcceptTerms(user.id), m => Debug.LogWarning(m), (m, d) => Debug.LogWarning(m));
        }
    }

    public class PlayerInterface : MonoInterface<PlayerInterface>
    {
        public PlayerModel GetPlayer() { lock (SdkState.Sync) return SdkState.Player; }
        public string GetPlayerId() => GetPlayer()?.id;
        public string GetPlayerName() => GetPlayer()?.Nickname ?? "";
        public int GetPlayerGrade() => GetPlayer()?.Grade ?? 0;
        public List<PlayerModel> GetUsersPlayers() { lock (SdkState.Sync) return SdkState.Players.ToList(); }

        /// <summary>The current player's subtopic with its topic and level; null with no player or no saved templates.</summary>
        public Subtopic GetPlayerSubtopic()
        {
            var e = SdkState.Find(GetPlayer()?.subtopicId);
            if (e == null) return null;
            return new Subtopic
            {
                id = e.Sub.id, level = e.Level.number, questionStyle = Syranex.Core.QuestionStyle.Parse(e.Sub.style),
                operation = new TopicName { localisedName = e.Topic.name, englishName = e.Topic.name },
                subtopic = new TopicName { localisedName = e.Sub.name, englishName = e.Sub.name },
            };
        }

        /// <summary>Coroutine: creates a player of the signed-in user and makes it current. The first flag is not used by this SDK.</summary>
        public IEnumerator RegisterPlayer(bool unusedFlag, bool isBoy, bool isGirl, string nickname, int grade, int avatarIndex, string deviceId, string pushToken,
            SubjectType subject, Action<string> onInfo, Action<string, object> onError, Action onSuccess, Action onFinishedDownloadingSubtopics)
        {
            yield return null;
            Save(null, isBoy, isGirl, nickname, grade, avatarIndex, subject, onInfo, onError, onSuccess, onFinishedDownloadingSubtopics);
        }

        /// <summary>Coroutine: saves the current player; avatarIndex -1 keeps the avatar. A new grade or subject starts its first subtopic.</summary>
        public IEnumerator UpdatePlayer(bool isBoy, bool isGirl, string nickname, int grade, int avatarIndex, string deviceId, string pushToken,
            SubjectType subject, Action<string> onInfo, Action<string, object> onError, Action onSuccess, Action onFinishedDownloadingSubtopics)
        {
            yield return null;
            var current = GetPlayer();
            if (current == null) { onError?.Invoke("No player to update", nickname); yield break; }
            Save(current, isBoy, isGirl, nickname, grade, avatarIndex, subject, onInfo, onError, onSuccess, onFinishedDownloadingSubtopics);
        }

        void Save(PlayerModel current, bool isBoy, bool isGirl, string nickname, int grade, int avatarIndex, SubjectType subject,
            Action<string> onInfo, Action<string, object> onError, Action onSuccess, Action onFinished)
        {
            var user = SdkState.User;
            if (user == null) { onError?.Invoke("No user signed in", nickname); return; }
            if (!SdkState.Call(SdkState.SaveTemplates, onInfo, (m, d) => onError?.Invoke(m, d))) return;
            var p = new PlayerModel
            {
                id = current?.id, Nickname = nickname, Grade = grade, Subject = subject,
                Gender = isBoy ? GenderType.male : isGirl ? GenderType.female : 0, subtopicId = current?.subtopicId,
            };
            if (current == null || current.Grade != p.Grade || current.Subject != p.Subject)
                p.subtopicId = SdkState.StartSubtopic(p.Subject, p.Grade, current == null ? 1 : SdkState.Progress?.progLevel ?? 1);
            PlayerRecord saved = null;
            if (!SdkState.Call(() => saved = SdkState.Server.SavePlayer(user.id, SdkState.Record(p)), onInfo, (m, d) => onError?.Invoke(m, d))) return;
            if (avatarIndex >= 0) PlayerPrefs.SetInt(SdkState.AvatarKey + saved.id, avatarIndex);
            SdkState.SetPlayer(saved);
            onSuccess?.Invoke();
            onFinished?.Invoke();
        }

        /// <summary>Coroutine: makes one of the user's players current.</summary>
        public IEnumerator LoginWithPlayer(string playerId, Action<string> onInfo, Action<string, object> onError, Action onLoginWithNewPlayer, Action onFinishedDownloadingSubtopics)
        {
            yield return null;
            var user = SdkState.User;
            PlayerRecord r = null;
            if (!SdkState.Call(() => r = SdkState.Server.Players(user?.id).FirstOrDefault(p => p.id == playerId) ?? throw new ServerError("Player not found"),
                    onInfo, (m, d) => onError?.Invoke(m, d))) yield break;
            SdkState.SetPlayer(r);
            onLoginWithNewPlayer?.Invoke();
            if (SdkState.Call(SdkState.SaveTemplates, onInfo, (m, d) => onError?.Invoke(m, d))) onFinishedDownloadingSubtopics?.Invoke();
        }

        /// <summary>
        /// Coroutine: the player's subtopic changes at once (the game lays out the next question by it), then on the server.
        /// The subject comes from the subtopic itself, so the argument only names the request.
        /// </summary>
        public IEnumerator SetPlayerSubtopic(string subtopicId, string deviceId, string pushToken, SubjectType subject, Action<string> onInfo, Action<string, object> onError)
        {
            var player = GetPlayer();
            var e = SdkState.Find(subtopicId);
            if (player == null || e == null)
            {
                onError?.Invoke("Cannot set subtopic " + subtopicId + " (" + subject + ")", subtopicId);
                yield break;
            }
            lock (SdkState.Sync)
            {
                if (e.Topic.name == SdkState.TutorialTopic && SdkState.Find(player.subtopicId)?.Topic.name != SdkState.TutorialTopic)
                    MonoInterface<QuestionInterface>.GetInstance().TutorialReturn = player.subtopicId;
                player.subtopicId = subtopicId;
            }
            yield return null;
            SdkState.Call(() => SdkState.Server.SetSubtopic(player.id, subtopicId), onInfo, (m, d) => onError?.Invoke(m, d));
        }
    }

    public class SetupInterface : MonoInterface<SetupInterface>
    {
        /// <summary>True once the question templates are downloaded and saved; safe from worker threads.</summary>
        public bool AreQuestionTemplatesSaved() => SdkState.TemplatesSaved;

        /// <summary>Drops the saved templates so the next player login or save downloads them again.</summary>
        public void ResetQuestionTemplatesSaved() => SdkState.ForgetTemplates();

        /// <summary>Downloads the voice-over bundle of a grade to path (the clips' names, one a line), then calls onDownloaded.</summary>
        public IEnumerator DownloadSoundsAssetbundle(int grade, string path, Action<string> onInfo, Action<string, Hashtable> onError, Action onDownloaded)
        {
            yield return null;
            if (SdkState.Call(() => { var clips = SdkState.Server.VoiceOvers(grade); Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllLines(path, clips); }, onInfo, onError))
                onDownloaded?.Invoke();
        }

        /// <summary>
        /// Fetches the game's session rule and the cross-promotion settings (also kept in the crossPromotion* PlayerPrefs),
        /// records the language and counts the play for the review prompt.
        /// </summary>
        public void DownloadSessionSettings(string gameName, string platform, string userId, string languageCode, string arg5, string arg6,
            Action<string> onInfo, Action<string, Hashtable> onError, Action<SessionRule> onSessionRule, Action<Hashtable> onCrossPromotionSettings)
        {
            RuleData rule = null;
            PromoData promo = null;
            if (!SdkState.Call(() => { rule = SdkState.Server.SessionRule(gameName, platform); promo = SdkState.Server.Promotion(languageCode); }, onInfo, onError)) return;
            SdkState.GameName = gameName;
            PlayerPrefs.SetString("SyranexSdkLanguage", languageCode);
            PlayerPrefs.SetInt("crossPromotionActive", promo.active);
            PlayerPrefs.SetInt("crossPromotionDisplayLimit", promo.displayLimit);
            PlayerPrefs.SetInt("crossPromotionSessionInterval", promo.sessionInterval);
            PlayerPrefs.SetString("crossPromotionLink", promo.link);
            PlayerPrefs.SetInt("SyranexTimesPlayed", PlayerPrefs.GetInt("SyranexTimesPlayed", 0) + 1);
            if (!PlayerPrefs.HasKey("SyranexLastPlayLong")) PlayerPrefs.SetString("SyranexLastPlayLong", DateTime.Now.Date.ToFileTimeUtc().ToString());
            PlayerPrefs.Save();
            onSessionRule?.Invoke(new SessionRule { Duration = rule.duration, DailyQuestions = rule.dailyQuestions });
            var text = promo.text.TryGetValue(languageCode ?? "en", out var t) ? t : promo.text["en"];
            onCrossPromotionSettings?.Invoke(new Hashtable { { "imageLink", promo.imageLink }, { "text", text } });
        }
    }
}
