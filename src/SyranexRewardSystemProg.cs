using UnityEngine;
using UnityEngine.UI;
using Syranex;
using Syranex.Core.Entities.Questions;
using Syranex.Sdk.Interface;
using TMPro;

public class SyranexRewardSystemProg : SyranexRewardSystem
{
    // The programming course ends with this level.
    private const int LastProgrammingLevel = 20;

    private GameObject _progEndPanel;
    private GameObject _completionPanel;
    private Button _nextButton;
    private TextMeshProUGUI _titleTextEndPanel;
    private Image _avatarImageEndPanel;

    // The question whose answer was sent; runs after the third lost life report it again.
    private Question _answeredQuestion;
    private bool _lastRunCorrect;
    private bool _levelUp;
    private bool shouldReward;

    /// <summary>
    /// True once the last level's questions are done, as the SDK keeps the level and the questions
    /// seen in it.
    /// </summary>
    public bool CompletedCoding
    {
        get
        {
            string playerId = MonoInterface<PlayerInterface>.GetInstance().GetPlayerId();
            return PlayerPrefs.GetInt("syranex_CurrentProgrammingLevel" + playerId, 1) >= LastProgrammingLevel
                && PlayerPrefs.GetInt("syranex_QuestionsSeenInLevel" + playerId, 0) >= QuestionInterface.QuestionsPerLevel;
        }
    }

    private void Awake()
    {
        // Keeps one live instance; a second copy removes only this component, not its GameObject.
        if (INSTANCE == null)
        {
            INSTANCE = this;
        }
        else
        {
            Debug.LogWarning(GetType().ToString() + " already exists!");
            Destroy(this);
        }
    }

    protected override void Start()
    {
        base.Start();

        _progEndPanel = _rewardPanel.transform.Find("ProgEndPanel").gameObject;
        _completionPanel = _progEndPanel.transform.Find("CompletionPanel").gameObject;
        _titleTextEndPanel = _progEndPanel.transform.Find("TitlePanel").Find("Text").GetComponent<TextMeshProUGUI>();
        _avatarImageEndPanel = _progEndPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("AvatarImage").GetComponent<Image>();
        _nextButton = _progEndPanel.transform.Find("ButtonPanel").Find("NextButton").GetComponent<Button>();
    }

    /// <summary>
    /// The end panel's next button: the question's panels close and the next question follows
    /// through the question panel's reset.
    /// </summary>
    public override void ContinueQuestions()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        ToggleEndPanelButtons(false);
        _progEndPanel.SetActive(false);

        // A lost question can still show its error panel; closing it stops its animations before
        // the maze is taken down.
        if (SyranexQuestionsBase.Instance.QuestionPanel.transform.Find("ErrorPanel").gameObject.activeSelf)
        {
            SyranexProgrammingCommandPanel.INSTANCE.CloseErrorPanel();
        }

        var prog = SyranexQuestionsBase.Instance as SyranexQuestionsProg;
        prog.StartCoroutine(prog.ResetForNextProgQuestion());
    }

    public override void GiveUp()
    {
        SyranexAudioManager.IN_UI = false;

        _startPanel.SetActive(false);
        _progEndPanel.SetActive(false);
        _completionPanel.SetActive(false);

        AllQuestionsCompleted();

        SyranexAudioManager.Instance.Play("buttonclick");
    }

    /// <summary>
    /// The first result of a question is sent to the SDK and counted; every result opens the end
    /// panel.
    /// </summary>
    public override void AnsweredQuestion(bool correct, bool finished)
    {
        var prog = SyranexQuestionsBase.Instance as SyranexQuestionsProg;
        _lastRunCorrect = correct;

        if (prog.CurrentQuestion != _answeredQuestion)
        {
            _answeredQuestion = prog.CurrentQuestion;

            string levelKey = "syranex_CurrentProgrammingLevel" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId();
            int level = PlayerPrefs.GetInt(levelKey, 1);
            prog.AnsweredProgrammingQuestion(correct);
            _levelUp = PlayerPrefs.GetInt(levelKey, 1) > level;

            if (correct)
            {
                _rightAnswers++;

                int totalRightAnswers = PlayerPrefs.GetInt("syranex_correctanswers", 0);
                totalRightAnswers++;
                PlayerPrefs.SetInt("syranex_correctanswers", totalRightAnswers);
                PlayerPrefs.Save();
            }
            else { _wrongAnswers++; }

            if (correct && _fixedReward)
            {
                // The shop set's progress is kept until its reward is paid.
                PlayerPrefs.SetInt("SyranexReward-" + _rewardId, _rightAnswers);
                PlayerPrefs.Save();
            }

            QuestionAnswered(_rewardId, correct);
        }

        if (finished)
        {
            OpenProgEndScreen();
        }
    }

    /// <summary>
    /// Shows the result of the question: code complete or not, a level passed, and the set's
    /// progress.
    /// </summary>
    public void OpenProgEndScreen()
    {
        SyranexAudioManager.Instance.Play(_lastRunCorrect ? "highscore_win" : "answer_wrong");

        if (_levelUp && _lastRunCorrect)
        {
            _titleTextEndPanel.text = SyranexLocalisation.Instance.ProgPanelTexts["LevelUp"];
        }
        else
        {
            _titleTextEndPanel.text = SyranexLocalisation.Instance.ProgPanelTexts[_lastRunCorrect ? "completed" : "failed"];
        }

        var progressContainer = _progEndPanel.transform.Find("AvatarPanel").Find("ProgressContainer");
        var progress = progressContainer.Find("Progress").GetComponent<RectTransform>();
        var progressBackground = progress.transform.GetChild(0).GetComponent<RectTransform>();
        float questionProgress = Mathf.Min(GetQuestionCounterProgress(), 1f);
        progressContainer.Find("ProgressText").GetComponent<Text>().text = questionProgress * 100 + "%";
        progress.sizeDelta = new Vector2(progressBackground.sizeDelta.x * questionProgress, progressBackground.sizeDelta.y);
        progress.transform.GetChild(0).GetComponent<Image>().enabled = questionProgress > 0;

        int avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _avatarImageEndPanel, _lastRunCorrect ? SyranexSettings.AvatarPose.Happy : SyranexSettings.AvatarPose.Normal);

        _completionPanel.SetActive(false);
        _progEndPanel.SetActive(true);
        ToggleEndPanelButtons(true);
    }

    public void ToggleEndPanelButtons(bool enabled)
    {
        _nextButton.interactable = enabled;
    }

    /// <summary>
    /// Asks the next question with full lives until the set is done, then ends the set.
    /// </summary>
    public override void GoToNextQuestion()
    {
        _answeredQuestion = null;

        if (_rightAnswers < _questionsToAnswer && !_canceledQuestions)
        {
            SyranexProgrammingCommandPanel.INSTANCE.StartCoroutine(SyranexProgrammingCommandPanel.INSTANCE.ResetLives());
            AskNextQuestion();
        }
        else
        {
            if (_singleQuestions)
            {
                SyranexAudioManager.Instance.Play("compulsory");
            }
            else if (_fixedReward)
            {
                SyranexAudioManager.Instance.Play("shop");
                shouldReward = true;
            }
            else
            {
                SyranexAudioManager.Instance.Play("revive");
            }

            SyranexQuestionsBase.Instance.QuestionPanel.SetActive(false);
            SyranexQuestionsBase.Instance.VisualHintCreator.ResetPanel();
            AllQuestionsCompleted();
        }
    }

    protected override void AllQuestionsCompleted()
    {
        float accumulatedReward = _rightAnswers * _questionCurrencyValue;

        if (_fixedReward)
        {
            // A shop set pays once, when it was completed; a set given up keeps its progress.
            if (shouldReward)
            {
                shouldReward = false;
                PlayerPrefs.SetInt("SyranexReward-" + _rewardId, 0);
                PlayerPrefs.Save();
                GiveReward(_rewardId, accumulatedReward);
            }
        }
        else
        {
            GiveReward(_rewardId, accumulatedReward);
        }

        SyranexUI.Instance.Toggle(false);
        SyranexAudioManager.PlayMusic = true;
    }

    public override string GetCollectedText(bool largeFont)
    {
        if (largeFont)
        {
            return "+    " + _rightAnswers * _questionCurrencyValue;
        }
        else
        {
            return "+      " + _rightAnswers * _questionCurrencyValue;
        }
    }
}
