/*
 * Base behaviour for a question screen. It fetches a question on a worker thread, promotes it to
 * the current question and sizes the answer text, while subclasses do the showing, setup and
 * templating. AskQuestion checks free mode and shows a working screen when no question is
 * preloaded or the templates are not saved. It then starts WaitForQuestion, which polls for
 * NextQuestion, flags tutorials and hands off to ShowQuestion. LoadNextQuestion fills NextQuestion
 * from the question service, syncs the player's subtopic, and applies any pending player update.
 * Only the instance stored in Instance subscribes to the finished-question and updated-player
 * events. The entity lists are static and shared by every instance.
 */
using Syranex.Core;
using Syranex.Core.Entities.Player;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Entities.Topics;
using Syranex.Core.Gender;
using Syranex.Core.Subject;
using Syranex.Core.TutorialIds;
using Syranex.Sdk.Interface;
using Syranex.Sdk.Model.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;

public abstract class SyranexQuestionsBase : MonoBehaviour
{
    protected List<float> _questionAnswerTimes = new List<float>();
    /// <summary>
    /// These static lists outlive any single instance and stay filled until ClearAllLists runs.
    /// </summary>
    protected static List<SyranexSettings.QuestionEntity> _questionEntityCharacters = new List<SyranexSettings.QuestionEntity>();
    protected static List<SyranexSettings.QuestionEntity> _questionEntityCharactersHeight = new List<SyranexSettings.QuestionEntity>();
    protected static List<SyranexSettings.QuestionEntity> _questionEntityPowerUps = new List<SyranexSettings.QuestionEntity>();
    protected static List<SyranexSettings.QuestionEntity> _questionEntityObstacles = new List<SyranexSettings.QuestionEntity>();
    protected static List<SyranexSettings.QuestionEntity> _questionEntityObstaclesHeight = new List<SyranexSettings.QuestionEntity>();
    protected static List<SyranexSettings.QuestionEntity> _questionEntityPathways = new List<SyranexSettings.QuestionEntity>();
    protected static List<SyranexSettings.QuestionEntity> _questionEntityLocations = new List<SyranexSettings.QuestionEntity>();
    /// <summary>
    /// Set on the main thread before the worker starts and cleared by the worker. WaitForQuestion
    /// reads it so that it does not start a second load while one runs.
    /// </summary>
    protected bool _questionLoading;
    protected System.Collections.Hashtable _questionHash;
    protected float _questionStartTime;
    /// <summary>
    /// Passed unchanged to the question service on each load.
    /// </summary>
    protected bool _repeatQuestion;
    /// <summary>
    /// Set by the updated-player event and consumed at the end of the next LoadNextQuestion, which
    /// pushes the player data.
    /// </summary>
    private bool _updatedPlayer;

    /// <summary>
    /// The setter is protected, so assigning it is left to subclasses. Start and OnDestroy compare
    /// against it.
    /// </summary>
    public static SyranexQuestionsBase Instance { get; protected set; }

    public static bool RandomTopics { get; set; }

    public Question CurrentQuestion { get; protected set; }
    public Question NextQuestion { get; set; }
    public Question PreviousQuestion { get; set; }
    public bool IsTutorial { get; set; }
    public bool WaitForQuestionPanelReset { get; set; }

    public TutorialId CurrentTutorialId { get; set; }

    public SyranexVisualHintCreator VisualHintCreator { get; private set; }
    public GameObject QuestionPanel { get; private set; }

    protected virtual void Awake()
    {
        VisualHintCreator = GetComponent<SyranexVisualHintCreator>();
        // A child named QuestionPanel is required. AreQuestionsShowing reads its active state.
        QuestionPanel = transform.Find("QuestionPanel").gameObject;
    }

    protected virtual void Start()
    {
        // Instance must already be this object when Start runs, or the handlers are never
        // attached. Duplicate instances stay unsubscribed.
        if (Instance != this) return;
        MonoInterface<QuestionInterface>.GetInstance().FinishedQuestion += ResetPanel;
        MonoInterface<QuestionInterface>.GetInstance().AddUpdatedPlayerEvent(UpdatedPlayer);
    }

    private void OnDestroy()
    {
        // Mirrors Start, so only the subscribed instance unsubscribes and clears Instance.
        if (Instance != this) return;
        Instance = null;
        MonoInterface<QuestionInterface>.GetInstance().FinishedQuestion -= ResetPanel;
        MonoInterface<QuestionInterface>.GetInstance().RemoveUpdatedPlayerEvent(UpdatedPlayer);
    }

    /// <summary>
    /// The default only waits one frame. ResetPanel starts it whenever a question finishes, and
    /// subclasses override it to reset their panel.
    /// </summary>
    protected virtual IEnumerator Reset()
    {
        yield return null;
    }

    public virtual void AskQuestion()
    {
        // When free mode says the user does not answer, no question is asked and nothing is shown.
        if (!SyranexFreeMode.Instance.UserAnswersQuestion())
        {
            return;
        }
        var showLoadScreen = false;
        // When this condition is false, a preloaded question exists, so WaitForQuestion skips
        // polling and uses it directly.
        if (NextQuestion == null || !MonoInterface<SetupInterface>.GetInstance().AreQuestionTemplatesSaved())
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            showLoadScreen = true;
        }
        StartCoroutine(WaitForQuestion(showLoadScreen));
    }

    protected IEnumerator WaitForQuestion(bool showLoadScreen)
    {
        if (showLoadScreen)
        {
            yield return new WaitForSeconds(0.1f);

            // Polls every 0.1 s and restarts a load whenever none is running, so a load that ended
            // without a question is retried.
            while (NextQuestion == null)
            {
                if (!_questionLoading)
                {
                    StartCoroutine(LoadNextQuestion());
                }
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (MonoInterface<QuestionInterface>.GetInstance().IsTutorialQuestion(NextQuestion.subtopicId))
        {
            CurrentTutorialId = TutorialIds.GetTutorialIdBySubtopicId(NextQuestion.subtopicId);
            IsTutorial = true;
            // Set only for tutorial questions. Nothing in this class clears it.
            WaitForQuestionPanelReset = true;
        }
        else
        {
            IsTutorial = false;
        }
        // The preloaded question is moved to CurrentQuestion and the slot is cleared, so the next
        // load fetches a new one.
        CurrentQuestion = NextQuestion;
        NextQuestion = null;
        StartCoroutine(ShowQuestion(showLoadScreen));
    }

    public IEnumerator LoadNextQuestion()
    {
        // Captured before loading so that the subtopic of the returned question can be compared
        // with it afterwards.
        var subtopicId = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().subtopicId;
        var lang = SyranexLocalisation.Instance.GetLanguage();
        Thread t = null;
        Question question = null;
        // After one frame NextQuestion is checked again. If a question is already queued, no
        // thread starts, t stays null, and only the player-update step below runs.
        yield return new WaitForEndOfFrame();
        if (NextQuestion == null)
        {
            _questionLoading = true;
            // Grade and language are read on the main thread and captured by the worker lambda.
            var grade = GarteRix.Instance.GetGrade();
            t = new Thread(() =>
            {
                // A background thread does not keep the process alive at exit.
                Thread.CurrentThread.IsBackground = true;

                try
                {
                    // Blocks only the worker, checking every second until the question templates
                    // are saved.
                    while (!MonoInterface<SetupInterface>.GetInstance().AreQuestionTemplatesSaved())
                    {
                        Thread.Sleep(1000);
                    }
                    // The worker thread writes NextQuestion, and the main thread polls it and
                    // _questionLoading. No lock is taken. The question is also kept here, because
                    // a waiting AskQuestion may take NextQuestion before the thread is seen to end.
                    NextQuestion = question = MonoInterface<QuestionInterface>.GetInstance().AskQuestion(grade, RandomTopics, IsTutorial, lang, _repeatQuestion);
                }
                catch (ThreadAbortException ex)
                {
                    Debug.LogError("Question was not loaded  " + ex.Message + " "
                                   + ex.InnerException + " " + ex.StackTrace);
                    // ResetAbort cancels the abort, so the thread goes on to clear
                    // _questionLoading.
                    Thread.ResetAbort();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message + " : " + e.StackTrace);
                }
                // Reached after success or after either caught exception, so the loading flag is
                // cleared in each case.
                _questionLoading = false;
            });
            t.Start();
        }

        if (t != null)
        {
            // Checks the thread once per second instead of calling Join, so the main thread keeps
            // rendering frames.
            while (t.IsAlive)
            {
                yield return new WaitForSeconds(1);
            }

            // When the service returned a question from another subtopic, pending or already shown
            // (not dropped by ResetNextQuestion), the player's stored subtopic is synced to it.
            if (question != null && (question == NextQuestion || question == CurrentQuestion) && !question.subtopicId.Equals(subtopicId))
            {
                StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().SetPlayerSubtopic(question.subtopicId,
                                                        SyranexSetupController.Instance.DeviceId(),
                                                        SyranexSetupController.Instance.PushNotificationToken(),
                                                        GetSubjectType(),
                                                        SyranexErrorHandler.OnSetPlayerSubtopicInfo,
                                                        SyranexErrorHandler.OnSetPlayerSubtopicError));
            }
        }

        // Player data changed by the event is pushed only here, after a load attempt.
        if (_updatedPlayer)
        {
            _updatedPlayer = false;
            var player = MonoInterface<PlayerInterface>.GetInstance().GetPlayer();
            if (player != null)
            {
                // Sends the player's current gender, nickname, grade and subject back through
                // UpdatePlayer, with the setup controller's device id and push token.
                StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().UpdatePlayer(player.Gender == GenderType.male, 
                                                        player.Gender == GenderType.female, player.Nickname, player.Grade,
                                                        -1, SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(),
                                                        player.Subject, SyranexErrorHandler.OnUpdatePlayerFromQuestionsInfo,
                                                        SyranexErrorHandler.OnUpdatePlayerFromQuestionsError, UpdatePlayerSuccess,
                                                        SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics));
            }
        }
    }

    /// <summary>
    /// Success callback given to UpdatePlayer. It does nothing.
    /// </summary>
    public void UpdatePlayerSuccess()
    {
    }

    /// <summary>
    /// Drops the preloaded question, so the next AskQuestion shows the working screen and loads a
    /// fresh one.
    /// </summary>
    public void ResetNextQuestion()
    {
        NextQuestion = null;
    }

    /// <summary>
    /// Gives all answer buttons one shared font size from the longest answer. If any answer is over
    /// 10 characters, has more than one word and has a word longer than 6 characters, each answer
    /// is measured by its longest word; otherwise by its full length. For example, "Mississippi
    /// River" has 17 characters, 2 words and an 11-letter word, so size = (int)(600 / (11 + 5)) =
    /// 37, or 31 on wide resolutions.
    /// </summary>
    protected IEnumerator SetAnswerTextSize(TextMeshProUGUI[] buttonTexts)
    {
        var answerLengths = new int[buttonTexts.Length];
        var hasLargeWord = false;
        // The scan stops at the first answer that meets the long-word test.
        for (var i = 0; i < buttonTexts.Length && !hasLargeWord; i++)
        {
            var words = buttonTexts[i].text.Split(' ');
            var fullLength = buttonTexts[i].text.Length;
            var numberOfWords = words.Length;
            var maxLengthOfAnyWord = 0;
            for (var j = 0; j < words.Length; j++)
            {
                maxLengthOfAnyWord = Mathf.Max(maxLengthOfAnyWord, words[j].Length);
            }

            if (fullLength > 10 && numberOfWords > 1 && maxLengthOfAnyWord > 6)
            {
                hasLargeWord = true;
            }
        }
        for (var i = 0; i < buttonTexts.Length; i++)
        {
            if (hasLargeWord)
            {
                var words = buttonTexts[i].text.Split(' ');
                var maxLengthOfAnyWord = 0;
                for (var j = 0; j < words.Length; j++)
                {
                    maxLengthOfAnyWord = Mathf.Max(maxLengthOfAnyWord, words[j].Length);
                }
                answerLengths[i] = maxLengthOfAnyWord;
            }
            else
            {
                answerLengths[i] = buttonTexts[i].text.Length;
            }
        }
        var max = 600F; 
        if (SyranexSetupController.WideRes)
        {
            max = 500F;
        }
        var size = (int)(max / (Mathf.Max(answerLengths) + 5));
        for (var i = 0; i < buttonTexts.Length; i++)
        {
            buttonTexts[i].fontSize = size;
        }
        // Waits until the end of the frame after the sizes are set, so a caller that yields on
        // this resumes after that point.
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Passed to SetPlayerSubtopic when the player's subtopic is synced.
    /// </summary>
    public abstract SubjectType GetSubjectType();
    protected abstract IEnumerator ShowQuestion(bool showLoadScreen);
    protected abstract void SetupQuestion(Question questionToAnswer);
    protected abstract IEnumerator LoadVisualHintTemplate();

    protected void ClearAllLists()
    {
        _questionEntityCharacters.Clear();
        _questionEntityCharactersHeight.Clear();
        _questionEntityPowerUps.Clear();
        _questionEntityObstacles.Clear();
        _questionEntityLocations.Clear();
        _questionEntityPathways.Clear();
        _questionEntityObstaclesHeight.Clear();
    }

    protected abstract void PrepareTemplate(Question question);

    /// <summary>
    /// The result flag is ignored, and the panel is reset the same way for either outcome.
    /// </summary>
    protected void ResetPanel(bool correct)
    {
        StartCoroutine(Reset());
    }

    public bool AreQuestionsShowing()
    {
        return QuestionPanel.activeSelf;
    }

    /// <summary>
    /// Handler for the updated-player event. It only raises the flag that LoadNextQuestion
    /// consumes.
    /// </summary>
    private void UpdatedPlayer()
    {
        _updatedPlayer = true;
    }
}
