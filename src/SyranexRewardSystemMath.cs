/*
 * Runs the math-question reward flow on top of SyranexRewardSystem. Start caches parts of the end
 * panel, each answer updates the counters, and GoToNextQuestion either asks another question or
 * fills and shows the end panel. GiveUp and ConfirmCancelButton close the flow through
 * AllQuestionsCompleted, which pays the reward and hides the UI. The shouldReward flag connects
 * these steps, so a fixed reward is paid only after the end panel has been built in fixed-reward
 * mode.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Syranex.Sdk.Interface;
using TMPro;

public class SyranexRewardSystemMath : SyranexRewardSystem
{

    private GameObject _endPanel;

    private Image _questionIconImageEndPanel;

    protected TextMeshProUGUI _startTextEndPanel;
    protected TextMeshProUGUI _titleTextEndPanel;
    private Sprite _iconLockOpen;

    private Image _avatarImageEndPanel;

    /// <summary>
    /// Set only in the fixed-reward branch of GoToNextQuestion and cleared when that reward is
    /// paid, so the fixed reward can be paid at most once per showing.
    /// </summary>
    private bool shouldReward;

    private void Awake()
    {
        // A second copy removes only this component, not its GameObject, and keeps the first
        // INSTANCE.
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
        // Runs first because the lookups below start from _rewardPanel. If a named child is
        // missing, Find returns null and the next call throws.
        base.Start();

        _endPanel = _rewardPanel.transform.Find("EndPanel").gameObject;
        _avatarImageEndPanel = _endPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("AvatarImage").GetComponent<Image>();

        _questionIconImageEndPanel = _endPanel.transform.Find("AvatarPanel").Find("ProgressContainer").Find("Image").GetComponent<Image>();

        _startTextEndPanel = _endPanel.transform.Find("ButtonPanel").Find("StartText").GetComponent<TextMeshProUGUI>();
        _titleTextEndPanel = _endPanel.transform.Find("TitlePanel").Find("Text").GetComponent<TextMeshProUGUI>();

        _iconLockOpen = Resources.Load<Sprite>("Syranex/Images/IconLockOpen");

        LocalisePanel();
    }

    public override void ContinueQuestions()
    {

        _endPanel.SetActive(false);
        SyranexAudioManager.Instance.Play("buttonclick");
        // The end panel is hidden before the next question is shown.
        AskNextQuestion();
    }

    public override void GiveUp()
    {
        SyranexAudioManager.IN_UI = false;

        _startPanel.SetActive(false);
        _endPanel.SetActive(false);

        print("Invoking all questions in Giveup");

        // Giving up still pays out, using the answers that were correct so far.
        AllQuestionsCompleted();

        SyranexAudioManager.Instance.Play("buttonclick");

    }

    public override void AnsweredQuestion(bool correct, bool finished)
    {

        if (correct)
        {
            _rightAnswers++;

            // The lifetime count of correct answers is saved at once, across sessions, separately
            // from the session's _rightAnswers.
            int totalRightAnswers = PlayerPrefs.GetInt("syranex_correctanswers", 0);
            totalRightAnswers++;
            PlayerPrefs.SetInt("syranex_correctanswers", totalRightAnswers);
            PlayerPrefs.Save();
        }
        else { _wrongAnswers++; }

        if (_rightAnswers >= _questionsToAnswer && finished)
        {
            // In single-question mode the win sound plays only if this last answer was right. In
            // other modes reaching the target is enough.
            if (correct || !_singleQuestions)
            {
                SyranexAudioManager.Instance.Play("highscore_win");
            }
        }

        if (correct && _fixedReward)
        {
            // Stores the running count under a key for each reward. AllQuestionsCompleted sets it
            // back to 0 when it pays.
            PlayerPrefs.SetInt("SyranexReward-" + _rewardId, _rightAnswers);
            print(PlayerPrefs.GetInt("SyranexReward-" + _rewardId));
            PlayerPrefs.Save();
        }

        QuestionAnswered(_rewardId, correct);
    }

    public override void GoToNextQuestion()
    {
        // If the right answers is less than the amount of questions user need to answer to get the reward and the questions are not canceled
        if (_rightAnswers < _questionsToAnswer && !_canceledQuestions)
        {
            AskNextQuestion();
        }
        else // We answared right amount of questions or giveup the questions
        {
            // The target has been reached or the player canceled, so the end panel is built.
            var progressContainer = _endPanel.transform.Find("AvatarPanel").Find("ProgressContainer").gameObject;
            var progress = progressContainer.transform.Find("Progress").GetComponent<RectTransform>();
            var progressBackground = progress.transform.GetChild(0).GetComponent<RectTransform>();

            float counterProgress = INSTANCE.GetQuestionCounterProgress();
            // For example, a progress of 0.5 shows "50%".
            progressContainer.transform.Find("ProgressText").GetComponent<Text>().text = counterProgress * 100 + "%";

            if (counterProgress == 0)
            {
                // At 0 the fill image is hidden and its size is left as it was.
                progress.transform.GetChild(0).GetComponent<Image>().enabled = false;
            }
            else
            {
                // The fill width scales the background width, so 0.5 of 400 gives 200.
                progress.GetComponent<RectTransform>().sizeDelta = new Vector2(progressBackground.sizeDelta.x * counterProgress, progressBackground.sizeDelta.y);

                progress.GetComponent<RectMask2D>().enabled = true;

                progress.transform.GetChild(0).GetComponent<Image>().enabled = true;

            }

            // The avatar index is stored for each player id and defaults to 0.
            int avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
            SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _avatarImageEndPanel, SyranexSettings.AvatarPose.Happy);

            // Play audio and change the title text and pic (Lock or +)
            if (_singleQuestions)
            {
                // If we only solved one question, we play 'compulsory' sound and shows lock open icon
                SyranexAudioManager.Instance.Play("compulsory");
                _questionIconImageEndPanel.sprite = _iconLockOpen;
                _titleTextEndPanel.text = SyranexLocalisation.Instance.QuestionFlowTexts["game unlock"];

            }
            else if (_fixedReward)
            {
                // play money...
                SyranexAudioManager.Instance.Play("shop");
                _questionIconImageEndPanel.sprite = ShopIconImage;
                SyranexQuestionsBase.Instance.QuestionPanel.SetActive(false);
                _titleTextEndPanel.text = "+ " + SyranexLocalisation.Instance.QuestionFlowTexts["coins"];

                // Allows the single fixed payout in AllQuestionsCompleted.
                shouldReward = true;
            }
            else
            {
                // play revive
                SyranexAudioManager.Instance.Play("revive");
                _questionIconImageEndPanel.sprite = ReviveIconImage;

                _titleTextEndPanel.text = SyranexLocalisation.Instance.QuestionFlowTexts["amazing"] + "!";
            }

            _endPanel.SetActive(true);
        }
    }

    public void ConfirmCancelButton()
    {
        GiveUp();
        // Runs after GiveUp, which has already paid out and toggled SyranexUI off.
        SyranexQuestionsBase.Instance.QuestionPanel.SetActive(false);

        // Resetting visual hint panels
        SyranexQuestionsBase.Instance.VisualHintCreator.ResetPanel();
    }

    protected override void AllQuestionsCompleted()
    {
        print("Questions are completed");

        // For example, 3 right answers worth 10 each give 30.
        float accumulatedReward = _rightAnswers * _questionCurrencyValue;

        if (_fixedReward)
        {
            // A fixed reward pays only if the end panel was reached in fixed mode. Giving up early
            // in fixed mode pays nothing.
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
            // A reward that is not fixed always pays, even when it is 0.
            GiveReward(_rewardId, accumulatedReward);
        }

        print("QuestionsCompleted toggling SyranexUI");
        SyranexUI.Instance.Toggle(false);
        SyranexAudioManager.PlayMusic = true;
    }

    public override string GetCollectedText(bool largeFont)
    {
        if (largeFont)
        {
            // Only the padding differs between font sizes. For example, 3 × 10 gives "+    30".
            return "+    " + _rightAnswers * _questionCurrencyValue;
        }
        else
        {
            return "+      " + _rightAnswers * _questionCurrencyValue;
        }

    }

    private void LocalisePanel()
    {
        List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
        // Only the avatar's speech-bubble text goes through localisation. The title is set
        // directly in GoToNextQuestion.
        texts.Add(_endPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("TextBubble").Find("Text").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(texts.ToArray(), SyranexLocalisation.LocalisePanelTypes.QuestionFlow, null);
    }
}
