/*
 * Runs a question-for-reward flow on a Unity UI panel. A start panel offers the player a batch of
 * questions, and subclasses carry the flow on through the abstract answer, continue, give-up and
 * completion members. Each Start...Questions method resets the shared static counters and mode
 * flags. It then either fills the start panel and waits for StartQuestions, or, for the shop, asks
 * the first question at once through SyranexQuestionsBase.Instance. Counter and progress helpers
 * compare the static right-answer count with _questionsToAnswer, and results go out through the
 * static QuestionAnsweredEvent and RewardEvent. INSTANCE must already point at this component when
 * Start runs, because Start and OnDestroy do nothing for any other instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Events;
using Syranex.Sdk.Interface;
using TMPro;
using Syranex.UI;

    /// <summary>
    /// Abstract base that keeps the flow state and panel references; concrete subclasses supply the
    /// question handling.
    /// </summary>
    public abstract class SyranexRewardSystem : MonoBehaviour
    {
        /// <summary>
        /// Raised by QuestionAnswered with the reward id and whether the answer was correct.
        /// </summary>
        public delegate void QuestionAnsweredHandler(string rewardId, bool correct);
        public static event QuestionAnsweredHandler QuestionAnsweredEvent;

        /// <summary>
        /// Raised by GiveReward with the reward id and the total amount to award.
        /// </summary>
        public delegate void RewardHandler(string rewardId, float totalRewardAmount);
        public static event RewardHandler RewardEvent;

        /// <summary>
        /// Only this class and its subclasses can assign it; Start and OnDestroy compare against it
        /// to decide whether to act.
        /// </summary>
        public static SyranexRewardSystem INSTANCE { get; protected set; }

        /// <summary>
        /// Filled from Resources in Start; the public setters let callers replace an icon
        /// afterwards.
        /// </summary>
        public Sprite CompulsoryIconImage { get; set; }
        public Sprite ReviveIconImage { get; set; }
        public Sprite ShopIconImage { get; set; }

        /// <summary>
        /// Assigned in Start to this component's own GameObject; IsShowing checks it.
        /// </summary>
        protected GameObject _rewardPanel;

        // Start Panel
        protected GameObject _startPanel;
        /// <summary>
        /// These panel references are resolved by child path in Start, so they are null until Start
        /// has run for INSTANCE.
        /// </summary>
        protected GameObject _noButton;
        protected GameObject _yesButton;
        protected GameObject _mathlabButtonOne;
        protected GameObject _mathlabButtonTwo;
        protected TextMeshProUGUI _startText;
        protected TextMeshProUGUI _speechbubbleText;
        protected TextMeshProUGUI _titleText;
        protected Image _avatarImageStartPanel;
        protected Image _questionIconImage;
        protected Image _startTextIconImage;

        // general question settings
        protected static int _questionsToAnswer = 3;
        protected static int _rightAnswers = 0;
        protected static int _wrongAnswers = 0;
        protected static float _questionCurrencyValue = 0;
        /// <summary>
        /// After any Start...Questions call, exactly one of these three mode flags is true: single
        /// for compulsory, revive for revive, fixed for shop.
        /// </summary>
        protected bool _singleQuestions = false;
        protected bool _fixedReward = false;
        protected bool _reviveQuestions = false;
        protected bool _canceledQuestions = false;
        public bool allowQuestionSkip = false;

        /// <summary>
        /// Set by each Start...Questions method and passed on by subclasses when they raise events.
        /// </summary>
        protected string _rewardId;

        /// <summary>
        /// Transform.Find returns null for a missing child, so a renamed object in the panel
        /// hierarchy makes the following .gameObject or GetComponent call throw.
        /// </summary>
        protected virtual void Start()
        {
            if (INSTANCE != this) return;

            _rewardPanel = this.gameObject;
            _startPanel = _rewardPanel.transform.Find("StartPanel").gameObject;
            _noButton = _startPanel.transform.Find("ButtonPanel").Find("NoButton").gameObject;
            _yesButton = _startPanel.transform.Find("ButtonPanel").Find("YesButton").gameObject;
            _startText = _startPanel.transform.Find("ButtonPanel").Find("StartText").GetComponent<TextMeshProUGUI>();
            _titleText = _startPanel.transform.Find("TitlePanel").Find("Text").GetComponent<TextMeshProUGUI>();
            _avatarImageStartPanel = _startPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("AvatarImage").GetComponent<Image>();
            _speechbubbleText = _startPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("TextBubble").Find("Text").GetComponent<TextMeshProUGUI>();
            _questionIconImage = _startPanel.transform.Find("AvatarPanel").Find("ProgressContainer").Find("Image").GetComponent<Image>();

            CompulsoryIconImage = Resources.Load<Sprite>("Syranex/Images/iconLockClosed");
            ReviveIconImage = Resources.Load<Sprite>("Syranex/Images/iconHeart");
            ShopIconImage = Resources.Load<Sprite>("Syranex/Images/iconShop");

            LocalisePanel();
        }

        /// <summary>
        /// Clears INSTANCE only when it points here, so destroying a duplicate leaves the live
        /// instance registered.
        /// </summary>
        void OnDestroy()
        {
            if (INSTANCE != this) return;
            INSTANCE = null;
        }

        /// <summary>
        /// Compulsory mode runs without a connectivity check and shows only the Yes button, so the
        /// player cannot decline. With 3 questions the start text reads "3 " + the plural text + "
        /// = " + the play text.
        /// </summary>
        public void StartCompulsoryQuestions(string rewardId, int numberOfQuestions, float questionCurrencyValue)
        {
            SyranexAudioManager.IN_UI = true;
            _singleQuestions = true;
            _rightAnswers = 0;
            _wrongAnswers = 0;

            _rewardId = rewardId;
            _singleQuestions = true;
            _reviveQuestions = false;
            _fixedReward = false;
            _questionCurrencyValue = questionCurrencyValue;
            _questionsToAnswer = numberOfQuestions;

            _titleText.text = SyranexLocalisation.Instance.QuestionFlowTexts["game unlock"];
            _speechbubbleText.text = SyranexLocalisation.Instance.QuestionFlowTexts["textBubble"] + " " + SyranexLocalisation.Instance.QuestionFlowTexts["play"] + "!";
            _startText.text = _questionsToAnswer + " " + OneOrMoreQuestions(numberOfQuestions) + " = " + SyranexLocalisation.Instance.QuestionFlowTexts["play"];
            _questionIconImage.sprite = CompulsoryIconImage;

            // The avatar index is read from PlayerPrefs under a key built from the current player
            // id, and defaults to 0.
            int indx = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(),0);
            SyranexPlayerCreator.Instance.ShowAvatarWithIndex(indx, _avatarImageStartPanel, SyranexSettings.AvatarPose.Normal);

            _noButton.SetActive(false);
            _yesButton.SetActive(true);

            _startPanel.SetActive(true);
            SyranexUI.Instance.Toggle(true);
        }

        /// <summary>
        /// Everything happens inside the connectivity callback, so when offline the call does
        /// nothing and no panel appears.
        /// </summary>
        public void StartReviveQuestions(string rewardId, float currencyGoal, float currentCurrency, float questionCurrencyValue)
        {
            SyranexDownloadHandler.instance.IsInternetAvailable(isConnected => {
                if (isConnected) {
                    SyranexAudioManager.IN_UI = true;
                    _reviveQuestions = true;
                    _rightAnswers = 0;
                    _wrongAnswers = 0;

                    _rewardId = rewardId;
                    _singleQuestions = false;
                    _reviveQuestions = true;
                    _fixedReward = false;
                    _questionCurrencyValue = questionCurrencyValue;
                    // The target is the currency still missing divided by the per-question value,
                    // rounded up. With a goal of 10, a current value of 4 and a per-question value
                    // of 2.5: 6 / 2.5 = 2.4, which becomes 3 questions.
                    _questionsToAnswer = Mathf.CeilToInt((currencyGoal - currentCurrency) / _questionCurrencyValue);

                    _titleText.text = SyranexLocalisation.Instance.QuestionFlowTexts["revive"];
                    _speechbubbleText.text = SyranexLocalisation.Instance.QuestionFlowTexts["textBubble"] + " " + SyranexLocalisation.Instance.QuestionFlowTexts["revive"] + "!";
                    _startText.text = _questionsToAnswer + " " + OneOrMoreQuestions(_questionsToAnswer) + " = " + SyranexLocalisation.Instance.QuestionFlowTexts["revive"];

                    _questionIconImage.sprite = ReviveIconImage;

                    int indx = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
                    SyranexPlayerCreator.Instance.ShowAvatarWithIndex(indx, _avatarImageStartPanel, SyranexSettings.AvatarPose.Normal);

                    _noButton.SetActive(true);
                    _yesButton.SetActive(true);

                    _startPanel.SetActive(true);
                    SyranexUI.Instance.Toggle(true);
                }
            });

        }


        /// <summary>
        /// The working screen stays up while connectivity is checked and is hidden in both
        /// branches. The shop flow skips the start panel and asks the first question directly.
        /// </summary>
        public void StartShopQuestions(string rewardId, int numberOfQuestions, float rewardValue)
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            SyranexDownloadHandler.instance.IsInternetAvailable(isConnected => {
                if(isConnected)
                {
                    SyranexAudioManager.IN_UI = true;
                    print(PlayerPrefs.GetInt("SyranexReward-" + rewardId).ToString());
                    // Shop progress resumes from the count saved under "SyranexReward-" plus the
                    // reward id, starting at 0 when none is saved. It uses the same key that
                    // GetQuestionsAnswered reads.
                    _rightAnswers = PlayerPrefs.GetInt("SyranexReward-" + rewardId, 0);
                    _wrongAnswers = 0;

                    _rewardId = rewardId;
                    _singleQuestions = false;
                    _reviveQuestions = false;
                    _fixedReward = true;
                    // The reward is spread evenly over the questions; a reward of 30 over 5
                    // questions gives 6 per question, which GetRewardText shows as "+6".
                    _questionCurrencyValue = rewardValue / numberOfQuestions;
                    _questionsToAnswer = numberOfQuestions;

                    int indx = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
                    SyranexPlayerCreator.Instance.ShowAvatarWithIndex(indx, _avatarImageStartPanel, SyranexSettings.AvatarPose.Normal);

                    _noButton.SetActive(true);
                    _yesButton.SetActive(true);

                    SyranexAudioManager.Instance.Play("buttonclick");
                    AskNextQuestion();
                    SyranexUI.Instance.Toggle(true);
                    SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
                }
                else {
                    SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
                }
            });

        }


        /// <summary>
        /// The singular text is used only for exactly 1; every other count, 0 included, gets the
        /// plural text.
        /// </summary>
        string OneOrMoreQuestions(int numberOfQuestions)
        {
            if (numberOfQuestions == 1)
            {
                return SyranexLocalisation.Instance.QuestionFlowTexts["oneQuestion"];
            }

            return SyranexLocalisation.Instance.QuestionFlowTexts["multiQuestions"];
        }

        void SetupYesNoButtons(bool showNoButton)
        {
            GameObject yesNoImage = null;

            // The No and Yes buttons are shown or hidden together.
            if (showNoButton)
            {
                _noButton.SetActive(true);
                _yesButton.SetActive(true);
            }
            else
            {
                _noButton.SetActive(false);
                _yesButton.SetActive(false);
            }

            if (yesNoImage != null)
            {
                if (PlayerPrefs.GetInt("SyranexFirstTimeImage", 0) == 0)
                {
                    yesNoImage.SetActive(true);
                    PlayerPrefs.SetInt("SyranexFirstTimeImage", 1);
                    PlayerPrefs.Save();
                }
                else
                {
                    yesNoImage.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Plays the click sound and sets PlayMusic before handing over to DisableAllowEditPlayer
        /// and ShowMathlabPanel on GarteRix.Instance.
        /// </summary>
        public void GoToMathlab()
        {
            SyranexAudioManager.Instance.Play("buttonclick");
            SyranexAudioManager.PlayMusic = true;
            GarteRix.Instance.DisableAllowEditPlayer();
            GarteRix.Instance.ShowMathlabPanel();
        }

        /// <summary>
        /// Hides the start panel before the first question is asked.
        /// </summary>
        public void StartQuestions()
        {
            _startPanel.SetActive(false);
            SyranexAudioManager.Instance.Play("buttonclick");
            AskNextQuestion();
        }

        /// <summary>
        /// Uses a strict comparison, so 4 right answers against a target of 3 is overflow but
        /// exactly 3 is not. It is always false in compulsory (single) mode.
        /// </summary>
        public bool QuestionOverFlow()
        {
            return  _rightAnswers > _questionsToAnswer && !_singleQuestions;
        }

        /// <summary>
        /// Reads the mode from INSTANCE rather than this object. Single mode shows just the count,
        /// for example "2", and the other modes show "2 / 5".
        /// </summary>
        public string GetQuestionCounterText()
        {
            if (INSTANCE._singleQuestions)
            {
                return _rightAnswers.ToString();
            }

            return _rightAnswers + " / " + _questionsToAnswer;
        }

        /// <summary>
        /// Uses float division, so 2 of 5 gives 0.4, overflow gives values above 1, and a target of
        /// 0 gives Infinity or NaN rather than an exception.
        /// </summary>
        public float GetQuestionCounterProgress()
        {
            return (float)_rightAnswers / (float)_questionsToAnswer;
        }

        /// <summary>
        /// All question display goes through SyranexQuestionsBase.Instance; this class only starts
        /// it.
        /// </summary>
        protected void AskNextQuestion()
        {
            SyranexQuestionsBase.Instance.AskQuestion();
        }

        /// <summary>
        /// Shows the per-question value set by the last Start...Questions call, with a leading plus
        /// sign.
        /// </summary>
        public string GetRewardText()
        {
            return "+" + _questionCurrencyValue;
        }

        /// <summary>
        /// GetComponentsInChildren includes this object's own Transform when it is found, so a
        /// count above 1 means at least one descendant was returned. By default that search skips
        /// inactive objects.
        /// </summary>
        public virtual bool IsActive()
        {
            if (transform.GetComponentsInChildren<Transform>().GetLength(0) > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises QuestionAnsweredEvent only when it has at least one subscriber.
        /// </summary>
        protected void QuestionAnswered(string rewardId, bool correct)
        {
            SyranexRewardSystem.QuestionAnsweredHandler handler = SyranexRewardSystem.QuestionAnsweredEvent;
            if (handler != null)
                QuestionAnsweredEvent(rewardId, correct);
        }

        /// <summary>
        /// Raises RewardEvent only when it has at least one subscriber; with none, the call has no
        /// effect.
        /// </summary>
        public void GiveReward(string rewardId, float totalRewardAmount)
        {
            SyranexRewardSystem.RewardHandler handler = SyranexRewardSystem.RewardEvent;
            if (handler != null)
            {
                RewardEvent(rewardId, totalRewardAmount);
                Debug.Log("Sam Want to check the stuff");
            }
        }

        void LocalisePanel()
        {
        }

        /// <summary>
        /// Uses activeSelf, so a parent's active state is ignored; either the start panel or this
        /// object being active counts as showing.
        /// </summary>
        public bool IsShowing()
        {
            return _startPanel.activeSelf || _rewardPanel.activeSelf;
        }

        public bool IsSingleQuestions()
        {
            return _singleQuestions;
        }

        public bool IsReviveQuestions()
        {
            return _reviveQuestions;
        }

        public bool IsFixedRewardQuestions()
        {
            return _fixedReward;
        }

        /// <summary>
        /// Reads the same PlayerPrefs key that StartShopQuestions resumes from, and returns 0 when
        /// no count has been saved for the reward id.
        /// </summary>
        public int GetQuestionsAnswered(string rewardId)
        {
            if(PlayerPrefs.HasKey("SyranexReward-" + rewardId))
            {
                return PlayerPrefs.GetInt("SyranexReward-" + rewardId);
            }
            return 0;
        }

        /// <summary>
        /// Subclasses decide how answers move the flow forward, when it ends, and what text reports
        /// the collected amount; AllQuestionsCompleted can be called only from within the class
        /// hierarchy.
        /// </summary>
        public abstract void ContinueQuestions();
        public abstract void GiveUp();
        public abstract void AnsweredQuestion(bool correct, bool finished);
        public abstract void GoToNextQuestion();
        protected abstract void AllQuestionsCompleted();
        public abstract string GetCollectedText(bool largeFont);
    }
