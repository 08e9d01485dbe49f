/*
 * Runs a single math question screen in Unity UI and grades the player's answer. Start resolves
 * child objects by name and loads sprites and materials from Resources. ShowQuestion then fills
 * the progress bar, loads visual-hint JSON into _questionHash, writes the formatted texts and
 * calls SetupQuestion. SetupQuestion picks one answer mode: a grid of selectable cells
 * (multiple-choice or color grid), or a standalone slider bar, numeric keypad, or two- or
 * three-option buttons. Input handlers mark a choice and enable the confirm button;
 * AnswerQuestionAlternative or DoneButtonPressed grade it, show feedback and go through
 * NextSubquestion, which records answer time, reports the result and starts loading the next
 * question. The modes share _alternateAnswerButton and _alternateNextButton, which SetupQuestion
 * re-points to the current mode's buttons, plus feedback objects whose earlier sprites are kept
 * for restoring later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Syranex.Core;
using Subject = Syranex.Core.Subject;
using JsonTools = Syranex.Core.JsonTools;
using Syranex.Core.Entities.Questions;
using Syranex.Sdk.Interface;

/// <summary>
/// Overrides the question-flow hooks of SyranexQuestionsBase for math. Awake keeps one instance in
/// Instance, Update runs the cancel countdown, and the public methods are the UI handlers that
/// drive answering.
/// </summary>
public class SyranexQuestionsMath : SyranexQuestionsBase
{
    #region Math Question Variables
    //Reference Variables
    private QuestionStyle.QuestionStyleType _subtopicQuestionStyle;
    /// <summary>
    /// Grid cell materials. GridButtonPressed compares an Image's material by reference with these
    /// fields, so grid buttons must use these exact loaded instances. GridQuestionFeedback and
    /// DoneButtonPressed check material names for "Highlight" or "Yellow" instead.
    /// </summary>
    private Material _shaderYellow;
    private Material _shaderGreen;
    private Material _shaderYellowHighlight;
    private Material _shaderBlueOrange;
    private Material _shaderBlueYellow;
    private Material _shaderRed;
    private Material _shaderOrange;
    private Material _shaderOrangeHighlight;

    /// <summary>
    /// Two-option answer row found under MultiplechoiceDone. Its button names end in a digit that
    /// MultipleChoiceButtonPressed parses as the option number.
    /// </summary>
    private GameObject _answers2Panel;
    private GameObject _correctImage2_1;
    private GameObject _correctImage2_2;
    private TextMeshProUGUI _answerButtonText2_1;
    private TextMeshProUGUI _answerButtonText2_2;

    /// <summary>
    /// Three-option answer row. The ImageIcon images replace the text when a question's sublevel is
    /// 1 and the options are symbol codes.
    /// </summary>
    private GameObject _answers3Panel;
    private GameObject _correctImage3_1;
    private GameObject _correctImage3_2;
    private GameObject _correctImage3_3;
    private TextMeshProUGUI _answerButtonText3_1;
    private TextMeshProUGUI _answerButtonText3_2;
    private TextMeshProUGUI _answerButtonText3_3;
    private Image _answerButtonImg3_1;
    private Image _answerButtonImg3_2;
    private Image _answerButtonImg3_3;

    private GameObject _questionVisualPanel;
    private GameObject _questionTextPanel;
    private GameObject _qtextPanel;
    /// <summary>
    /// Images drawn as TextMeshPro sprite tags and rotated by the question's rotationOne and
    /// rotationTwo values in ShowQuestion.
    /// </summary>
    private TextMeshProUGUI _rotationText1;
    private TextMeshProUGUI _rotationText2;
    private TextMeshProUGUI _debugText;

    private GameObject _standaloneVisualPanel;
    private GameObject _visualHintTarget;
    private GameObject _visualHintPanel;

    private GameObject _infoPanel;
    private GameObject _questionCounterProgressBar;
    private Image _questionIconImage;
    private GameObject _cancelButton;
    private GameObject _cancelPanel;

    private GameObject _multipleChoiceDone;

    //Grid Visual Hint
    private GameObject _buttonsGrid;

    //Sound button
    private GameObject _soundButton;
    
    //Grid Question
    private GameObject _gridAnswerPanel;
    /// <summary>
    /// Color-grid cell states. GridButtonPressed, DoneButtonPressed and ColorGridFeedback tell a
    /// cell's state by exact Color equality with these values, so a cell tinted any other way
    /// counts as none of them.
    /// </summary>
    private Color _stdColorgridField;
    private Color _highlightColorgridField;
    private Color _wrongColorgridField;
    private Color _correctColorgridField;

    //Feedback
    private Sprite _sliderFeedbackWrongMid;
    /// <summary>
    /// Slider number backgrounds have separate sprites for the two ends and the middle of the
    /// scale. ChangeSliderNumberImage picks one from the slider's current value.
    /// </summary>
    private Sprite _sliderFeedbackWrongLeftBot;
    private Sprite _sliderFeedbackWrongRightTop;
    private Sprite _sliderFeedbackCorrectMid;
    private Sprite _sliderFeedbackCorrectRightTop;
    private Sprite _sliderFeedbackCorrectLeftBot;
    private Sprite _inputfieldFeedbackCorrect;
    private Sprite _inputfieldFeedbackWrong;
    private Sprite _multipleChoiceButtonPressed;
    private Sprite _multipleChoiceCorrect;
    private Sprite _multipleChoiceWrong;
    private Sprite _disabledSmallButton;
    private Sprite _disabledStdButton;
    /// <summary>
    /// Holds the sprite of the last button ToggleButton disabled. ResetMultipleChoiceAnswers and
    /// the keypad setup put it back, and only when it is non-null.
    /// </summary>
    private Sprite _activeButtonSprite;
    /// <summary>
    /// Keeps the keypad delete button's sprite from before a wrong answer greys it, so the next
    /// keypad question can restore it.
    /// </summary>
    private Sprite _deleteButtonSprite;

    //Question
    private List<int> _multipleChoiceAnswer;
    /// <summary>
    /// Number of grid cells currently toggled on. It is reset to 0 in SetupQuestion, raised or
    /// lowered per press in GridButtonPressed, and the confirm button is enabled only while it is
    /// above 0.
    /// </summary>
    private int _buttonsHighlighted;

    //Cancel question flow
    private bool _startCancelTimer;
    /// <summary>
    /// Seconds counted by Update while _startCancelTimer is set. CancelButtonPressed zeroes it when
    /// it opens the cancel panel.
    /// </summary>
    private float _cancelTimer;

    //Alternate Question Type variables
    private bool _qtextQuestionmark;
    /// <summary>
    /// The two flags mark which text, QText or QuestionText, holds the "?" placeholder that is
    /// replaced live with the player's answer. At most one is set, and _alternativeQuestionText
    /// keeps the original template.
    /// </summary>
    private bool _ttextQuestionMark;

    //Questions with Bar Answer
    private bool _barSliderSound;
    /// <summary>
    /// False right after a bar question is set up, so the next value change in
    /// AlternativeValueChange is silent and only later moves play the bar sound.
    /// </summary>
    private GameObject _bar;

    //Alternate Question Type
    private AnswerType _questionAnswerType;
    /// <summary>
    /// Chosen in SetupQuestion. It selects both the grading branch in AnswerQuestionAlternative and
    /// the extra waits in StandaloneAnimation.
    /// </summary>
    private Slider _answerSlider;
    private GameObject _textBox;
    private InputField _answerInputField;
    /// <summary>
    /// Confirm and next buttons of whichever answer mode is on screen, re-pointed by SetupQuestion.
    /// ToggleButton reads both without a null check, so both must be set before it is first called.
    /// </summary>
    private Button _alternateAnswerButton;
    private Button _alternateNextButton;
    /// <summary>
    /// Answer symbols for three-option questions at sublevel 1; GetSymbolSpriteFromInt maps option
    /// codes 0 to 5 onto these.
    /// </summary>
    private Sprite _symbolAdd;
    private Sprite _symbolSubtract;
    private Sprite _symbolMultiply;
    private Sprite _symbolDivide;
    private Sprite _symbolFraction;
    private Sprite _symbolDifferent;

    /// <summary>
    /// Objects that last showed correct or wrong feedback, together with the sprites they had
    /// before it. ResetFeedbackObjectsForNextQuestion writes those sprites back.
    /// </summary>
    private GameObject _feedbackGameobjectCorrect;
    private GameObject _feedbackGameobjectWrong;
    private Sprite _feedbackSpriteCorrect;
    private Sprite _feedbackSpriteWrong;
    private Sprite _multipleChoiceDefaultSprite;
    private Image _avatarImage;
    /// <summary>
    /// _alternativeQuestionText is the question text with "?" before any answer is filled in.
    /// _alternativeQuestionAnswer mirrors the keypad entry and is what keypad grading parses.
    /// </summary>
    private String _alternativeQuestionText;
    private String _alternativeQuestionAnswer;

    #endregion

    #region Singleton Functions

    /// <summary>
    /// Keeps the first instance as Instance and runs base.Awake only for it. A later duplicate logs
    /// a warning and destroys just this component, leaving its GameObject in place.
    /// </summary>
    protected override void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            base.Awake();
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");

            Destroy(this);
        }
    }

    #endregion

    #region Question Flow Overrides

    /// <summary>
    /// Runs base.Start first, then caches every UI reference by hierarchy name. Transform.Find
    /// returns null for a missing child, so a renamed object makes the following .gameObject or
    /// GetComponent call throw. Resources.Load returns null for a missing asset, so those fields
    /// would stay null.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        _infoPanel = QuestionPanel.transform.Find("InfoPanel").gameObject;
        _questionCounterProgressBar = _infoPanel.transform.Find("ProgressContainer").gameObject;
        _questionIconImage = _questionCounterProgressBar.transform.Find("LockImage").GetComponent<Image>();
        _cancelButton = _infoPanel.transform.Find("CancelButton").gameObject;
        _multipleChoiceDone = QuestionPanel.transform.Find("MultiplechoiceDone").gameObject;
        _gridAnswerPanel = QuestionPanel.transform.Find("GridAnswer").gameObject;
        _cancelPanel = QuestionPanel.transform.parent.Find("CancelPanel").gameObject;
        _bar = QuestionPanel.transform.Find("Bar").gameObject;
        _answerSlider = _bar.transform.Find("Slider").GetComponent<Slider>();
        _textBox = QuestionPanel.transform.Find("Textbox").gameObject;
        _answerInputField = _textBox.transform.Find("InputField").GetComponent<InputField>();
        // The avatar image sits inside the cancel panel, which is a sibling of QuestionPanel and
        // not a child of it.
        _avatarImage = _cancelPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("AvatarImage").GetComponent<Image>();
        
        _debugText = _infoPanel.transform.Find("DebugText").GetComponent<TextMeshProUGUI>();
        
        _answers2Panel = _multipleChoiceDone.transform.Find("Answers2").gameObject;
        _correctImage2_1 = _answers2Panel.transform.Find("AnswerButton2_1").Find("CorrectImage").gameObject;
        _correctImage2_2 = _answers2Panel.transform.Find("AnswerButton2_2").Find("CorrectImage").gameObject;
        _answerButtonText2_1 = _answers2Panel.transform.Find("AnswerButton2_1").Find("Text").GetComponent<TextMeshProUGUI>();
        _answerButtonText2_2 = _answers2Panel.transform.Find("AnswerButton2_2").Find("Text").GetComponent<TextMeshProUGUI>();

        _answers3Panel = _multipleChoiceDone.transform.Find("Answers3").gameObject;
        _correctImage3_1 = _answers3Panel.transform.Find("AnswerButton3_1").Find("CorrectImage").gameObject;
        _correctImage3_2 = _answers3Panel.transform.Find("AnswerButton3_2").Find("CorrectImage").gameObject;
        _correctImage3_3 = _answers3Panel.transform.Find("AnswerButton3_3").Find("CorrectImage").gameObject;
        _answerButtonText3_1 = _answers3Panel.transform.Find("AnswerButton3_1").Find("Text").GetComponent<TextMeshProUGUI>();
        _answerButtonText3_2 = _answers3Panel.transform.Find("AnswerButton3_2").Find("Text").GetComponent<TextMeshProUGUI>();
        _answerButtonText3_3 = _answers3Panel.transform.Find("AnswerButton3_3").Find("Text").GetComponent<TextMeshProUGUI>();
        _answerButtonImg3_1 = _answers3Panel.transform.Find("AnswerButton3_1").Find("ImageIcon").GetComponent<Image>();
        _answerButtonImg3_2 = _answers3Panel.transform.Find("AnswerButton3_2").Find("ImageIcon").GetComponent<Image>();
        _answerButtonImg3_3 = _answers3Panel.transform.Find("AnswerButton3_3").Find("ImageIcon").GetComponent<Image>();

        _questionVisualPanel = QuestionPanel.transform.Find("QuestionVisualPanel").gameObject;
        _visualHintTarget = _questionVisualPanel.transform.Find("VisualHintTarget").gameObject;
        _visualHintPanel = _visualHintTarget.transform.Find("VisualHintPanel").gameObject;
        _questionTextPanel = _questionVisualPanel.transform.Find("QuestionTextPanel").gameObject;
        _soundButton = _questionTextPanel.transform.Find("SoundButton").gameObject;
        _standaloneVisualPanel = _questionVisualPanel.transform.Find("StandaloneVisualPanel").gameObject;
        _qtextPanel = _standaloneVisualPanel.transform.Find("QText").gameObject;
        _rotationText1 = _standaloneVisualPanel.transform.Find("RotationText1").GetComponent<TextMeshProUGUI>();
        _rotationText2 = _standaloneVisualPanel.transform.Find("RotationText2").GetComponent<TextMeshProUGUI>();

        //Grid Color Variables
        _stdColorgridField = new Color(0.53f, 0.79f, 0.97f);
        _highlightColorgridField = new Color(0.22f, 0.50f, 0.90f);
        _wrongColorgridField = new Color(0.80f, 0f, 0f);
        _correctColorgridField = new Color(0.31f, 0.71f, 0.02f);

        //Math Symbol Question Assets
        _symbolAdd = Resources.Load<Sprite>("Syranex/Images/math_plus");
        _symbolSubtract = Resources.Load<Sprite>("Syranex/Images/math_subtraction");
        _symbolMultiply = Resources.Load<Sprite>("Syranex/Images/math_multiplication");
        _symbolDivide = Resources.Load<Sprite>("Syranex/Images/math_divide");
        _symbolFraction = Resources.Load<Sprite>("Syranex/Images/math_fraction");
        _symbolDifferent = Resources.Load<Sprite>("Syranex/Images/math_lessgreat");

        //Feedback Question Assets
        _sliderFeedbackCorrectMid = Resources.Load<Sprite>("Syranex/Feedback/SliderFieldCorrectMid");
        _sliderFeedbackCorrectLeftBot = Resources.Load<Sprite>("Syranex/Feedback/SliderFieldCorrectLeftBot");
        _sliderFeedbackCorrectRightTop = Resources.Load<Sprite>("Syranex/Feedback/SliderFieldCorrectRightTop");
        _sliderFeedbackWrongMid = Resources.Load<Sprite>("Syranex/Feedback/SliderFieldWrongMid");
        _sliderFeedbackWrongLeftBot = Resources.Load<Sprite>("Syranex/Feedback/SliderFieldWrongLeftBot");
        _sliderFeedbackWrongRightTop = Resources.Load<Sprite>("Syranex/Feedback/SliderFieldWrongRightTop");
        _inputfieldFeedbackCorrect = Resources.Load<Sprite>("Syranex/Feedback/TextFieldCorrect");
        _inputfieldFeedbackWrong = Resources.Load<Sprite>("Syranex/Feedback/TextFieldWrong");
        _multipleChoiceButtonPressed = Resources.Load<Sprite>("Syranex/Feedback/pressedYellow");
        _multipleChoiceCorrect = Resources.Load<Sprite>("Syranex/Feedback/multipleChoiceCorrect");
        _multipleChoiceWrong = Resources.Load<Sprite>("Syranex/Feedback/multipleChoiceWrong");
        _disabledSmallButton = Resources.Load<Sprite>("Syranex/Feedback/DisabledSmallButton");
        _disabledStdButton = Resources.Load<Sprite>("Syranex/Feedback/DisabledStdButton");

        //Shader
        _shaderYellow = Resources.Load<Material>("Syranex/Material/SyranexYellow");
        _shaderYellowHighlight = Resources.Load<Material>("Syranex/Material/SyranexYellowHighlight");
        _shaderRed = Resources.Load<Material>("Syranex/Material/SyranexRed");
        _shaderGreen = Resources.Load<Material>("Syranex/Material/SyranexGreen");
        _shaderBlueYellow = Resources.Load<Material>("Syranex/Material/SyranexBlueYellow");
        _shaderBlueOrange = Resources.Load<Material>("Syranex/Material/SyranexBlueOrange");
        _shaderOrangeHighlight = Resources.Load<Material>("Syranex/Material/SyranexOrangeHighlight");
        _shaderOrange = Resources.Load<Material>("Syranex/Material/SyranexOrange");
    }

    /// <summary>
    /// Counts up only while the cancel panel is open. Once more than five seconds pass, the flag is
    /// cleared before confirming so the confirm fires once. The cast requires the reward system
    /// instance to be SyranexRewardSystemMath.
    /// </summary>
    private void Update()
    {
        if (_startCancelTimer == true)
        {
            _cancelTimer += Time.deltaTime;
            var _cancelPeriod = 5;

            if (_cancelTimer > _cancelPeriod)
            {
                _startCancelTimer = false;
                ((SyranexRewardSystemMath) SyranexRewardSystem.INSTANCE).ConfirmCancelButton();
            }
        }
    }

    public override Subject.SubjectType GetSubjectType()
    {
        return Subject.SubjectType.math;
    }

    /// <summary>
    /// Coroutine that prepares the screen for CurrentQuestion. It reads the player's question
    /// style, draws the progress bar, loads visual-hint JSON when needed, writes the formatted
    /// texts and rotation images, and then calls SetupQuestion. After that it plays the voice-over
    /// for young grades, optionally waits out the load screen, and only at the end restarts the
    /// answer timer.
    /// </summary>
    protected override IEnumerator ShowQuestion(bool showLoadScreen)
    {
        // Read fresh for every question; SetupQuestion, GridButtonPressed and DoneButtonPressed
        // branch on this value later.
        _subtopicQuestionStyle = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().questionStyle;

        //fill question counter progress bar
        RectTransform _questionCounterBar = _questionCounterProgressBar.transform.Find("Progress").GetComponent<RectTransform>();
        // The full bar is the first child of Progress. Its size is the reference, and the visible
        // Progress rect is shrunk to a fraction of it.
        RectTransform _questionCounterBarFull = _questionCounterBar.transform.GetChild(0).GetComponent<RectTransform>();
        var counter = SyranexRewardSystem.INSTANCE.GetQuestionCounterProgress();
        // Shows the counter as a percentage, for example 0.25 becomes "25%".
        _questionCounterProgressBar.transform.Find("ProgressText").GetComponent<Text>().text = (counter * 100) + "%";
        // Only a fraction strictly between 0 and 1 is drawn. Portrait scales the width, while
        // landscape takes width from the full bar's height and height from its width times the
        // fraction. For example, a 400x40 full bar at 0.25 gives 100x40 in portrait and 40x100 in
        // landscape. Otherwise the length axis is set to 0.
        if (counter < 1f && counter > 0f)
        {
            if (SyranexSetupController.Instance.IsPortraitMode)
                _questionCounterBar.GetComponent<RectTransform>().sizeDelta = new Vector2(_questionCounterBarFull.sizeDelta.x * counter, _questionCounterBarFull.sizeDelta.y);
            else
                _questionCounterBar.GetComponent<RectTransform>().sizeDelta = new Vector2(_questionCounterBarFull.sizeDelta.y, _questionCounterBarFull.sizeDelta.x * counter);

            _questionCounterBar.GetComponent<RectMask2D>().enabled = true;
            _questionCounterBar.transform.GetChild(0).GetComponent<Image>().enabled = true;
        }
        else
        {
            if (SyranexSetupController.Instance.IsPortraitMode)
                _questionCounterBar.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _questionCounterBarFull.sizeDelta.y);
            else
                _questionCounterBar.GetComponent<RectTransform>().sizeDelta = new Vector2(_questionCounterBarFull.sizeDelta.y, 0);
        }

        SyranexAudioManager.PlayMusic = false;

        _visualHintTarget.gameObject.SetActive(false);
        QuestionPanel.SetActive(true);
        Question questionToAnswer = CurrentQuestion;

        //load visual hint setup from json
        if (_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.questionvh)
            PrepareTemplate(CurrentQuestion);

        //load visual hint from json
        if ((_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.switched && CurrentQuestion.sqList.Count <= 1) || _subtopicQuestionStyle == QuestionStyle.QuestionStyleType.questionvh || CurrentQuestion.tag == "grid")
        {
            // Builds the path from the lowercased tag and hint name, for example tag "Grid" and
            // name "Count3" give "Syranex/VisualHints/Json/grid/count3". A missing asset leaves
            // data null and data.text throws. The decoded table is what SetupQuestion passes to
            // VisualHintCreator for grid questions.
            var data = (TextAsset) Resources.Load("Syranex/VisualHints/Json/" + CurrentQuestion.tag.ToLower() + "/" + CurrentQuestion.VHName.ToLower(), typeof(TextAsset));
            _questionHash = (Hashtable) JsonTools.Json.JsonDecode(data.text);

            if (showLoadScreen)
                yield return new WaitForSeconds(0.1f);
        }

        // Called before any FormatQuestionText call for this question, so the formatting that
        // follows starts from this question's state.
        SyranexSpriteManager.ResetForNextQuestion(true, CurrentQuestion);

        //setting question text
        string q_question = SyranexSpriteManager.FormatQuestionText(CurrentQuestion.text, CurrentQuestion.categoryIdQuestion, CurrentQuestion);
        // SetupQuestion later searches this text for "?" and the X value, so it has to be written
        // before SetupQuestion runs.
        _questionTextPanel.transform.Find("QuestionText").GetComponent<TextMeshProUGUI>().text = q_question;

        // Empty where the question is in QuestionText, so no style keeps the last question's text.
        string q_text = SyranexSpriteManager.FormatQuestionText(CurrentQuestion.qText, CurrentQuestion.categoryIdVh, CurrentQuestion);
        _standaloneVisualPanel.transform.Find("QText").GetComponent<TextMeshProUGUI>().text = q_text;

        // Both the angle key and the image key are needed. The angle is negated into the z
        // rotation, so "90" becomes -90 degrees. If the angle does not parse, neither the text nor
        // the rotation is changed.
        if (CurrentQuestion.varVals.ContainsKey("rotationOne") && CurrentQuestion.varVals.ContainsKey("rotationOneImage"))
        {
            int rotationAngle = 0;
            if (int.TryParse(CurrentQuestion.varVals["rotationOne"], out rotationAngle))
            {
                _rotationText1.transform.eulerAngles = new Vector3(0f, 0f, -rotationAngle);
                _rotationText1.text = "<sprite=\"Syranex/largeClocksheet1\" name="+ CurrentQuestion.varVals["rotationOneImage"] + ">";
            }
        }
        else
            _rotationText1.text = "";

        // Same handling as the first rotation image, applied to RotationText2.
        if (CurrentQuestion.varVals.ContainsKey("rotationTwo") && CurrentQuestion.varVals.ContainsKey("rotationTwoImage"))
        {
            int rotationAngle = 0;
            if (int.TryParse(CurrentQuestion.varVals["rotationTwo"], out rotationAngle))
            {
                _rotationText2.transform.eulerAngles = new Vector3(0f, 0f, -rotationAngle);
                _rotationText2.text = "<sprite=\"Syranex/largeClocksheet1\" name=" + CurrentQuestion.varVals["rotationTwoImage"] + ">";
            }
        }
        else
            _rotationText2.text = "";

        // Must come after both texts are set, because SetupQuestion reads them to find the "?"
        // placeholder.
        SetupQuestion(questionToAnswer);

        // Play question sounds for lower grade levels
        _soundButton.SetActive(true);
        // The sound button is shown first and then hidden for grade 3 and up. For lower grades the
        // voice-over plays at once, and PlayQuestionSound may still hide the button if the sound
        // is missing.
        if (MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade() < 3)
        {
            PlayQuestionSound();
        }
        else
        {
            _soundButton.SetActive(false);
        }

        // With a load screen, waits briefly, hides the working screen, then gives 1.5 seconds
        // before the question counts as started.
        if (showLoadScreen)
        {
            yield return new WaitForSeconds(0.1f);
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
            yield return new WaitForSeconds(1.5f);
        }
        
        yield return new WaitForEndOfFrame();

        //reset time for next question
        _questionAnswerTimes.Clear();
        // The timer restarts only after all waits, so load and intro time are not counted in the
        // answer times that NextSubquestion records.
        _questionStartTime = Time.time;
    }

    public void PlayQuestionSound()
    {
        //Play question sounds for all grade levels
        if (!string.IsNullOrEmpty(CurrentQuestion.audio))
        {
            // SoundNotFound is checked right after the play call, so the button is hidden as soon
            // as this question's clip turns out to be missing.
            SyranexAudioManager.Instance.PlayVoiceOverSound(CurrentQuestion.audio);
            
            if (SyranexAudioManager.SoundNotFound)
                _soundButton.SetActive(false);
        }
    }

    /// <summary>
    /// Waits one frame, then reloads the same hint JSON path that ShowQuestion uses into
    /// _questionHash. For the "height" tag the table is left unchanged.
    /// </summary>
    protected override IEnumerator LoadVisualHintTemplate()
    {
        yield return new WaitForEndOfFrame();

        var path = "Syranex/VisualHints/Json/" + CurrentQuestion.tag.ToLower() + "/" + CurrentQuestion.VHName.ToLower();
        if (!CurrentQuestion.tag.ToLower().Equals("height")) {
            // Load question data
            var data = (TextAsset) Resources.Load(path, typeof(TextAsset));
            _questionHash = (Hashtable) JsonTools.Json.JsonDecode(data.text);
        }
    }

    /// <summary>
    /// Hides the correct-answer markers and clears the visual hint panel, waits a frame, then hides
    /// the question panel before asking the reward system for the next question.
    /// </summary>
    protected override IEnumerator Reset()
    {
        HideCorrectAnswer();
        VisualHintCreator.ResetPanel();

        yield return new WaitForEndOfFrame();

        QuestionPanel.SetActive(false);
        SyranexRewardSystem.INSTANCE.GoToNextQuestion();
    }

    private void HideCorrectAnswer()
    {
        _correctImage2_1.SetActive(false);
        _correctImage2_2.SetActive(false);
        _correctImage3_1.SetActive(false);
        _correctImage3_2.SetActive(false);
        _correctImage3_3.SetActive(false);
    }

    /// <summary>
    /// Loads and decodes the setup JSON from the "setup" subfolder of the hint path. Any failure,
    /// such as a missing asset making data null or a failed cast, is caught and reported through
    /// SyranexError, with the path or the empty-path note in the message, and also logged.
    /// </summary>
    protected override void PrepareTemplate(Question question)
    {
        string path = "";
        Hashtable qHash = null;

        try
        {
            path = "Syranex/VisualHints/Json/" + question.tag.ToLower() + "/setup/" + question.VHName.ToLower();

            var data = (TextAsset) Resources.Load(path, typeof(TextAsset));
            qHash = (Hashtable) JsonTools.Json.JsonDecode(data.text);
        }
        catch (Exception e)
        {
            if (qHash != null) SyranexError.ThrowSyranexError(e.Message, qHash, new System.Diagnostics.StackTrace(), true);
            else SyranexError.ThrowSyranexError(e.Message, "qHash hashtable is null. loadTemplateString" + (string.IsNullOrEmpty(path) ? " is empty." : ": " + path), new System.Diagnostics.StackTrace(), true);
            Debug.LogError(e.Message + " " + e.StackTrace);
        }
    }

    /// <summary>
    /// Starts every question as MultiChoice, sets the header icon and the cancel button, and hides
    /// every answer container. It then turns on exactly one mode: a grid for "grid" tags, otherwise
    /// a bar, keypad, or two- or three-option buttons. It ends by hiding the chosen mode's next
    /// button.
    /// </summary>
    protected override void SetupQuestion(Question questionToAnswer)
    {
        _questionAnswerType = AnswerType.MultiChoice;

        //Questions frequently asked
        if (SyranexRewardSystem.INSTANCE.IsSingleQuestions())
        {
            // Single questions get the compulsory icon and no cancel button. Otherwise the icon is
            // the revive or the shop icon, and cancel is offered.
            _questionIconImage.sprite = SyranexRewardSystem.INSTANCE.CompulsoryIconImage;
            _cancelButton.SetActive(false);
        }
        else
        {
            if (SyranexRewardSystem.INSTANCE.IsReviveQuestions())
                _questionIconImage.sprite = SyranexRewardSystem.INSTANCE.ReviveIconImage;
            else
                _questionIconImage.sprite = SyranexRewardSystem.INSTANCE.ShopIconImage;
            
            _cancelButton.SetActive(true);
        }
        
        _questionTextPanel.SetActive(true);
        _cancelPanel.SetActive(false);
        _startCancelTimer = false;
        _bar.SetActive(false);
        _textBox.SetActive(false);
        _multipleChoiceDone.SetActive(false);
        _answers2Panel.SetActive(false);
        _answers3Panel.SetActive(false);
        _gridAnswerPanel.SetActive(false);

        // These are null before the first question has been set up, hence the checks; afterwards
        // they still point at the previous mode's buttons.
        if (_alternateAnswerButton != null)
            _alternateAnswerButton.gameObject.SetActive(false);
        if (_alternateNextButton != null)
            _alternateNextButton.gameObject.SetActive(false);

        if (CurrentQuestion.tag == "grid")
        {
            ClearAllLists();
            // Clears the entity lists first, so they hold only this question's characters,
            // obstacles and so on when the visual is built from _questionHash.
            VisualHintCreator.SetupQuestionVisual(_questionHash, CurrentQuestion, SyranexSetupController.Instance.GetSyranexSettings(), _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityPathways, _questionEntityLocations);

            _visualHintTarget.SetActive(true);
            _visualHintPanel.SetActive(true);
            _standaloneVisualPanel.SetActive(false);

            _gridAnswerPanel.SetActive(true);

            // Grid questions answer through the panel's DoneButton. It starts greyed out until
            // GridButtonPressed counts at least one selected cell.
            _alternateAnswerButton = _gridAnswerPanel.transform.Find("DoneButton").GetComponent<Button>();
            _alternateAnswerButton.gameObject.SetActive(true);
            _alternateNextButton = _gridAnswerPanel.transform.Find("NextButton").GetComponent<Button>();
            _alternateNextButton.gameObject.SetActive(false);

            ToggleButton(_alternateAnswerButton.gameObject, false);
            _buttonsHighlighted = 0;

            //grid questions
            if (_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.vhgrid_multichoice)
            {
                // Option j labels grid child j, so options must have at least as many entries as
                // the grid has children.
                _buttonsGrid = _visualHintPanel.transform.Find("gridbuttons").gameObject;
                SyranexSpriteManager.ResetForNextQuestion(false, CurrentQuestion);

                int _childCount = _buttonsGrid.transform.childCount;
                int _maxNumberLength = 0;
                for (int j = 0; j < _childCount; j++)
                {
                    var childLocal = _buttonsGrid.transform.GetChild(j).gameObject;
                    var textComponent = childLocal.transform.Find("Text").GetComponent<TextMeshProUGUI>();
                    textComponent.text = SyranexSpriteManager.FormatQuestionText(CurrentQuestion.options[j], CurrentQuestion.categoryIdVh, CurrentQuestion);
                    // Tracks the longest label that has no rich-text tag. For options "7", "12"
                    // and "105", _maxNumberLength ends at 3, which picks the font size in
                    // SameFontSizeForNumbersInGrid.
                    if (!textComponent.text.Contains("<") && textComponent.text.Length > _maxNumberLength)
                    {
                        _maxNumberLength = textComponent.text.Length;
                    }
                    childLocal.GetComponent<Button>().onClick.AddListener(delegate { GridButtonPressed(childLocal); });
                }
                SameFontSizeForNumbersInGrid(_childCount, _maxNumberLength);
            }
            else if (_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.vhgrid_colorgrid)
            {
                _buttonsGrid = _visualHintPanel.transform.Find("colorgrid").gameObject;

                // When "show" is "1", one mirror line is hidden according to the "mirror" value.
                // For a horizontal mirror the Horizontal line is also rotated 90 degrees.
                if (CurrentQuestion.varVals["show"] == "1")
                {
                    if (CurrentQuestion.varVals["mirror"] == "vertical")
                    {
                        _visualHintPanel.transform.Find("Horizontal").gameObject.SetActive(false);
                    }
                    else if (CurrentQuestion.varVals["mirror"] == "horizontal")
                    {
                        _visualHintPanel.transform.Find("Vertical").gameObject.SetActive(false);
                        _visualHintPanel.transform.Find("Horizontal").transform.Rotate(0, 0, 90);
                    }
                }

                // Takes the number before the "x" in values like "6x4", which gives 6. This is the
                // row length used to split the cells into halves.
                var gridSize = int.Parse(CurrentQuestion.varVals["gridsize"].Split('x')[0]);
                int subt = 0;
                for (int j = 0; j < _buttonsGrid.transform.childCount; j++)
                {
                    var childLocal = _buttonsGrid.transform.GetChild(j).gameObject;
                    if (CurrentQuestion.varVals["mirror"] == "vertical")
                    {
                        // For a vertical mirror, only the right half of each row accepts presses.
                        // With gridSize 4, row 0 enables indices 2 and 3. At j = 4 subt becomes 1,
                        // so row 1 enables 6 and 7, and the others have their Button disabled.
                        if (j >= gridSize / 2 + gridSize * subt && j < gridSize + gridSize * subt)
                            childLocal.GetComponent<Button>().onClick.AddListener(delegate { GridButtonPressed(childLocal); });
                        else
                            childLocal.GetComponent<Button>().enabled = false;

                        if (j > 0 && j == gridSize * subt + gridSize)
                            subt++;
                    }
                    else
                    {
                        // For other mirrors, only the second half of the children in order accepts
                        // presses.
                        if (j >= _buttonsGrid.transform.childCount / 2)
                            childLocal.GetComponent<Button>().onClick.AddListener(delegate { GridButtonPressed(childLocal); });
                        else
                            childLocal.GetComponent<Button>().enabled = false;
                    }
                }
            }
        }
        else //multiple choice questions
        {
            // Standalone questions show the stand-alone visual and hide the grid hint.
            _visualHintTarget.SetActive(false);
            _visualHintPanel.SetActive(false);
            _standaloneVisualPanel.SetActive(true);

            _qtextQuestionmark = false;
            _ttextQuestionMark = false;

            //Bar question type
            bool barQ = false;
            bool textboxQ = false;
            float n;
            // Only when the correct option's text parses as a number can inputMethod switch the
            // question to a keypad or bar. Non-numeric answers fall through to the two- or
            // three-option buttons.
            if (float.TryParse(questionToAnswer.options[questionToAnswer.answer[0]], out n))
            {
                if (questionToAnswer.inputMethod.Equals("textbox"))
                    textboxQ = true;
                else if (questionToAnswer.inputMethod.Equals("bar"))
                {
                    barQ = true;
                    _barSliderSound = false;
                }
            }
            
            // QText is checked first. QuestionText is used only if it contains both "?" and the
            // question's X value. The matched text is kept as the template that answer handlers
            // fill in.
            if (_qtextPanel.GetComponent<TextMeshProUGUI>().text.Contains("?"))
            {
                _qtextQuestionmark = true;
                _alternativeQuestionText = _qtextPanel.GetComponent<TextMeshProUGUI>().text;
            }
            else if (_questionTextPanel.transform.Find("QuestionText").GetComponent<TextMeshProUGUI>().text.Contains("?") && CurrentQuestion.varVals.TryGetValue("X", out var xValue) && _questionTextPanel.transform.Find("QuestionText").GetComponent<TextMeshProUGUI>().text.Contains(xValue))
            {
                _ttextQuestionMark = true;
                _alternativeQuestionText = _questionTextPanel.transform.Find("QuestionText").GetComponent<TextMeshProUGUI>().text;
            }

            // Cleared so keypad grading and live text updates begin from an empty entry.
            _alternativeQuestionAnswer = "";

            ResetFeedbackObjectsForNextQuestion();

            if (barQ)
            {
                _questionAnswerType = AnswerType.Slider;
                _answerSlider.interactable = true;
                // The slider range comes from the first and last options parsed as integers. A
                // non-integer option such as "2.5" makes int.Parse throw.
                int min = int.Parse(questionToAnswer.options[0]);
                int max = int.Parse(questionToAnswer.options[questionToAnswer.options.Count - 1]);
                _answerSlider.GetComponent<SyranexQuestionSlider>().SetupNumbers(min, max, true);

                _answerSlider.minValue = min;
                _answerSlider.maxValue = max;
                _answerSlider.value = min;

                // Puts the unfilled template back so the "?" shows until the slider moves.
                if (_qtextQuestionmark)
                    _qtextPanel.GetComponent<TextMeshProUGUI>().text = _alternativeQuestionText;
                else if (_ttextQuestionMark)
                    _questionTextPanel.GetComponentInChildren<TextMeshProUGUI>().text = _alternativeQuestionText;

                _answerSlider.handleRect.parent.Find("HandleShadow").gameObject.SetActive(false);
                _bar.gameObject.SetActive(true);
                // In bar mode the confirm button starts available, while the next button stays
                // greyed and hidden until feedback is shown.
                _alternateNextButton = _bar.transform.Find("NextButton").GetComponent<Button>();
                _alternateAnswerButton = _bar.transform.Find("ConfirmButton").GetComponent<Button>();
                ToggleButton(_alternateNextButton.gameObject, false);
                _alternateAnswerButton.gameObject.SetActive(true);
            }
            else if (textboxQ)
            {
                _questionAnswerType = AnswerType.InputField;
                var grade = MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade();
                var charLimit = 0;
                // Entry length depends on grade: 0 allows 2 characters, 1 allows 4, 2 allows 5,
                // and any other grade allows 6.
                switch (grade)
                {
                    case 0:
                        charLimit = 2;
                        break;
                    case 1:
                        charLimit = 4;
                        break;
                    case 2:
                        charLimit = 5;
                        break;
                    default:
                        charLimit = 6;
                        break;
                }

                _textBox.transform.Find("InputField").GetComponent<InputField>().characterLimit = charLimit;

                var indexPanel = _textBox.transform.Find("IndexPanel");
                _textBox.gameObject.SetActive(true);
                _alternateAnswerButton = _textBox.transform.Find("ConfirmButton").GetComponent<Button>();
                _alternateNextButton = _textBox.transform.Find("NextButton").GetComponent<Button>();

                // Re-enables every keypad key, and gives keys named with "Number" back the sprite
                // saved in _activeButtonSprite by the last ToggleButton disable.
                for (int k = 0; k < indexPanel.transform.childCount; k++)
                {
                    indexPanel.transform.GetChild(k).GetComponent<Button>().enabled = true;

                    if (_activeButtonSprite != null && indexPanel.transform.GetChild(k).name.Contains("Number"))
                        indexPanel.transform.GetChild(k).GetComponent<Image>().sprite = _activeButtonSprite;

                    ToggleButton(indexPanel.transform.GetChild(k).gameObject, true);
                }

                _answerInputField.text = "";

                // Restores the delete key's sprite saved after an earlier wrong answer, then greys
                // delete and confirm until AlternativeValueChange sees a non-empty entry.
                if (_deleteButtonSprite != null)
                    indexPanel.Find("DeleteButton").GetComponent<Image>().sprite = _deleteButtonSprite;

                ToggleButton(indexPanel.Find("DeleteButton").gameObject, false);
                ToggleButton(_alternateAnswerButton.gameObject, false);
                _alternateAnswerButton.gameObject.SetActive(true);
            }
            else if (questionToAnswer.options.Count == 2)
            {
                // Two options fill the Answers2 row. The confirm button stays greyed until
                // MultipleChoiceButtonPressed records a choice.
                _multipleChoiceDone.SetActive(true);
                _answers2Panel.SetActive(true);
                ResetMultipleChoiceAnswers(_answers2Panel.transform);

                _alternateAnswerButton = _multipleChoiceDone.transform.Find("ConfirmButton").GetComponent<Button>();
                _alternateNextButton = _multipleChoiceDone.transform.Find("NextButton").GetComponent<Button>();

                ToggleButton(_alternateAnswerButton.gameObject, false);
                _alternateAnswerButton.gameObject.SetActive(true);

                string optionA = questionToAnswer.options[0];
                string optionB = questionToAnswer.options[1];

                optionA = SyranexSpriteManager.FormatQuestionText(optionA, CurrentQuestion.categoryIdVh, CurrentQuestion);
                optionB = SyranexSpriteManager.FormatQuestionText(optionB, CurrentQuestion.categoryIdVh, CurrentQuestion);

                _answerButtonText2_1.text = optionA;
                _answerButtonText2_2.text = optionB;
                
                StartCoroutine(SetAnswerTextSize(new [] { _answerButtonText2_1, _answerButtonText2_2 }));
            }
            else if (questionToAnswer.options.Count == 3)
            {
                // Three options fill the Answers3 row with the same confirm and next buttons as
                // the two-option row.
                _multipleChoiceDone.SetActive(true);
                _answers3Panel.SetActive(true);
                ResetMultipleChoiceAnswers(_answers3Panel.transform);
                _alternateAnswerButton = _multipleChoiceDone.transform.Find("ConfirmButton").GetComponent<Button>();
                _alternateNextButton = _multipleChoiceDone.transform.Find("NextButton").GetComponent<Button>();
                ToggleButton(_alternateAnswerButton.gameObject, false);
                _alternateAnswerButton.gameObject.SetActive(true);

                string optionA = questionToAnswer.options[0];
                string optionB = questionToAnswer.options[1];
                string optionC = questionToAnswer.options[2];
                
                optionA = SyranexSpriteManager.FormatQuestionText(optionA, CurrentQuestion.categoryIdVh, CurrentQuestion);
                optionB = SyranexSpriteManager.FormatQuestionText(optionB, CurrentQuestion.categoryIdVh, CurrentQuestion);
                optionC = SyranexSpriteManager.FormatQuestionText(optionC, CurrentQuestion.categoryIdVh, CurrentQuestion);

                // At sublevel 1 each option is a numeric code shown as a symbol, and text is
                // cleared. "4" or "4.0" becomes 4 and selects the multiply sprite; a non-numeric
                // option makes float.Parse throw.
                if (questionToAnswer.sublevel == 1)
                {
                    _answerButtonText3_1.text = "";
                    _answerButtonText3_2.text = "";
                    _answerButtonText3_3.text = "";
                    _answerButtonImg3_1.enabled = true;
                    _answerButtonImg3_2.enabled = true;
                    _answerButtonImg3_3.enabled = true;

                    _answerButtonImg3_1.sprite = GetSymbolSpriteFromInt((int)float.Parse(optionA));
                    _answerButtonImg3_2.sprite = GetSymbolSpriteFromInt((int)float.Parse(optionB));
                    _answerButtonImg3_3.sprite = GetSymbolSpriteFromInt((int)float.Parse(optionC));
                }
                else
                {
                    _answerButtonText3_1.text = optionA;
                    _answerButtonText3_2.text = optionB;
                    _answerButtonText3_3.text = optionC;
                    StartCoroutine(SetAnswerTextSize(new [] { _answerButtonText3_1, _answerButtonText3_2, _answerButtonText3_3 }));
                    _answerButtonImg3_1.enabled = false;
                    _answerButtonImg3_2.enabled = false;
                    _answerButtonImg3_3.enabled = false;
                }
            }
        }
        
        // Runs for every mode, so whichever next button was assigned above starts greyed and
        // hidden.
        ToggleButton(_alternateNextButton.gameObject, false);
        _alternateNextButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets one fixed font size for all grid labels, chosen from the first label's shape, the grid
    /// size and the longest plain label. The sizes apply only when the first label has no tags or
    /// contains "&lt;nobr&gt;"; otherwise auto-sizing is left as it was.
    /// </summary>
    private void SameFontSizeForNumbersInGrid(int childCount, int maxNumberLength)
    {
        var childLocal = _buttonsGrid.transform.GetChild(0).transform.Find("Text").GetComponent<TextMeshProUGUI>();
        var operatorCount = 0;
        var operationSymbol = ' ';
        float fSize = 0;
        // The operator is the first of "+", "-", "x" or ":" found in the first label only. With
        // none found, the symbol stays a space and spaces are counted instead.
        if (childLocal.text.Contains("<nobr>") || !childLocal.text.Contains("<"))
        {
            if (childLocal.text.Contains("+"))
            {
                operationSymbol = '+';
            }
            else if (childLocal.text.Contains("-"))
            {
                operationSymbol = '-';
            }
            else if (childLocal.text.Contains("x"))
            {
                operationSymbol = 'x';
            }
            else if (childLocal.text.Contains(":"))
            {
                operationSymbol = ':';
            }

            // Split length minus one counts operator occurrences. "3+4" gives one; "1+2+3" gives
            // two; "12" with the space symbol gives zero. A lone negative number such as "-5" also
            // counts as one.
            operatorCount = childLocal.text.Split(operationSymbol).Length - 1;
            // One operator, two operators, or an "=" sign each have their own size, with separate
            // values for nine-cell grids and for any other count.
            if (operatorCount == 1)
            {
                if (childCount == 9)
                    fSize = 87.85f;
                else
                    fSize = 140.2f;
            }
            else if (operatorCount == 2)
            {
                if (childCount == 9)
                    fSize = 55.25f;
                else
                    fSize = 67.45f;
            }
            else if (childLocal.text.Contains("="))
            {
                if (childCount == 9)
                    fSize = 40.45f;
                else
                    fSize = 64.55f;
            }
            else
            {
                // Plain numbers are sized by the longest label. One and two digits share a size,
                // and four or more share the default, for example a three-digit maximum on nine
                // cells uses 142.9.
                if (childCount == 9)
                    switch (maxNumberLength)
                    {
                        case 1:
                            fSize = 194.35f;
                            break;
                        case 2:
                            fSize = 194.35f;
                            break;
                        case 3:
                            fSize = 142.9f;
                            break;
                        case 4:
                            fSize = 107.2f;
                            break;
                        default:
                            fSize = 107.2f;
                            break;
                    }
                else
                    switch (maxNumberLength)
                    {
                        case 1:
                            fSize = 310.1f;
                            break;
                        case 2:
                            fSize = 310.1f;
                            break;
                        case 3:
                            fSize = 228f;
                            break;
                        case 4:
                            fSize = 171f;
                            break;
                        case 5:
                            fSize = 153.6f;
                            break;
                        default:
                            fSize = 153.6f;
                            break;
                    }
            }

            // Auto-sizing is turned off so the fixed size sticks, and ForceMeshUpdate applies it
            // to the mesh at once.
            for (int j = 0; j < childCount; j++)
            {
                _buttonsGrid.transform.GetChild(j).transform.Find("Text").GetComponent<TextMeshProUGUI>().enableAutoSizing = false;
                _buttonsGrid.transform.GetChild(j).transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize = fSize;
                _buttonsGrid.transform.GetChild(j).transform.Find("Text").GetComponent<TextMeshProUGUI>().ForceMeshUpdate();
            }
        }
    }

    /// <summary>
    /// Re-enables the Button component of every child of the row. Children named with "Answer" get
    /// back the saved active sprite and full tint, but only once ToggleButton has saved one.
    /// </summary>
    private void ResetMultipleChoiceAnswers(Transform panel)
    {
        for (int j = 0; j < panel.transform.childCount; j++)
        {
            panel.transform.GetChild(j).GetComponent<Button>().enabled = true;

            if (_activeButtonSprite != null && panel.transform.GetChild(j).name.Contains("Answer"))
            {
                panel.transform.GetChild(j).Find("Image").GetComponent<Image>().sprite = _activeButtonSprite;
                ToggleButton(panel.transform.GetChild(j).gameObject, true);
            }
        }
    }

    /// <summary>
    /// Puts the saved sprites back on the last correct and wrong feedback objects. Answer buttons
    /// keep their sprite on an "Image" child, while the input field and slider numbers keep it on
    /// their own Image.
    /// </summary>
    private void ResetFeedbackObjectsForNextQuestion()
    {
        if (_feedbackGameobjectCorrect != null)
        {
            if(_feedbackGameobjectCorrect.transform.Find("Image") != null)
                _feedbackGameobjectCorrect.transform.Find("Image").GetComponent<Image>().sprite = _feedbackSpriteCorrect;
            else
                _feedbackGameobjectCorrect.GetComponent<Image>().sprite = _feedbackSpriteCorrect;
        }

        if (_feedbackGameobjectWrong != null)
        {
            if (_feedbackGameobjectWrong.transform.Find("Image") != null)
                _feedbackGameobjectWrong.transform.Find("Image").GetComponent<Image>().sprite = _feedbackSpriteWrong;
            else
                _feedbackGameobjectWrong.GetComponent<Image>().sprite = _feedbackSpriteWrong;
        }
    }
    
    /// <summary>
    /// Shows a button as usable or greyed and sets Button.interactable to match. Disabling a button
    /// other than the current confirm, next or delete button first saves its sprite in
    /// _activeButtonSprite, then swaps in the standard or small disabled sprite.
    /// </summary>
    private void ToggleButton(GameObject go, bool show)
    {
        var alpha = new Color(0.78f, 0.78f, 0.78f, 0.5f);
        var alpha1 = new Color(0.78f, 0.78f, 0.78f, 1f);
        var alpha2 = Color.white;

        // Both _alternateAnswerButton and _alternateNextButton are dereferenced here, so they must
        // be assigned before any call.
        if (_alternateAnswerButton.gameObject != go && _alternateNextButton.gameObject != go && !go.name.Equals("DeleteButton") && show == false)
        {
            if(go.name.Contains("AnswerButton3") || go.name.Contains("AnswerButton2"))
            {
                _activeButtonSprite = go.transform.Find("Image").GetComponent<Image>().sprite;
                go.transform.Find("Image").GetComponent<Image>().sprite = _disabledStdButton;
            }
            else
            {
                _activeButtonSprite = go.GetComponent<Image>().sprite;
                // Buttons whose sprite name contains "std" get the standard disabled sprite; any
                // other sprite gets the small one.
                if(go.GetComponent<Image>().sprite.name.Contains("std"))
                    go.GetComponent<Image>().sprite = _disabledStdButton;
                else
                    go.GetComponent<Image>().sprite = _disabledSmallButton;
            }
        }

        // Picture, Text and Image children, when present, are tinted grey at half alpha when
        // disabled and white when enabled.
        if (show == false)
        {
            if (go.transform.Find("Picture") != null)
                go.transform.Find("Picture").GetComponent<Image>().color = alpha;

            if (go.transform.Find("Text") != null)
                go.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = alpha;

            if (go.transform.Find("Image") != null)
                go.transform.Find("Image").GetComponent<Image>().color = alpha;
        }
        else
        {
            if (go.transform.Find("Picture") != null)
                go.transform.Find("Picture").GetComponent<Image>().color = alpha2;

            if (go.transform.Find("Text") != null)
                go.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = alpha2;

            if (go.transform.Find("Image") != null)
                go.transform.Find("Image").GetComponent<Image>().color = alpha2;
        }

        // The next button's disabled color is set to opaque grey, so it does not fade further when
        // interactable turns false.
        if (_alternateNextButton != null && go == _alternateNextButton.gameObject)
        {
            var butCols = go.GetComponent<Button>().colors;
            butCols.disabledColor = alpha1;
            go.GetComponent<Button>().colors = butCols;
        }

        go.GetComponent<Button>().interactable = show;
    }

    /// <summary>
    /// Maps symbol codes in order: 0 add, 1 subtract, 2 less or greater, 3 fraction, 4 multiply, 5
    /// divide. Any other code falls back to add.
    /// </summary>
    private Sprite GetSymbolSpriteFromInt(int input)
    {
        switch (input)
        {
            case 0: return _symbolAdd;
            case 1: return _symbolSubtract;
            case 2: return _symbolDifferent;
            case 3: return _symbolFraction;
            case 4: return _symbolMultiply;
            case 5: return _symbolDivide;
            default: return _symbolAdd;
        }
    }

    /// <summary>
    /// Picks a random variant 1, 2 or 3, because Random.Range with integers excludes the upper
    /// bound. It appends the variant to the shape's resource name, for example "Cone" with 2 loads
    /// ".../cone2". Any unlisted shape name loads a square-pyramid variant.
    /// </summary>
    private Sprite GetImage(string shape)
    {
        var i = UnityEngine.Random.Range(1, 4);
        var path = i.ToString();
        if (shape.Equals("Circle"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/circle" + path, typeof(Sprite));

        if (shape.Equals("Triangle"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/triangle" + path, typeof(Sprite));

        if (shape.Equals("Square"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/square" + path, typeof(Sprite));

        if (shape.Equals("Rectangle"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/rectangle" + path, typeof(Sprite));

        if (shape.Equals("Parallelogram"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/parellelogram" + path, typeof(Sprite));

        if (shape.Equals("Trapezium"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/trapezoid" + path, typeof(Sprite));

        if (shape.Equals("Pentagon"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/pentagon" + path, typeof(Sprite));

        if (shape.Equals("Hexagon"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/hexagon" + path, typeof(Sprite));

        if (shape.Equals("Octagon"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/octagon" + path, typeof(Sprite));

        if (shape.Equals("Nonagon"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/nonagon" + path, typeof(Sprite));

        if (shape.Equals("Decagon"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/decagon" + path, typeof(Sprite));

        if (shape.Equals("Cylinder"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/cylinder" + path, typeof(Sprite));

        if (shape.Equals("Cone"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/cone" + path, typeof(Sprite));

        if (shape.Equals("Cube"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/cube" + path, typeof(Sprite));

        if (shape.Equals("Rectangular Prism"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/rectangular-prism" + path, typeof(Sprite));

        if (shape.Equals("Sphere"))
            return (Sprite) Resources.Load("Syranex/VisualHints/Images/sphere" + path, typeof(Sprite));

        return (Sprite) Resources.Load("Syranex/VisualHints/Images/square-pyramid" + path, typeof(Sprite));
    }

    /// <summary>
    /// Requires equal counts and that each chosen index is among the correct ones, so order does
    /// not matter. [2,0] matches [0,2]. Only membership is checked, so [0,0] also matches [0,1].
    /// </summary>
    private bool VerifyAnswer(List<int> answer, List<int> correct)
    {
        if (answer.Count == correct.Count)
        {
            for (int i = 0; i < correct.Count; i++)
            {
                if (!correct.Contains(answer[i]))
                    return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts as correct when the given number equals the number of solution cells.
    /// </summary>
    private void NextSubquestion(int answer, List<Vector2> solution)
    {
        bool correct = false;
        if (answer == solution.Count)
        {
            correct = true;
        }

        NextSubquestion(correct);
    }

    /// <summary>
    /// Grades a list of chosen indices against CurrentQuestion.answer. Callers that pass
    /// CurrentQuestion.answer itself always get a correct result.
    /// </summary>
    private void NextSubquestion(List<int> answer)
    {
        bool correct = false;
        if (VerifyAnswer(answer, CurrentQuestion.answer))
        {
            correct = true;
        }

        NextSubquestion(correct);
    }

    /// <summary>
    /// Common end of every answer path. It stops the voice-over and records the elapsed answer
    /// time. It then reports through the grid or standalone animation coroutine, updates the repeat
    /// flag and starts loading the next question.
    /// </summary>
    private void NextSubquestion(bool correct)
    {
        SyranexAudioManager.Instance.StopVoiceOverSound(CurrentQuestion.audio);

        //update time for next question (grid and standalone answers alike)
        _questionAnswerTimes.Add(Time.time - _questionStartTime);
        // The start time is reset here so a later answer in the same session is measured from this
        // answer.
        _questionStartTime = Time.time;

        if (CurrentQuestion.tag == "grid")
            StartCoroutine(DoneButtonPressedAnimation(correct));
        else
        {
            var moreSubQuestions = false;

            StartCoroutine(StandaloneAnimation(moreSubQuestions, correct));
        }

        if (correct)
        {
            _repeatQuestion = false;
        }
        else
        {
            // A correct answer clears the repeat flag. A wrong one flips it, so starting from
            // false the first miss sets it and a second miss clears it again.
            _repeatQuestion = !_repeatQuestion;
        }

        StartCoroutine(LoadNextQuestion());
    }

    /// <summary>
    /// Tells the reward system first, waits 0.2 seconds, then submits the result with the collected
    /// answer times to the question interface.
    /// </summary>
    protected IEnumerator DoneButtonPressedAnimation(bool correct)
    {
        SyranexRewardSystem.INSTANCE.AnsweredQuestion(correct, false);

        yield return new WaitForSeconds(0.2f);

        MonoInterface<QuestionInterface>.GetInstance().AnswerQuestion(CurrentQuestion, correct, new List<int>(), _questionAnswerTimes, 1);
    }

    protected IEnumerator StandaloneAnimation(bool moreSubquestions, bool correct)
    {
        // A wrong multiple-choice answer waits an extra second first when the reward system
        // reports QuestionOverFlow, leaving time for the correct-answer feedback started in
        // AnswerQuestionAlternative.
        if (correct == false && moreSubquestions == false && SyranexRewardSystem.INSTANCE.QuestionOverFlow() && _questionAnswerType == AnswerType.MultiChoice)
        {
            yield return new WaitForSeconds(1f);
        }

        SyranexRewardSystem.INSTANCE.AnsweredQuestion(correct, moreSubquestions == false);

        if (_questionAnswerType == AnswerType.MultiChoice)
        {
            yield return new WaitForSeconds(0.2f);
        }

        MonoInterface<QuestionInterface>.GetInstance().AnswerQuestion(CurrentQuestion, correct, new List<int>(), _questionAnswerTimes, 1); //timeList
    }

    /// <summary>
    /// Handler for a two- or three-option button. Pressing the already-selected button does
    /// nothing. Otherwise it marks this button pressed and resets its siblings, stores the
    /// zero-based choice, enables confirm and fills the "?" placeholder with the button's text.
    /// </summary>
    public void MultipleChoiceButtonPressed(GameObject go)
    {
        Image img = go.transform.Find("Image").GetComponent<Image>();
        if (img.sprite != _multipleChoiceButtonPressed)
        {
            SyranexAudioManager.Instance.Play("buttonclick");
            var previousSprite = img.sprite;
            // The button's sprite from before the press is kept, so feedback can be undone later
            // and the siblings can be reset to it.
            _feedbackSpriteCorrect = previousSprite;

            // The option number is the last character of the button's name, for example
            // "AnswerButton3_2" gives 2, which is stored as index 1.
            var answer = int.Parse(go.name.Substring(go.name.Length - 1));
            var visual = go.transform.parent;

            // Siblings are reset by position: option 1 clears children 1 and 2, option 2 clears 0
            // and 2, and any other clears 0 and 1. Child 2 is touched only in the three-option
            // row.
            if (answer == 1)
            {
                img.sprite = _multipleChoiceButtonPressed;
                visual.GetChild(1).Find("Image").GetComponent<Image>().sprite = previousSprite;
                if (visual.childCount > 2)
                {
                    visual.GetChild(2).Find("Image").GetComponent<Image>().sprite = previousSprite;
                }
            }
            else if (answer == 2)
            {
                img.sprite = _multipleChoiceButtonPressed;
                visual.GetChild(0).Find("Image").GetComponent<Image>().sprite = previousSprite;
                if (visual.childCount > 2)
                {
                    visual.GetChild(2).Find("Image").GetComponent<Image>().sprite = previousSprite;
                }
            }
            else
            {
                img.sprite = _multipleChoiceButtonPressed;
                visual.GetChild(0).Find("Image").GetComponent<Image>().sprite = previousSprite;
                visual.GetChild(1).Find("Image").GetComponent<Image>().sprite = previousSprite;
            }

            _feedbackGameobjectCorrect = go;
            ToggleButton(_alternateAnswerButton.gameObject, true);
            _multipleChoiceAnswer = new List<int>() {answer - 1};

            if (_qtextQuestionmark)
                _qtextPanel.GetComponent<TextMeshProUGUI>().text = _alternativeQuestionText.Replace("?", (go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text));
            else if (_ttextQuestionMark)
                _questionTextPanel.transform.Find("QuestionText").GetComponent<TextMeshProUGUI>().text = _alternativeQuestionText.Replace("?", (go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text));
        }
    }

    /// <summary>
    /// Handler for the confirm button. It greys confirm, reads the answer for the current mode,
    /// grades it, and shows feedback. Correct answers go straight to NextSubquestion. Wrong answers
    /// show the correct one and swap confirm for the next button.
    /// </summary>
    public void AnswerQuestionAlternative()
    {
        ToggleButton(_alternateAnswerButton.gameObject, false);
        
        var answer = 0.0f;
        var answerGroup = (Transform) null;
        if (_questionAnswerType == AnswerType.Slider)
        {
            // The slider value is floored, so 6.7 is graded as 6.
            answer = Mathf.Floor(_answerSlider.value);
            _answerSlider.interactable = false;
        }
        else if (_questionAnswerType == AnswerType.InputField)
        {
            answerGroup = _textBox.transform.Find("IndexPanel");

            _feedbackGameobjectCorrect = _answerInputField.gameObject;
            _feedbackSpriteCorrect = _feedbackGameobjectCorrect.GetComponent<Image>().sprite;
            float textbox;
            // An entry that does not parse, such as "." alone, leaves the answer at 0.
            if (float.TryParse(_alternativeQuestionAnswer, out textbox))
                answer = textbox;
        }
        else
        {
            // The chosen index from MultipleChoiceButtonPressed is the answer. Every option button
            // in the row is then disabled so the choice cannot change.
            answer = _multipleChoiceAnswer[0];
            
            var optionCount = CurrentQuestion.options.Count;
            if (optionCount == 2)
                answerGroup = _answers2Panel.transform;
            else if (optionCount == 3)
                answerGroup = _answers3Panel.transform;

            for (int j = 0; j < answerGroup.transform.childCount; j++)
            {
                if (answerGroup.transform.GetChild(j).name != "ConfirmButton" && answerGroup.transform.GetChild(j).name != "NextButton")
                    answerGroup.transform.GetChild(j).GetComponent<Button>().enabled = false;
            }
        }

        // Numeric grading is used for bar and keypad modes only. Answers compare as exact floats,
        // so "2.50" typed equals the option "2.5". Multiple choice compares indices in the else
        // branch.
        if (float.TryParse(CurrentQuestion.options[CurrentQuestion.answer[0]], out var result) && _questionAnswerType != AnswerType.MultiChoice)
        {
            if (answer == result)
            {
                SyranexAudioManager.Instance.Play("answer_right");

                if (_questionAnswerType == AnswerType.Slider)
                {
                    // Slider numbers are children of NumbersSmall named by value, so 7 looks up
                    // "7". The returned sprite is kept for restoring later.
                    _feedbackGameobjectCorrect = _bar.transform.Find("NumbersSmall").Find(_answerSlider.value.ToString()).gameObject;
                    _feedbackSpriteCorrect = ChangeSliderNumberImage(true, _feedbackGameobjectCorrect);
                }
                else if (_questionAnswerType == AnswerType.InputField)
                {
                    for (int j = 0; j < answerGroup.transform.childCount; j++)
                    {
                        answerGroup.transform.GetChild(j).GetComponent<Button>().enabled = false;
                    }

                    _feedbackGameobjectCorrect.GetComponent<Image>().sprite = _inputfieldFeedbackCorrect;
                }
                else
                {
                    _feedbackGameobjectCorrect.GetComponent<Image>().sprite = _multipleChoiceCorrect;
                }

                NextSubquestion(CurrentQuestion.answer);
            }
            else
            {
                // A wrong answer vibrates the device and plays the wrong sound before the
                // mode-specific feedback.
                Handheld.Vibrate();
                SyranexAudioManager.Instance.Play("answer_wrong");
                if (_questionAnswerType == AnswerType.Slider)
                {
                    _feedbackGameobjectWrong = _bar.transform.Find("NumbersSmall").Find(_answerSlider.value.ToString()).gameObject;
                    _feedbackSpriteWrong = ChangeSliderNumberImage(false, _feedbackGameobjectWrong);

                    // A wrong bar answer keeps the marked number, then after half a second slides
                    // to the correct value.
                    StartCoroutine(MoveSliderWithDelay(0.5f, result));
                }
                else if (_questionAnswerType == AnswerType.InputField)
                {
                    for (int j = 0; j < answerGroup.transform.childCount; j++)
                    {
                        ToggleButton(answerGroup.transform.GetChild(j).gameObject, false);
                    }

                    // The delete key's sprite is saved before it is greyed, so the next keypad
                    // question can restore it.
                    _deleteButtonSprite = answerGroup.transform.Find("DeleteButton").GetComponent<Image>().sprite;
                    answerGroup.transform.Find("DeleteButton").GetComponent<Image>().sprite = _disabledSmallButton;

                    _feedbackGameobjectWrong = _answerInputField.gameObject;
                    _feedbackSpriteWrong = _feedbackGameobjectWrong.GetComponent<Image>().sprite;
                    _feedbackGameobjectWrong.GetComponent<Image>().sprite = _inputfieldFeedbackWrong;

                    StartCoroutine(ShowCorrectAnswerForTextbox(1f, result));
                }

                // Next replaces confirm right away. The coroutines started above enable it once
                // the correct answer is shown.
                _alternateNextButton.gameObject.SetActive(true);
                _alternateAnswerButton.gameObject.SetActive(false);
            }
        }
        else
        {
            if (answer == CurrentQuestion.answer[0])
            {
                SyranexAudioManager.Instance.Play("answer_right");
                _feedbackGameobjectCorrect.transform.Find("Image").GetComponent<Image>().sprite = _multipleChoiceCorrect;
                NextSubquestion(CurrentQuestion.answer);
            }
            else
            {
                // The pressed button becomes the wrong-feedback object, keeping its pre-press
                // sprite for restoring.
                _feedbackGameobjectWrong = _feedbackGameobjectCorrect;
                _feedbackSpriteWrong = _feedbackSpriteCorrect;

                _feedbackGameobjectWrong.transform.Find("Image").GetComponent<Image>().sprite = _multipleChoiceWrong;
                SyranexAudioManager.Instance.Play("answer_wrong");
                Handheld.Vibrate();

                Transform answerPlacement = null;
                var optionCount = CurrentQuestion.options.Count;
                if (optionCount == 2)
                    answerPlacement = _answers2Panel.transform;
                else if (optionCount == 3)
                    answerPlacement = _answers3Panel.transform;

                // The row is chosen by option count. ShowCorrectAnswerForMultipleChoice then marks
                // the correct button after one second.
                StartCoroutine(ShowCorrectAnswerForMultipleChoice(1f, answerPlacement));

                _alternateNextButton.gameObject.SetActive(true);
                _alternateAnswerButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// First greys every button whose sprite name contains "Yellow". After the delay it marks the
    /// child at the correct answer index, so the row's child order must match the option order.
    /// Then it enables the next button.
    /// </summary>
    private IEnumerator ShowCorrectAnswerForMultipleChoice(float delay, Transform panel)
    {
        for (int j = 0; j < panel.transform.childCount; j++)
        {
            //disable other buttons that are yellow
            if (panel.transform.GetChild(j).Find("Image") != null && panel.transform.GetChild(j).Find("Image").GetComponent<Image>().sprite.name.Contains("Yellow"))
            {
                ToggleButton(panel.transform.GetChild(j).gameObject, false);
                panel.transform.GetChild(j).Find("Image").GetComponent<Image>().sprite = _disabledStdButton;
            }
        }

        yield return new WaitForSeconds(delay);

        _feedbackGameobjectCorrect = panel.transform.GetChild(CurrentQuestion.answer[0]).gameObject;
        ToggleButton(_feedbackGameobjectCorrect, true);
        _feedbackSpriteCorrect = _feedbackGameobjectCorrect.transform.Find("Image").GetComponent<Image>().sprite;
        _feedbackGameobjectCorrect.transform.Find("Image").GetComponent<Image>().sprite = _multipleChoiceCorrect;
        ToggleButton(_alternateNextButton.gameObject, true);
    }

    /// <summary>
    /// After the delay, writes the correct value into the field and the mirrored entry, for example
    /// 12f becomes "12" and 2.5f becomes "2.5". It then enables next, greys delete and marks the
    /// field correct.
    /// </summary>
    private IEnumerator ShowCorrectAnswerForTextbox(float delay, float answer)
    {
        var indexPanel = _textBox.transform.Find("IndexPanel");
        
        yield return new WaitForSeconds(delay);

        _alternativeQuestionAnswer = answer.ToString();
        _answerInputField.text = _alternativeQuestionAnswer;

        ToggleButton(_alternateNextButton.gameObject, true);
        ToggleButton(indexPanel.Find("DeleteButton").gameObject, false);
        _feedbackGameobjectCorrect.GetComponent<Image>().sprite = _inputfieldFeedbackCorrect;
    }

    /// <summary>
    /// Moves the slider one unit every 0.05 seconds, for example from 3 to 7 in four steps. The
    /// final block runs only if stepping lands exactly on the target, which holds when start and
    /// target differ by a whole number.
    /// </summary>
    private IEnumerator MoveSliderWithDelay(float delay, float targetValue)
    {
        yield return new WaitForSeconds(delay);
        while (_answerSlider.value < targetValue)
        {
            _answerSlider.value += 1f;
            yield return new WaitForSeconds(0.05f);
        }

        while (_answerSlider.value > targetValue)
        {
            _answerSlider.value -= 1f;
            yield return new WaitForSeconds(0.05f);
        }

        if (_answerSlider.value == targetValue)
        {
            ToggleButton(_alternateNextButton.gameObject, true);
            _feedbackGameobjectCorrect = _bar.transform.Find("NumbersSmall").Find(_answerSlider.value.ToString()).gameObject;
            _feedbackSpriteCorrect = ChangeSliderNumberImage(true, _feedbackGameobjectCorrect);
        }
    }

    /// <summary>
    /// Sets the correct or wrong background on a slider number, using end-cap sprites when the
    /// slider sits at its minimum or maximum. It reads the slider's current value, not the
    /// object's, so it must be called while the slider is on that number. The original sprite is
    /// returned for restoring.
    /// </summary>
    private Sprite ChangeSliderNumberImage(bool correct, GameObject go)
    {
        var sprite = go.GetComponent<Image>().sprite;
        if (correct)
        {
            if (_answerSlider.value == _answerSlider.minValue)
                go.GetComponent<Image>().sprite = _sliderFeedbackCorrectLeftBot;
            else if (_answerSlider.value == _answerSlider.maxValue)
                go.GetComponent<Image>().sprite = _sliderFeedbackCorrectRightTop;
            else
                go.GetComponent<Image>().sprite = _sliderFeedbackCorrectMid;
        }
        else
        {
            if (_answerSlider.value == _answerSlider.minValue)
                go.GetComponent<Image>().sprite = _sliderFeedbackWrongLeftBot;
            else if (_answerSlider.value == _answerSlider.maxValue)
                go.GetComponent<Image>().sprite = _sliderFeedbackWrongRightTop;
            else
                go.GetComponent<Image>().sprite = _sliderFeedbackWrongMid;
        }

        return sprite;
    }

    /// <summary>
    /// Handler for the next button. It plays a click, greys the button and finishes the question as
    /// wrong.
    /// </summary>
    public void AlternativeNext()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        ToggleButton(_alternateNextButton.gameObject, false);
        NextSubquestion(false);
    }

    /// <summary>
    /// Keypad handler. Delete removes the last character when there is one, Decimal appends ".",
    /// and any other key appends its label parsed as an integer. Pressing "1" then "2" gives "12".
    /// </summary>
    public void GetIndexValue(GameObject go)
    {
        SyranexAudioManager.Instance.Play("textbox");

        if (go.name.Contains("Delete"))
        {
            if (_answerInputField.text.Length > 0)
                _answerInputField.text = _answerInputField.text.Substring(0, _answerInputField.text.Length - 1);
        }
        else if (go.name.Contains("Decimal"))
        {
            _answerInputField.text = _answerInputField.text + ".";
        }
        else
        {
            // The digit comes from the key's first child text; a non-numeric label makes int.Parse
            // throw.
            var childText = go.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text;
            var number = int.Parse(childText);
            _answerInputField.text = _answerInputField.text + number;
        }
    }

    /// <summary>
    /// Handler for slider moves and field edits. It updates the "?" placeholder and the mirrored
    /// keypad entry. It then enables or greys the confirm and delete buttons.
    /// </summary>
    public void AlternativeValueChange()
    {
        if (_questionAnswerType == AnswerType.Slider)
        {
            //avoid first slider sound
            if (!_barSliderSound)
                _barSliderSound = true;
            else
                SyranexAudioManager.Instance.Play("bar");

            // The slider value is truncated to an integer for display, so 4.0 shows as "4".
            var answer = (int) _answerSlider.value;

            if (_qtextQuestionmark)
                _qtextPanel.GetComponentInChildren<TextMeshProUGUI>().text = _alternativeQuestionText.Replace("?", answer.ToString());
            else if (_ttextQuestionMark)
                _questionTextPanel.GetComponentInChildren<TextMeshProUGUI>().text = _alternativeQuestionText.Replace("?", answer.ToString());
        }
        else if (_questionAnswerType == AnswerType.InputField)
        {
            // A longer field text is taken as is. A shorter one drops one character from the
            // mirror, so "12" followed by a field of "1" gives "1". The field is then rewritten
            // from the mirror.
            if (_answerInputField.text != _alternativeQuestionAnswer)
            {
                if (_answerInputField.text.Length > _alternativeQuestionAnswer.Length)
                    _alternativeQuestionAnswer = _answerInputField.text;
                else
                    _alternativeQuestionAnswer = _alternativeQuestionAnswer.Substring(0, _alternativeQuestionAnswer.Length - 1);

                if (_qtextQuestionmark)
                    _qtextPanel.GetComponentInChildren<TextMeshProUGUI>().text = _alternativeQuestionText.Replace("?", _alternativeQuestionAnswer);
                else if (_ttextQuestionMark)
                    _questionTextPanel.GetComponentInChildren<TextMeshProUGUI>().text = _alternativeQuestionText.Replace("?", _alternativeQuestionAnswer);

                _answerInputField.text = _alternativeQuestionAnswer;
            }
        }

        // Slider mode always enables confirm after a move, while keypad mode enables confirm and
        // delete only while the entry is non-empty.
        if (_questionAnswerType == AnswerType.Slider)
        {
            _alternateAnswerButton = _bar.transform.Find("ConfirmButton").GetComponent<Button>();
            ToggleButton(_alternateAnswerButton.gameObject, true);
        }
        else if (_questionAnswerType == AnswerType.InputField)
        {
            var deleteButton = _textBox.transform.Find("IndexPanel").Find("DeleteButton").gameObject;

            if (string.IsNullOrEmpty(_alternativeQuestionAnswer))
            {
                ToggleButton(_alternateAnswerButton.gameObject, false);
                ToggleButton(deleteButton, false);
            }
            else
            {
                ToggleButton(_alternateAnswerButton.gameObject, true);
                ToggleButton(deleteButton, true);
            }
        }
    }

    private void SetColorgridFieldColor(Image img, Color col)
    {
        VisualHintCreator.SetColorgridFieldColor(img, col);
    }

    /// <summary>
    /// Handler for grid cells. A color-grid cell toggles between the standard and highlight colors.
    /// A multiple-choice cell cycles its material between plain and highlighted yellow or orange.
    /// The highlighted count goes up or down with each toggle and decides whether confirm is
    /// enabled.
    /// </summary>
    private void GridButtonPressed(GameObject go)
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        if (_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.vhgrid_colorgrid)
        {
            // Only a cell exactly in the highlight color goes back to standard. Any other color,
            // including correct or wrong feedback colors, becomes highlighted.
            var col = go.GetComponent<Image>().color;
            if (col == _highlightColorgridField)
            {
                col = _stdColorgridField;
                _buttonsHighlighted--;
            }
            else
            {
                col = _highlightColorgridField;
                _buttonsHighlighted++;
            }

            go.GetComponent<Image>().color = col;
        }
        else if (_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.vhgrid_multichoice)
        {
            Material _shader = null;

            var _current = go.GetComponent<Image>().material;

            if (_current == _shaderYellow)
            {
                _shader = _shaderYellowHighlight;
                _buttonsHighlighted++;
            }
            else if (_current == _shaderYellowHighlight)
            {
                _shader = _shaderYellow;
                _buttonsHighlighted--;
            }
            else if (_current == _shaderOrange)
            {
                _shader = _shaderOrangeHighlight;
                _buttonsHighlighted++;
            }
            else
            {
                // Any material other than the three checked above is treated as highlighted
                // orange: it is set to plain orange and the count drops.
                _shader = _shaderOrange;
                _buttonsHighlighted--;
            }

            go.GetComponent<Image>().material = _shader;
        }

        if (_buttonsHighlighted > 0)
        {
            ToggleButton(_alternateAnswerButton.gameObject, true);
        }
        else
        {
            ToggleButton(_alternateAnswerButton.gameObject, false);
        }
    }

    /// <summary>
    /// Handler for the grid's done button. It greys done and stops presses on every child of the
    /// first hint-panel child. It then collects the choice and starts the matching feedback
    /// coroutine.
    /// </summary>
    public void DoneButtonPressed()
    {
        ToggleButton(_alternateAnswerButton.gameObject, false);

        var qhParent = _visualHintPanel.transform.GetChild(0);

        for (int j = 0; j < qhParent.childCount; j++)
        {
            qhParent.GetChild(j).GetComponent<Button>().interactable = false;
        }

        // The answer is the list of cell indices whose material name contains "Highlight", in
        // child order.
        if (_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.vhgrid_multichoice)
        {
            List<int> answer = new List<int>();
            for (int j = 0; j < _buttonsGrid.transform.childCount; j++)
            {
                if (_buttonsGrid.transform.GetChild(j).GetComponent<Image>().material.name.Contains("Highlight"))
                {
                    answer.Add(j);
                }
            }

            StartCoroutine(GridQuestionFeedback(answer));
        }
        else if (_subtopicQuestionStyle == QuestionStyle.QuestionStyleType.vhgrid_colorgrid)
        {
            List<Vector2> solution = new List<Vector2>();
            var correctAnswer = 0;
            var solutionVector = CurrentQuestion.varVals["solution"].Split(';');
            for (int j = 0; j < solutionVector.Length; j++)
            {
                // Each solution entry is read as a single digit, a separator and another single
                // digit, so "3,1;4,2" gives (3,1) and (4,2). Coordinates of 10 or more cannot be
                // expressed this way.
                solution.Add(new Vector2(float.Parse(solutionVector[j].Substring(0, 1)), float.Parse(solutionVector[j].Substring(2, 1))));
            }

            var columns = int.Parse(CurrentQuestion.varVals["gridsize"].Split('x')[0]);
            int iteratorValue = 0;

            for (int j = 0; j < _buttonsGrid.transform.childCount; j++)
            {
                iteratorValue = _buttonsGrid.transform.GetChild(j).GetSiblingIndex();
                // Only highlighted cells whose Button is active and enabled are scored. Each is
                // converted row-major to (index % columns, index / columns), so with 6 columns
                // index 9 is (3,1). A hit adds one and a miss subtracts one.
                if (_buttonsGrid.transform.GetChild(j).GetComponent<Image>().color == _highlightColorgridField && _buttonsGrid.transform.GetChild(j).GetComponent<Button>().IsActive())
                {
                    if (solution.Contains(new Vector2(iteratorValue % columns, iteratorValue / columns)))
                    {
                        correctAnswer++;
                        _buttonsGrid.transform.GetChild(j).GetComponent<Image>().color = _correctColorgridField;
                    }
                    else
                    {
                        correctAnswer--;
                        _buttonsGrid.transform.GetChild(j).GetComponent<Image>().color = _wrongColorgridField;
                    }
                }
            }

            StartCoroutine(ColorGridFeedback(solution, columns, correctAnswer));
        }
    }

    /// <summary>
    /// Correct only when the net score equals the number of solution cells. For three solution
    /// cells, choosing all three gives 3, which is correct, while choosing all three plus one extra
    /// gives 2, which is wrong.
    /// </summary>
    private IEnumerator ColorGridFeedback(List<Vector2> solutionVector, int columns, int correctAnswer)
    {
        var iteratorValue = 0;
        // On a wrong answer, after a second, solution cells that were marked correct or left
        // standard fade to the highlight color, and wrongly chosen cells fade back to standard.
        if (correctAnswer != solutionVector.Count)
        {
            SyranexAudioManager.Instance.Play("answer_wrong");
            Handheld.Vibrate();
            yield return new WaitForSeconds(1f);

            for (int j = 0; j < _buttonsGrid.transform.childCount; j++)
            {
                iteratorValue = _buttonsGrid.transform.GetChild(j).GetSiblingIndex();

                if (_buttonsGrid.transform.GetChild(j).GetComponent<Button>().IsActive())
                {
                    if (solutionVector.Contains(new Vector2(iteratorValue % columns, iteratorValue / columns)))
                    {
                        if (_buttonsGrid.transform.GetChild(j).GetComponent<Image>().color == _correctColorgridField)
                        {
                            StartCoroutine(FadeColorFeedback(_buttonsGrid.transform.GetChild(j).GetComponent<Image>(), _correctColorgridField, _highlightColorgridField, 1f));
                        }

                        if (_buttonsGrid.transform.GetChild(j).GetComponent<Image>().color == _stdColorgridField)
                        {
                            StartCoroutine(FadeColorFeedback(_buttonsGrid.transform.GetChild(j).GetComponent<Image>(), _stdColorgridField, _highlightColorgridField, 1f));
                        }
                    }
                    else
                    {
                        if (_buttonsGrid.transform.GetChild(j).GetComponent<Image>().color == _wrongColorgridField)
                        {
                            StartCoroutine(FadeColorFeedback(_buttonsGrid.transform.GetChild(j).GetComponent<Image>(), _wrongColorgridField, _stdColorgridField, 1f));
                        }
                    }
                }
            }

            // Next replaces done, greyed at first and enabled after 0.2 seconds.
            _alternateAnswerButton.gameObject.SetActive(false);
            _alternateNextButton.gameObject.SetActive(true);
            ToggleButton(_alternateNextButton.gameObject, false);
            yield return new WaitForSeconds(0.2f);
            ToggleButton(_alternateNextButton.gameObject, true);
            // RemoveAllListeners clears only listeners added from script; any set in the Inspector
            // stay on the button.
            _alternateNextButton.onClick.RemoveAllListeners();
            _alternateNextButton.onClick.AddListener(delegate { ToggleButton(_alternateNextButton.gameObject, false); });
        }
        else
        {
            SyranexAudioManager.Instance.Play("answer_right");
            NextSubquestion(true);
        }
    }

    /// <summary>
    /// Blends from one color to another by elapsed frame time, once per frame end, and snaps to the
    /// target at the end. A duration of 1 at 60 frames per second gives about 60 steps.
    /// </summary>
    private IEnumerator FadeColorFeedback(Image img, Color col, Color newCol, float duration)
    {
        float time = 0f;
        while (time < duration)
        {
            time = time + Time.deltaTime;
            img.color = Color.Lerp(col, newCol, time / duration);
            yield return new WaitForEndOfFrame();
        }

        img.color = newCol;
    }

    /// <summary>
    /// Grades the chosen indices, then paints every correct cell with the green material. On a
    /// wrong answer, wrongly chosen cells turn red, and the other cells switch to the blue variant
    /// of their color with the BlueLayout overlay sized like the first cell. A correct answer
    /// finishes at once; a wrong one enables next after a second.
    /// </summary>
    private IEnumerator GridQuestionFeedback(List<int> answer)
    {
        var correct = false;
        if (VerifyAnswer(answer, CurrentQuestion.answer))
        {
            correct = true;
        }

        // The first cell's size is copied to each BlueLayout overlay so every overlay covers its
        // cell the same way.
        var sizeDelt = _buttonsGrid.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta;

        for (int j = 0; j < _buttonsGrid.transform.childCount; j++)
        {
            if (CurrentQuestion.answer.Contains(j))
            {
                _buttonsGrid.transform.GetChild(j).GetComponent<Image>().material = _shaderGreen;
            }
            else
            {
                if (!correct)
                {
                    var _current = _buttonsGrid.transform.GetChild(j).GetComponent<Image>().material;
                    if (_current.name.Contains("Highlight"))
                    {
                        _buttonsGrid.transform.GetChild(j).GetComponent<Image>().material = _shaderRed;
                    }
                    else
                    {
                        if (_current.name.Contains("Yellow"))
                            _buttonsGrid.transform.GetChild(j).GetComponent<Image>().material = _shaderBlueYellow;
                        else
                            _buttonsGrid.transform.GetChild(j).GetComponent<Image>().material = _shaderBlueOrange;

                        _buttonsGrid.transform.GetChild(j).Find("BlueLayout").GetComponent<RectTransform>().sizeDelta = sizeDelt;
                        _buttonsGrid.transform.GetChild(j).Find("BlueLayout").gameObject.SetActive(true);
                    }
                }
            }
        }

        if (correct)
        {
            SyranexAudioManager.Instance.Play("answer_right");
            NextSubquestion(true);
        }
        else
        {
            SyranexAudioManager.Instance.Play("answer_wrong");
            Handheld.Vibrate();
            _alternateAnswerButton.gameObject.SetActive(false);
            _alternateNextButton.gameObject.SetActive(true);
            ToggleButton(_alternateNextButton.gameObject, false);
            yield return new WaitForSeconds(1f);
            ToggleButton(_alternateNextButton.gameObject, true);
            _alternateNextButton.onClick.RemoveAllListeners();
            _alternateNextButton.onClick.AddListener(delegate { ToggleButton(_alternateNextButton.gameObject, false); });
        }
    }

    #endregion

    #region General buttons

    /// <summary>
    /// Handler for the cancel button. It stops the voice-over and sets the panel title with the
    /// avatar. Fixed-reward questions give up at once and close the question. Otherwise each press
    /// toggles the cancel panel, and opening it fills the avatar progress bar and starts the
    /// countdown that Update confirms after five seconds.
    /// </summary>
    public void CancelButtonPressed()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        SyranexAudioManager.Instance.StopVoiceOverSound(CurrentQuestion.audio);
        _cancelPanel.transform.Find("TitlePanel").Find("Text").GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.QuestionFlowTexts["revive"] + "?";

        // The avatar index is stored in PlayerPrefs under a key that includes the player id.
        var avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId());
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Pointing);

        if (SyranexRewardSystem.INSTANCE.IsFixedRewardQuestions())
        {
            SyranexRewardSystem.INSTANCE.GiveUp();

            if (CurrentQuestion.tag == "grid")
                VisualHintCreator.ResetPanel();

            QuestionPanel.SetActive(false);
        }
        else
        {
            if (_cancelPanel.activeSelf == false)
            {
                _cancelPanel.SetActive(true);

                //fill in cancel panel progression bar
                RectTransform _avatarCounterBar = _cancelPanel.transform.Find("AvatarPanel").Find("ProgressContainer").Find("Progress").GetComponent<RectTransform>();
                RectTransform _avatarCounterBarFull = _avatarCounterBar.transform.GetChild(0).GetComponent<RectTransform>();
                var progress = SyranexRewardSystem.INSTANCE.GetQuestionCounterProgress();
                _cancelPanel.transform.Find("AvatarPanel").Find("ProgressContainer").transform.Find("ProgressText").GetComponent<Text>().text = (progress * 100) + "%";
                if (progress < 1f && progress > 0f)
                {
                    // Only strict fractions between 0 and 1 are drawn, scaled along the width;
                    // anything else zeroes the width.
                    _avatarCounterBar.GetComponent<RectTransform>().sizeDelta = new Vector2(_avatarCounterBarFull.sizeDelta.x * progress, _avatarCounterBarFull.sizeDelta.y);
                    _avatarCounterBar.GetComponent<RectMask2D>().enabled = true;
                    _avatarCounterBar.transform.GetChild(0).GetComponent<Image>().enabled = true;
                }
                else
                {
                    _avatarCounterBar.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _avatarCounterBarFull.sizeDelta.y);
                }

                // Zeroing the timer before setting the flag makes each opening of the panel give a
                // full five seconds.
                _cancelTimer = 0F;
                _startCancelTimer = true;
            }
            else
            {
                _cancelPanel.SetActive(false);
                _startCancelTimer = false;
            }
        }
    }

    /// <summary>
    /// Gathers the cancel panel's speech-bubble text and passes it to the localisation service as a
    /// question-flow panel.
    /// </summary>
    private void LocalisePanel()
    {
        List<TextMeshProUGUI> _textMeshes = new List<TextMeshProUGUI>();

        _textMeshes.Add(_cancelPanel.transform.Find("AvatarPanel").Find("AvatarBackground").Find("TextBubble").Find("Text").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(_textMeshes.ToArray(), SyranexLocalisation.LocalisePanelTypes.QuestionFlow);
    }

    #endregion

    #region Question Types

    /// <summary>
    /// Answer modes chosen in SetupQuestion. MultiChoice is the default, and grid questions keep it
    /// too.
    /// </summary>
    private enum AnswerType
    {
        MultiChoice,
        Slider,
        InputField,
    }

    private enum EggAnimState
    {
        Stopped,
        SliderMovingUp,
        InputMovingUp,
        SliderArmSliding,
        InputWriting,
        SliderMovingDown,
        InputMovingDown,
    }

    #endregion
}
