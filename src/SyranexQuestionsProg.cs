/*
 * Runs the programming-subject question flow on top of the shared question base. Start caches UI
 * objects found by name, so it must run before any method that shows, dims or hides them.
 * AskQuestion either shows the coding end panel or decides whether a working screen is needed,
 * then starts the base WaitForQuestion coroutine. ShowQuestion fills the progress bar, icons and
 * command UI and loads the visual hint with its obstacles; during a tutorial it dims the buttons,
 * and ResetAfterTutorial restores them. After an answer, ResetForNextProgQuestion picks one way
 * forward, and nextQuestionAsked makes sure the reward system is advanced only once per reset.
 */
using Syranex.Core;
using Syranex.Core.Entities;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Subject;
using Syranex.Sdk.Adapters;
using Syranex.Sdk;
using Syranex.Sdk.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Syranex.Core.JsonTools;

public class SyranexQuestionsProg : SyranexQuestionsBase
{
    /// <summary>
    /// Found under MenuPanel in Start. Its Picture colour becomes the default colour that
    /// ToggleButton uses for every button.
    /// </summary>
    public GameObject PlayButton { get; set; }
    public GameObject RefreshButton { get; set; }
    public string PickedSubtopicId { get; private set; }

    private SyranexProgrammingCommandPanel _progCommandPanel;
    private GameObject _tutorialBut;
    private GameObject _questionBut;
    private GameObject _deleteBut;
    private GameObject _cancelBut;
    private GameObject _infoPanel;
    private GameObject _cancelPanel;
    private GameObject _questionCounterProgressBar;
    private Image _questionIconImage;
    private Image _avatarImage;
    private Sprite _tutorialSprite;

    /// <summary>
    /// Cleared at the start of ResetForNextProgQuestion and set by whichever branch advances, so
    /// its final fallback step cannot advance a second time.
    /// </summary>
    private bool nextQuestionAsked;
    /// <summary>
    /// Enabled colour for button pictures and texts. ToggleButton dims a button by reusing its RGB
    /// at alpha 0.5.
    /// </summary>
    private Color _buttonFontColor;



    /// <summary>
    /// Keeps one instance. Later copies log a warning and destroy only this component, not their
    /// GameObject, and skip base.Awake.
    /// </summary>
    protected override void Awake() {
        if (SyranexQuestionsBase.Instance == null)
        {
            SyranexQuestionsBase.Instance = this;
            base.Awake();
        }
        else
        {
            Debug.LogWarning(this.GetType() + " already exists!");
            Destroy(this);
        }
    }

    protected override void Start()
    {
        base.Start();

        // The command panel must sit on the same GameObject. Otherwise this is null, and
        // AskQuestion and ShowQuestion fail when they use it.
        _progCommandPanel = GetComponent<SyranexProgrammingCommandPanel>();

        // Every lookup is by child name. A renamed or moved child makes Find return null, and the
        // following .gameObject or GetComponent access throws.
        Transform menuPanel = QuestionPanel.transform.Find("MenuPanel");
        PlayButton = menuPanel.Find("PlayButton").gameObject;
        _tutorialBut = transform.Find("QuestionPanel").transform.Find("InformationButton").gameObject;
        _infoPanel = QuestionPanel.transform.Find("InfoPanel").gameObject;
        _questionCounterProgressBar = _infoPanel.transform.Find("ProgressContainer").gameObject;
        _questionIconImage = _questionCounterProgressBar.transform.Find("LockImage").GetComponent<Image>();
        _cancelPanel = transform.Find("CancelPanel").gameObject;
        _cancelBut = _infoPanel.transform.Find("CancelButton").gameObject;
        _avatarImage = _cancelPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("AvatarImage").GetComponent<Image>();

        // _questionBut refers to the same object as _tutorialBut, so toggling either one changes
        // that single button.
        _questionBut = _tutorialBut;
        RefreshButton = menuPanel.Find("RefreshButton").gameObject;
        _deleteBut = QuestionPanel.transform.Find("CommandPanel").transform.Find("ProgDeleteButton").gameObject;

        // Read once, after PlayButton is found. ToggleButton depends on this value and gives wrong
        // colours if it is called before Start.
        _buttonFontColor = PlayButton.transform.Find("Picture").GetComponent<Image>().color;
    }

    public override void AskQuestion()
    {
        // Outside an answering state the panel is only hidden and no question is requested.
        if (SyranexFreeMode.Instance.UserAnswersQuestion())
        {
            // Once coding is completed, the end panel and its completion panel are shown instead
            // of a question, and the method returns without starting any coroutine.
            if ((SyranexRewardSystem.INSTANCE as SyranexRewardSystemProg).CompletedCoding)
            {
                
                    Transform end = QuestionPanel.transform.parent.transform.Find("RewardPanel").Find("ProgEndPanel");
                    end.gameObject.SetActive(true);
                    end.transform.Find("CompletionPanel").gameObject.SetActive(true);
                
                return;
            }

            bool showLoadScreen = false;
            // A load screen is needed when no next question is cached or the templates are not
            // saved yet. When WaitForQuestionPanelReset is set, ResetForNextProgQuestion has
            // already turned the working screen on, so it is not toggled again here.
            if (NextQuestion == null || !MonoInterface<SetupInterface>.GetInstance().AreQuestionTemplatesSaved())
            {
                if(!WaitForQuestionPanelReset)
                {
                    SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
                }
                showLoadScreen = true;
            }

            // Clearing the flag here is what keeps the fallback in ResetForNextProgQuestion from
            // seeing it still set after the AskQuestion call there.
            if (WaitForQuestionPanelReset)
            {
                WaitForQuestionPanelReset = false;
            }

            // Leaving a tutorial clears both tutorial flags and always requests the load screen,
            // even when a next question is cached.
            if (_progCommandPanel.EndingTutorial)
            {
                _progCommandPanel.EndingTutorial = false;
                IsTutorial = false;
                showLoadScreen = true;
            }

            StartCoroutine(WaitForQuestion(showLoadScreen));
        }
        else { 

            QuestionPanel.SetActive(false);
        }
    }
    public override SubjectType GetSubjectType()
    {
        return SubjectType.PROGRAMMING;
    }

    protected override IEnumerator ShowQuestion(bool showLoadScreen)
    {
        // Music is stopped and the command panel reset before any UI is refilled for the new
        // question.
        SyranexAudioManager.PlayMusic = false;
        _progCommandPanel.ResetQuestionPanel();

        RectTransform questionProgressBar = _questionCounterProgressBar.transform.Find("Progress").GetComponent<RectTransform>();
        RectTransform questionProgressBarChild = questionProgressBar.transform.GetChild(0).GetComponent<RectTransform>();

        // The progress value is a fraction shown as a percentage, so 0.25 shows "25%". Only values
        // strictly between 0 and 1 size the bar. In portrait, a 400x40 child at 0.25 gives 100x40.
        // In landscape the axes swap and the child's width scales the height. Values of 0 or 1
        // collapse the bar to zero length.
        float questionProgress = SyranexRewardSystem.INSTANCE.GetQuestionCounterProgress();
        _questionCounterProgressBar.transform.Find("ProgressText").GetComponent<Text>().text = questionProgress * 100 + "%";
        if (1 > questionProgress && questionProgress > 0)
        {
            if (SyranexSetupController.Instance.IsPortraitMode)
            {
                questionProgressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(questionProgressBarChild.sizeDelta.x * questionProgress, questionProgressBarChild.sizeDelta.y);
            }
            else
            {
                questionProgressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(questionProgressBarChild.sizeDelta.y, questionProgressBarChild.sizeDelta.x * questionProgress);
            }
            questionProgressBar.GetComponent<RectMask2D>().enabled = true;
            questionProgressBar.transform.GetChild(0).GetComponent<Image>().enabled = true;
        }
        else
        {
            if (SyranexSetupController.Instance.IsPortraitMode)
            {
                questionProgressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(0, questionProgressBarChild.sizeDelta.y);
            }
            else
            {
                questionProgressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(questionProgressBarChild.sizeDelta.y, 0);
            }
        }

        // The delete button exists only from level 4 upward. Later tutorial dimming checks
        // activeSelf, so it leaves the button hidden below that level.
        int level = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().level;
        Debug.Log("Showing Questions for Level " + level);
        if (level < 4) {
            _deleteBut.SetActive(false);
        }
        else {
            _deleteBut.SetActive(true);
        }

        // Single questions get the compulsory icon and cannot be cancelled. Other modes show the
        // revive or shop icon and allow cancelling.
        if (SyranexRewardSystem.INSTANCE.IsSingleQuestions())
        {
        
            _questionIconImage.sprite = SyranexRewardSystem.INSTANCE.CompulsoryIconImage;
           
            _cancelBut.SetActive(false);
        }
        else {
            if (SyranexRewardSystem.INSTANCE.IsReviveQuestions())
            {
                _questionIconImage.sprite = SyranexRewardSystem.INSTANCE.ReviveIconImage;
            }
            else {
                _questionIconImage.sprite = SyranexRewardSystem.INSTANCE.ShopIconImage;
            }
            _cancelBut.SetActive(true);
        }

        QuestionPanel.SetActive(true);

        // Play and Refresh start dimmed and not interactable for every new question.
        ToggleButton(PlayButton, false);
        ToggleButton(RefreshButton, false);

        // Runs on its own coroutine and waits a frame, so the visual hint is built after this
        // method continues.
        StartCoroutine(LoadVisualHintTemplate());


        string cmdType = CurrentQuestion.tag;
        string typeOfCommands = CurrentQuestion.varVals["typeOfCommands"];

        // overwrite for first time tutorial
        if (!MonoInterface<QuestionInterface>.GetInstance().FirstTimeTutorial() && IsTutorial)
        {
            // Only levels 9 and 14 change the command type. Any other level keeps the question's
            // tag.
            if (level == 9)
            {
                cmdType = "hybrid";
            }
            else if (level == 14)
            {
                cmdType = "text";
            }
        }


        // The command UI needs the final cmdType, so this call must come after the tutorial
        // override above.
        _progCommandPanel.SetupCommandUI(cmdType, typeOfCommands);

        StartCoroutine(_progCommandPanel.GetCheckpointCoords());
        // The "3forwardTurns" command set needs extra setup in addition to the checkpoint
        // coordinates.
        if (CurrentQuestion.varVals["typeOfCommands"] == "3forwardTurns")
        {
            StartCoroutine(_progCommandPanel.Setup3forwardTurns());
        }

        // After a frame wait, the tutorial button's Image takes the Refresh button's Image colour.
        // ToggleButton only touches Picture and Text children, so this colour is set separately.
        yield return new WaitForEndOfFrame();
        _tutorialBut.transform.Find("Image").GetComponent<Image>().color = RefreshButton.transform.Find("Image").GetComponent<Image>().color;

        // The original icon is stored so ResetAfterTutorial can restore it. Outside the first-time
        // tutorial, the button turns into a red close button that calls StopTutorial. In the
        // first-time tutorial it is only dimmed.
        if (IsTutorial)
        {
            _progCommandPanel.InstantiateTutoHandPrefab();
            _tutorialSprite = _tutorialBut.transform.GetChild(3).GetComponent<Image>().sprite;
            if (!MonoInterface<QuestionInterface>.GetInstance().FirstTimeTutorial())
            {
                _tutorialBut.GetComponent<Button>().onClick.AddListener(() => _progCommandPanel.StopTutorial());
                _tutorialBut.transform.GetChild(3).GetComponent<Image>().sprite = _progCommandPanel.CloseDownToturial;
                _tutorialBut.transform.Find("Image").GetComponent<Image>().color = new Color(0.78f, 0.17f, 0.17f);
            }
            else
            {
                ToggleButton(_tutorialBut, false);
            }
            
            ToggleButton(_questionBut, false);
            ToggleButton(RefreshButton, false);
            // Only dimmed when shown, that is from level 4 upward, so a hidden button is not
            // changed.
            if (_deleteBut.activeSelf)
            {
                ToggleButton(_deleteBut, false);
            }
        }

        if (showLoadScreen)
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        }

        // Starts timing for this question. AnsweredProgrammingQuestion adds the time elapsed since
        // this point.
        _questionAnswerTimes.Clear();
        _questionStartTime = Time.time;
    }

    /// <summary>
    /// Does nothing during a tutorial. Fixed-reward questions give up at once and close the panel.
    /// Other modes toggle the cancel panel: the first call fills and opens it, and a second call
    /// closes it.
    /// </summary>
    public void CancelQuestion()
    {
        if (IsTutorial)
        {
            return;
        }

        SyranexAudioManager.Instance.Play("buttonclick");
        SyranexAudioManager.Instance.StopVoiceOverSound(CurrentQuestion.audio);
        _cancelPanel.transform.Find("TitlePanel").Find("Text").GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.QuestionFlowTexts["revive"] + "?";
        _avatarImage.sprite = GarteRix.Instance.GetAvatarSprite();
        if (SyranexRewardSystem.INSTANCE.IsFixedRewardQuestions())
        {
            SyranexRewardSystem.INSTANCE.GiveUp();
            VisualHintCreator.ResetPanel();
            QuestionPanel.SetActive(false);
        }
        else
        {
            if (!_cancelPanel.activeSelf)
            {
                _cancelPanel.SetActive(true);
                if (SyranexSetupController.Instance.IsPortraitMode)
                {
                    // Portrait layouts move the avatar down by 77 units. The landscape position is
                    // left unchanged.
                    _avatarImage.rectTransform.anchoredPosition = new Vector2(0, -77);
                }
                // The avatar index is stored per player id and defaults to 0 when nothing is
                // saved.
                int avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
                SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Pointing);

                RectTransform questionProgressBar = _cancelPanel.transform.Find("AvatarPanel").Find("ProgressContainer").Find("Progress").GetComponent<RectTransform>();
                RectTransform questionProgressBarChild = questionProgressBar.transform.GetChild(0).GetComponent<RectTransform>();

                var questionProgress = SyranexRewardSystem.INSTANCE.GetQuestionCounterProgress();
                _cancelPanel.transform.Find("AvatarPanel").Find("ProgressContainer").transform.Find("ProgressText").GetComponent<Text>().text = questionProgress * 100 + "%";
                // Uses the same 0-to-1 rule as ShowQuestion, but this bar always scales
                // horizontally, whatever the orientation.
                if (1 > questionProgress && questionProgress > 0)
                {
                    questionProgressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(questionProgressBarChild.sizeDelta.x * questionProgress, questionProgressBarChild.sizeDelta.y);
                    questionProgressBar.GetComponent<RectMask2D>().enabled = true;
                    questionProgressBar.transform.GetChild(0).GetComponent<Image>().enabled = true;
                }
                else
                {
                    questionProgressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(0, questionProgressBarChild.sizeDelta.y);
                }

            }
            else
            {
                _cancelPanel.SetActive(false);
            }
        }
    }

    public void CloseCancelPanel()
    {
        _cancelPanel.SetActive(false);
        SyranexUI.Instance.Toggle(false);
    }

    /// <summary>
    /// Picture and Text children are optional, but the Button component is required. Disabling uses
    /// the enabled RGB at alpha 0.5 and blocks clicks. Enabling restores _buttonFontColor and
    /// allows clicks.
    /// </summary>
    public void ToggleButton(GameObject go, bool show)
    {
        var _transp = new Color(_buttonFontColor.r, _buttonFontColor.g, _buttonFontColor.b, .5f);
        if (!show)
        {
            if (go.transform.Find("Picture") != null)
            {
                go.transform.Find("Picture").GetComponent<Image>().color = _transp;
            }
            if (go.transform.Find("Text") != null)
            {
                Debug.Log(go.name);
                 go.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = _transp;
            }
            go.GetComponent<Button>().interactable = false;
        }
        else
        {
            if (go.transform.Find("Picture") != null)
            {
                go.transform.Find("Picture").GetComponent<Image>().color = _buttonFontColor;
            }
            if (go.transform.Find("Text") != null)
            {
                go.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = _buttonFontColor;
            }
            go.GetComponent<Button>().interactable = true;
        }
    }
    
    /// <summary>
    /// Only acts while IsTutorial is set. It restores the saved icon, re-enables the buttons dimmed
    /// in ShowQuestion, and removes runtime listeners such as the StopTutorial one. Listeners set
    /// up in the Inspector are kept, as RemoveAllListeners does not affect persistent ones.
    /// </summary>
    public void ResetAfterTutorial()
    {
        if (IsTutorial)
        {
            _tutorialBut.transform.GetChild(3).GetComponent<Image>().sprite = _tutorialSprite;
            ToggleButton(_questionBut, true);
            ToggleButton(RefreshButton, true);
            if (_deleteBut.activeSelf)
            {
                ToggleButton(_deleteBut, true);
            }
            ToggleButton(_tutorialBut, true);
            _tutorialBut.GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Empty for this subject. LoadVisualHintTemplate still calls it, so the call has no effect
    /// here.
    /// </summary>
    protected override void PrepareTemplate(Question question)
    {
        
    }

    protected override void SetupQuestion(Question questionToAnswer)
    {
        
    }

    /// <summary>
    /// The JSON path is built from the lower-cased operation and VHName. Resources.Load returns
    /// null when the asset is missing, and reading its text then throws. The entity lists are
    /// cleared before SetupQuestionVisual fills them. The hint's character is then replaced by the
    /// coding player sprite at 100x100 with its aspect ratio kept.
    /// </summary>
    protected override IEnumerator LoadVisualHintTemplate()
    {
        yield return new WaitForEndOfFrame();
        TextAsset targetFile = (TextAsset)Resources.Load("Syranex/VisualHints/Json/" + CurrentQuestion.operation.ToLower() + "/" + CurrentQuestion.VHName.ToLower(), typeof(TextAsset));
        _questionHash = (Hashtable)Json.JsonDecode(targetFile.text);
        PrepareTemplate(CurrentQuestion);
        ClearAllLists();
        VisualHintCreator.SetupQuestionVisual(_questionHash, CurrentQuestion, 
            SyranexSetupController.Instance.GetSyranexSettings(), 
            _questionEntityCharacters, _questionEntityCharactersHeight,
            _questionEntityPowerUps, 
            _questionEntityObstacles, _questionEntityObstaclesHeight,
            _questionEntityPathways, _questionEntityLocations
        );
        var player = VisualHintCreator.GetVisualHintPanel().transform.Find("movechar").GetChild(0).GetComponent<Image>();
        player.sprite = Resources.Load<Sprite>("Syranex/VisualHints/Images/CodingPlayer");
        var movingElement = QuestionPanel.transform.Find("QuestionVisualPanel").Find("VisualHintTarget").Find("VisualHintPanel").Find("movechar");
        movingElement.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        movingElement.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
        // Obstacles are placed only when the question defines "obstaclecoords".
        if (CurrentQuestion.varVals.ContainsKey("obstaclecoords"))
        {
            StartCoroutine(PlaceObstacles());
        }
    }

    /// <summary>
    /// Expects "x,y;x,y" pairs and a square grid of tiles. With 25 children the side is 5, so "2,3"
    /// maps to tile 2 + 3*5 = 17. That tile gets the path sprite, and an "obstacle" image named
    /// with the pair's index is created at the command rect for the pair. A missing grid or grid
    /// component leaves everything unchanged.
    /// </summary>
    private IEnumerator PlaceObstacles()
    {
        Transform gridT = VisualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
        if (gridT != null)
        {
            var vhGrid = gridT.GetComponent<SyranexVisualHintGrid>();
            int obstacleX;
            int obstacleY;

            if (vhGrid != null)
            {
                string[] obstCoords = CurrentQuestion.varVals["obstaclecoords"].Split(';');
                for (int i = 0; i < obstCoords.Length; i++)
                {
                    var obstacleCoords = obstCoords[i].Split(',');
                    obstacleX = int.Parse(obstacleCoords[0]);
                    obstacleY = int.Parse(obstacleCoords[1]);
                    int index = obstacleX + obstacleY * (int)Mathf.Sqrt(vhGrid.transform.childCount);
                    vhGrid.transform.GetChild(index).GetComponent<Image>().sprite = Resources.Load<Sprite>("Syranex/VisualHints/Images/grid_path");

                    var rect = SyranexVisualHintManager.GetRectOfCurrentCommand(obstacleX, obstacleY);
                    SyranexVisualHintManager.CreateImageObject("obstacle" + i, null, rect, 0f);
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame before reporting the result to the reward system, with the
    /// second argument always true.
    /// </summary>
    public IEnumerator ProgQuestAnswer(bool correct)
    {
        yield return new WaitForEndOfFrame();
        SyranexRewardSystem.INSTANCE.AnsweredQuestion(correct, true);
    }

    /// <summary>
    /// Adds the time since _questionStartTime to the answer times and sends them with the command
    /// panel's attempt count. No answer value is passed.
    /// </summary>
    public void AnsweredProgrammingQuestion(bool correct)
    {
        _questionAnswerTimes.Add(Time.time - _questionStartTime);
        MonoInterface<QuestionInterface>.GetInstance().AnswerQuestion(CurrentQuestion, correct, null, _questionAnswerTimes, _progCommandPanel.Attempts);
    }

    /// <summary>
    /// Clears the hint, waits 0.08 s, then takes at most one branch. A pressed tutorial button
    /// switches the player subtopic to that level's tutorial and asks again at once. StartCoroutine
    /// runs that coroutine only up to its first yield, so AskQuestion does not wait for the switch
    /// to finish. A panel reset asks again directly, and AskQuestion clears
    /// WaitForQuestionPanelReset, so nextQuestionAsked is what stops the fallback from also
    /// advancing.
    /// </summary>
    public IEnumerator ResetForNextProgQuestion() {
   
        VisualHintCreator.ResetPanel();
        nextQuestionAsked = false;
        yield return new WaitForSeconds(0.08f);
        if (WaitForQuestionPanelReset)
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        }

        if (_progCommandPanel.TutorialButtonPressed) {
            _progCommandPanel.TutorialButtonPressed = false;

            CurrentTutorialId = MonoInterface<QuestionInterface>.GetInstance().GetTutorialIdForTutoButton(MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().level, SubjectType.PROGRAMMING);
            StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().SetPlayerSubtopic(TutorialIds.GetSubtopicIdByTutorialId(CurrentTutorialId, SyranexLocalisation.Instance.GetLanguage()), SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(), SubjectType.PROGRAMMING, SyranexErrorHandler.OnSetPlayerSubtopicInfo, SyranexErrorHandler.OnSetPlayerSubtopicError));
            NextQuestion = null;
            AskQuestion();
        }else if (_progCommandPanel.EndingTutorial) {
            // nextQuestionAsked stops the fallback below from advancing a second time. The question
            // left for the tutorial is replayed once; a later tutorial is followed by a new question.
            NextQuestion = PreviousQuestion;
            PreviousQuestion = null;
            SyranexRewardSystem.INSTANCE.GoToNextQuestion();
            nextQuestionAsked = true;
        }else if(WaitForQuestionPanelReset) {
            NextQuestion = null;
            AskQuestion();
            nextQuestionAsked = true;
        }

        yield return new WaitForEndOfFrame();

        // Fallback for normal answers: advances only when no branch above has advanced and no
        // tutorial is running.
        if (!WaitForQuestionPanelReset && !IsTutorial && !nextQuestionAsked)
        {
            SyranexRewardSystem.INSTANCE.GoToNextQuestion();
            nextQuestionAsked = true;
        }

        // The end panel buttons are re-enabled half a second later, after any advance has started.
        yield return new WaitForSeconds(.5f);

        (SyranexRewardSystem.INSTANCE as SyranexRewardSystemProg).ToggleEndPanelButtons(true);
    }

    /// <summary>
    /// Returns the field's list itself, so a caller that changes it also changes this component's
    /// obstacle entities.
    /// </summary>
    public List<SyranexSettings.QuestionEntity> GetObstacleEntities()
    {
        return _questionEntityObstacles;
    }
}
