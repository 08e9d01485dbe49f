/*
 * Drives the statistics panel. One instance finds its toggles, rating list and two graphs by
 * hierarchy path. It gets a Summary either from the statistic interface for the current player and
 * Grade or from a cached hashtable, then renders it. SetupPanel sends a summary to the summary
 * texts, to the subtopic rating rows filtered by SkillLevel, to the progress graph for TimeP and
 * to the question-style graph. The skill and period toggles change SkillLevel or TimeP and redraw
 * only the affected parts from the stored _summary, without fetching again.
 */
using System.Collections;
using System.Collections.Generic;
using Syranex.Core.Entities.Statistic;
using Syranex.Sdk.Interface;
using UnityEngine;
using UnityEngine.UI;

public class SyranexStatistics : MonoBehaviour
{
    /// <summary>
    /// Bands used to filter subtopic rating rows by correct-answer percent: Strong is 80 or above,
    /// Good is 60 up to but not including 80, and Weak is below 60.
    /// </summary>
    public enum Skill
    {
        Strong,
        Good,
        Weak
    }

    /// <summary>
    /// Picks which Summary series feeds the progress graph: Weeks, Months or Quarters. The enum
    /// name also serves as the localisation key for the x-axis label.
    /// </summary>
    public enum TimePeriod
    {
        Weekly,
        Monthly,
        Quarterly
    }

    /// <summary>
    /// Set by the first instance to wake; any later instance removes its own component.
    /// </summary>
    public static SyranexStatistics Instance;
    /// <summary>
    /// One copy is created per subtopic that passes the skill filter, and each is expected to hold
    /// Panel/Subtopic, Panel/TimeAverage and Panel/GradePercentage texts.
    /// </summary>
    [SerializeField] public GameObject RatingsPrefab;
    /// <summary>
    /// Added once after the rows on every rebuild, so it ends the list even when no subtopic
    /// matches.
    /// </summary>
    [SerializeField] public GameObject RatingsEndPrefab;
    private GameObject _statisticsPanel;
    private GameObject _firstAttemptStats;
    private GameObject _displayArea;
    private GameObject _progImage;
    private GameObject _mathImage;
    private Text _subjectName;
    private Text _playerNameText;
    private Text _gradeNumber;
    private Image _avatarImage;
    /// <summary>
    /// Every object created under the rating list, end marker included, so the next rebuild can
    /// destroy all of them.
    /// </summary>
    private List<GameObject> _ratingObjects = new List<GameObject>();
    private RectTransform _scrollContent;
    private Toggle _weeklyToggle;
    private Toggle _monthlyToggle;
    private Toggle _quarterlyToggle;
    private Toggle _strongToggle;
    private Toggle _goodToggle;
    private Toggle _weakToggle;
    private Text _numberOfQuestionsText;
    private Text _percentageCorrectText;
    private Text _firstAttemptText;
    private WMG_Series _progressGraphSeries;
    private WMG_Series _questionStyleGraphSeries1;
    private WMG_Series _questionStyleGraphSeries2;
    private Text _progressXAxisType;
    /// <summary>
    /// Column labels of the progress graph in hierarchy order, inactive ones included; label i is
    /// shown or hidden together with graph point i.
    /// </summary>
    private Text[] _progressColumnNumbers;

    public Skill SkillLevel { get; private set; }
    public TimePeriod TimeP { get; private set; }
    public int Grade { get; private set; }

    /// <summary>
    /// One-shot flags set when SetupSkill or SetupTimePeriod turns an off toggle on from code. The
    /// next handler call that finds its toggle on clears the flag and skips the click sound and the
    /// redraw.
    /// </summary>
    private bool _dontSetTime = false;
    private bool _dontSetSkill = false;

    /// <summary>
    /// The summary currently shown; the toggle handlers redraw from it without fetching again.
    /// </summary>
    private Summary _summary;

    /// <summary>
    /// Once set, ShowStatisticsPanel does not open the Google Classroom panel again for the life of
    /// this component.
    /// </summary>
    private bool _googleClassroomTeacherFirstTime = false;
    /// <summary>
    /// Source reused by GetSummary(false). GetSummaryWithHashtable stores it, and BackToMathlab and
    /// UpdateStatisticsPanelDefault clear it.
    /// </summary>
    private Hashtable _summaryHashtable = null;

    #region Setup Functions

    /// <summary>
    /// Only the first instance runs Setup. Destroy(this) removes just this component from a
    /// duplicate and leaves its game object in place.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            Setup();
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }

    private void Start()
    {
        LocalisePanel();
    }

    /// <summary>
    /// Looks up children by fixed names under StatsPanel, so renaming or moving any of them makes
    /// Find return null and this throws. It runs in Awake, so the references exist before this
    /// object's Start and before any show call on this instance.
    /// </summary>
    private void Setup()
    {
        _statisticsPanel = transform.Find("StatsPanel").gameObject;
        Transform panel = _statisticsPanel.transform;
        _strongToggle = panel.Find("StrongToggle").GetComponent<Toggle>();
        _goodToggle = panel.Find("GoodToggle").GetComponent<Toggle>();
        _weakToggle = panel.Find("WeakToggle").GetComponent<Toggle>();
        _weeklyToggle = panel.Find("WeeklyToggle").GetComponent<Toggle>();
        _monthlyToggle = panel.Find("MonthlyToggle").GetComponent<Toggle>();
        _quarterlyToggle = panel.Find("QuarterlyToggle").GetComponent<Toggle>();
        _scrollContent = panel.Find("Ratings/Viewport/Content").GetComponent<RectTransform>();
        _progressGraphSeries = panel.Find("ProgressGraph/Series").GetComponent<WMG_Series>();
        _progressXAxisType = panel.Find("ProgressGraph/XAxisType").GetComponent<Text>();
        // Passing true includes inactive Text components, so hidden column numbers are still found
        // and keep their indexes.
        _progressColumnNumbers = panel.Find("ProgressGraph/ColumnNumbers").GetComponentsInChildren<Text>(true);
        _questionStyleGraphSeries1 = panel.Find("QuestionStyleGraph/Series1").GetComponent<WMG_Series>();
        _questionStyleGraphSeries2 = panel.Find("QuestionStyleGraph/Series2").GetComponent<WMG_Series>();
    }

    #endregion

    #region Show Panel Functions

    /// <summary>
    /// Dropping the cached hashtable means a later GetSummary(false) fetches from the statistic
    /// interface instead of replaying the old hashtable.
    /// </summary>
    public void BackToMathlab()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _statisticsPanel.SetActive(false);
        _summaryHashtable = null;
        GarteRix.Instance.ShowMathlabPanel();
    }

    /// <summary>
    /// Sets Grade first because the fetch at the end reads it. Players who are not signed up get
    /// the update-user screen. A googleClassroomType of 2 opens the Google Classroom panel, but
    /// only on the first such call. Otherwise FinishedDownloadingStats runs. Whichever branch runs,
    /// the panel is then rebuilt from a fresh summary and activated.
    /// </summary>
    public void ShowStatisticsPanel(int grade, bool signedUp, int googleClassroomType)
    {
        Grade = grade;

        if (!signedUp)
        {
            SyranexUpdateUser.ShowScreen();
        }
        else if (googleClassroomType == 2 && !_googleClassroomTeacherFirstTime)
        {
            _googleClassroomTeacherFirstTime = true;
            GetComponent<SyranexGoogleClassroom>().OpenGoogleClassroomPanel(false);
        }
        else
        {
            FinishedDownloadingStats();
        }

        UpdateStatisticsPanel(GetSummary(true));
        _statisticsPanel.SetActive(true);
    }

    /// <summary>
    /// Acts as a readiness gate. While either the stats download or the user update is unfinished,
    /// it only keeps the working screen up and returns, so it can be called repeatedly. The first
    /// call that finds both done hides the screen and renders a fresh summary.
    /// </summary>
    public void FinishedDownloadingStats()
    {
        if (!GarteRix.Instance.IsStatsDownloaded() || !SyranexUpdateUser.GetFinishedUpdatingUser())
        {
            SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
            return;
        }

        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

        UpdateStatisticsPanel(GetSummary(true));
    }

    /// <summary>
    /// With newSummary false and a cached hashtable, it rebuilds from that hashtable for the
    /// current Grade. Otherwise it asks the statistic interface for the current player and Grade.
    /// Passing true bypasses the cache without clearing it. A null result becomes an empty Summary.
    /// </summary>
    public Summary GetSummary(bool newSummary)
    {
        if (_summaryHashtable != null && !newSummary)
        {
            return GetSummaryWithHashtable(_summaryHashtable, Grade, false);
        }

        return MonoInterface<StatisticInterface>.GetInstance().GetSummary(
                   MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), Grade)
               ?? new Summary();
    }

    /// <summary>
    /// Caching the hashtable is a side effect, so later GetSummary(false) calls reuse it;
    /// useDefaultGrade is only passed through.
    /// </summary>
    public Summary GetSummaryWithHashtable(Hashtable hashtable, int grade, bool useDefaultGrade)
    {
        _summaryHashtable = hashtable;
        return MonoInterface<StatisticInterface>.GetInstance()
                   .GetSummaryFromHashtable(hashtable, grade, useDefaultGrade)
               ?? new Summary();
    }

    /// <summary>
    /// Only replaces the summary and redraws; unlike BasicSetup, it keeps the current Grade, skill
    /// and period selections.
    /// </summary>
    private void UpdateStatisticsPanel(Summary summary)
    {
        _summary = summary;

        SetupPanel();
    }

    /// <summary>
    /// Clearing the cache also makes later GetSummary(false) calls fetch from the interface again.
    /// </summary>
    public void UpdateStatisticsPanelDefault(int grade)
    {
        _summaryHashtable = null;

        _summary = GetSummary(true);

        BasicSetup(grade);
    }

    /// <summary>
    /// Shows a summary supplied by the caller instead of fetching one, and leaves the hashtable
    /// cache as it is.
    /// </summary>
    public void UpdateStatisticsPanelGoogleClassroom(Summary summary, int grade)
    {
        _summary = summary;

        BasicSetup(grade);
    }

    /// <summary>
    /// Resets to Weekly and Strong before syncing the toggles, so SetupSkill and SetupTimePeriod
    /// see the new values. It renders last, so the panel is drawn with the final selections.
    /// </summary>
    private void BasicSetup(int grade)
    {
        Grade = grade;
        TimeP = TimePeriod.Weekly;
        SkillLevel = Skill.Strong;

        SetupSkill();
        SetupTimePeriod();
        SetupPanel();
    }

    /// <summary>
    /// Coroutine. It shows the working screen and waits for the subtopic download to finish. It
    /// then marks the user update as finished, so FinishedDownloadingStats will pass its gate.
    /// Finally it opens the panel as signed up with the stored Google Classroom type, which
    /// defaults to 0 when none was saved.
    /// </summary>
    public IEnumerator StartupdatingStats()
    {
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        yield return StartCoroutine(MonoInterface<StatisticInterface>.GetInstance()
            .DownloadSubtopicStatistic(MonoInterface<PlayerInterface>.GetInstance().GetPlayer()));
        SyranexUpdateUser.SetFinishedUpdatingUser(true);

        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

        int googleClassroomType = PlayerPrefs.GetInt("syranex_googleClassroomType", 0);

        ShowStatisticsPanel(MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade(), true, googleClassroomType);
    }

    #endregion

    #region Setup Panel Functions

    /// <summary>
    /// Renders every part of the panel from _summary. The two graphs update in coroutines after a
    /// 0.1 second wait, so they change shortly after the texts and ratings.
    /// </summary>
    private void SetupPanel()
    {
        SetupSummary();
        SetupRatings();
        SetupProgressGraph();
        SetupQuestionStyleGraph();
    }

    private void SetupRatings()
    {
        UpdateRatings(_summary.Subtopics);
    }

    /// <summary>
    /// All three displays belong to the SyranexStatsDisplayCreator on the stats panel, which is
    /// looked up again on each call.
    /// </summary>
    private void SetupSummary()
    {
        _statisticsPanel.GetComponent<SyranexStatsDisplayCreator>().DisplayStatsSummary(_summary);
        _statisticsPanel.GetComponent<SyranexStatsDisplayCreator>().DisplayWeeklySummary(_summary);
        _statisticsPanel.GetComponent<SyranexStatsDisplayCreator>().DisplaySubjectsSummary(_summary);
    }

    private void SetupProgressGraph()
    {
        // TimeP's enum name, such as Weekly, is the localisation key for the axis label, and the
        // same value picks Weeks, Months or Quarters from the summary.
        _progressXAxisType.text = SyranexLocalisation.Instance.StatsTexts[TimeP.ToString()];
        StartCoroutine(UpdateProgressGraph(TimeP == TimePeriod.Weekly ? _summary.Weeks :
            TimeP == TimePeriod.Monthly ? _summary.Months : _summary.Quarters));
    }

    private void SetupQuestionStyleGraph()
    {
        StartCoroutine(UpdateQuestionStyleGraph(_summary.QuestionStyles));
    }

    #endregion

    #region Update Functions

    /// <summary>
    /// Rebuilds the rating list from scratch: old rows and the end marker are destroyed, then one
    /// row is created per subtopic in the current SkillLevel band. Each percent falls in exactly
    /// one band; for example, 59.9 is Weak, 60 and 75 are Good, and 80 is Strong.
    /// </summary>
    private void UpdateRatings(SubtopicSummary[] subtopics)
    {
        foreach (GameObject obj in _ratingObjects)
        {
            // Destroy takes effect at the end of the frame, but clearing the list right away keeps
            // the old objects out of the next rebuild.
            Destroy(obj);
        }

        _ratingObjects.Clear();

        for (int i = 0; i < subtopics.Length; ++i)
        {
            bool displayRating = false;

            switch (SkillLevel)
            {
                case Skill.Weak:
                    if (subtopics[i].CorrectAnswersPercent < 60d)
                    {
                        displayRating = true;
                    }

                    break;
                case Skill.Good:
                    if (subtopics[i].CorrectAnswersPercent >= 60d && subtopics[i].CorrectAnswersPercent < 80d)
                    {
                        displayRating = true;
                    }

                    break;
                case Skill.Strong:
                    if (subtopics[i].CorrectAnswersPercent >= 80d)
                    {
                        displayRating = true;
                    }

                    break;
            }

            if (displayRating)
            {
                GameObject obj = Instantiate(RatingsPrefab);
                // SetParent keeps the world scale by default, so the local scale is reset to one
                // to match the content's own scale.
                obj.transform.SetParent(_scrollContent);
                obj.transform.localScale = Vector3.one;
                _ratingObjects.Add(obj);

                //Setup display
                Transform panel = obj.transform.Find("Panel");

                Text subtopicName = panel.Find("Subtopic").GetComponent<Text>();
                if (subtopicName != null)
                {
                    subtopicName.text = subtopics[i].LocalisedName;
                }

                Text timeAverage = panel.Find("TimeAverage").GetComponent<Text>();
                if (timeAverage != null)
                {
                    // Shows the player's average time against the grade's, for example 12s / 15s.
                    timeAverage.text = subtopics[i].AverageTime + "s / " + subtopics[i].GradeAverageTime + "s";
                }

                Text gradePercentage = panel.Find("GradePercentage").GetComponent<Text>();
                if (gradePercentage != null)
                {
                    // Shows the player's correct rate against the grade's, for example 75% / 68%.
                    gradePercentage.text = subtopics[i].CorrectAnswersPercent + "% / " +
                                           subtopics[i].GradeAnswersPercent + "%";
                }
            }
        }

        GameObject ratingsEnd = Instantiate(RatingsEndPrefab);
        ratingsEnd.transform.SetParent(_scrollContent);
        ratingsEnd.transform.localScale = Vector3.one;
        _ratingObjects.Add(ratingsEnd);
    }

    private void UpdateSummary(int numberOfQuestions, float percentage, float attempt)
    {
        _numberOfQuestionsText.text = numberOfQuestions.ToString();
        _percentageCorrectText.text = percentage + "%";
        _firstAttemptText.text = attempt + "%";
    }

    /// <summary>
    /// Waits 0.1 seconds, then zeroes all twelve points and hides their column numbers, keeping
    /// each point's x. Values fill the first slots in order and show their numbers. For example, 3
    /// values set points 0 to 2 from CorrectAnswersPercent and leave points 3 to 11 at zero and
    /// hidden. Values past the twelfth are ignored, and null is treated as empty, which leaves the
    /// graph zeroed.
    /// </summary>
    private IEnumerator UpdateProgressGraph(ASummary[] values)
    {
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < 12; ++i)
        {
            // Each slot has its own try, so a missing point or column number skips just that slot
            // while the rest still update.
            try
            {
                _progressColumnNumbers[i].enabled = false;
                _progressGraphSeries.SetValue(i, new Vector2(_progressGraphSeries.pointValues[i].x, 0));
            }
            catch
            {
            }
        }

        if (values == null)
        {
            values = new ASummary[0];
        }

        if (values.Length != 0)
        {
            for (int i = 0; i < 12; ++i)
            {
                try
                {
                    if (i < values.Length)
                    {
                        _progressGraphSeries.SetValue(i,
                            new Vector2(_progressGraphSeries.pointValues[i].x,
                                (float)values[i].CorrectAnswersPercent)); //Using percentage.
                        _progressColumnNumbers[i].enabled = true;
                    }
                    else
                    {
                        _progressColumnNumbers[i].enabled = false;
                        _progressGraphSeries.SetValue(i, new Vector2(_progressGraphSeries.pointValues[i].x, 0));
                    }
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Series1 gets the player's correct percent and Series2 gets the grade's. Slot 0 is
    /// Integrated, slot 1 Standalone and slot 2 Language, matched exactly on LocalisedName. Styles
    /// with other names are ignored, missing styles show 0, and for a repeated name the last entry
    /// wins. All three slots are zeroed first, so an empty array leaves a blank graph.
    /// </summary>
    private IEnumerator UpdateQuestionStyleGraph(SubtopicSummary[] values)
    {
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < 3; ++i)
        {
            try
            {
                _questionStyleGraphSeries1.SetValue(i, new Vector2(_questionStyleGraphSeries1.pointValues[i].x, 0));
                _questionStyleGraphSeries2.SetValue(i, new Vector2(_questionStyleGraphSeries2.pointValues[i].x, 0));
            }
            catch
            {
            }
        }

        // One try covers the whole update, so an exception stops the remaining assignments and
        // leaves any slot not yet set at zero.
        try
        {
            float IntegratedPercent = 0;
            float IntegratedAverage = 0;
            float StandalonePercent = 0;
            float StandaloneAverage = 0;
            float LanguagePercent = 0;
            float LanguageAverage = 0;
            for (int i = 0; i < values.Length; ++i)
            {
                switch (values[i].LocalisedName)
                {
                    case "Integrated":
                        IntegratedPercent = (float)values[i].CorrectAnswersPercent;
                        IntegratedAverage = (float)values[i].GradeAnswersPercent;
                        break;
                    case "Standalone":
                        StandalonePercent = (float)values[i].CorrectAnswersPercent;
                        StandaloneAverage = (float)values[i].GradeAnswersPercent;
                        break;
                    case "Language":
                        LanguagePercent = (float)values[i].CorrectAnswersPercent;
                        LanguageAverage = (float)values[i].GradeAnswersPercent;
                        break;
                }
            }

            if (values != null && values.Length != 0)
            {
                _questionStyleGraphSeries1.SetValue(0,
                    new Vector2(_questionStyleGraphSeries1.pointValues[0].x, IntegratedPercent));
                _questionStyleGraphSeries2.SetValue(0,
                    new Vector2(_questionStyleGraphSeries2.pointValues[0].x, IntegratedAverage));

                _questionStyleGraphSeries1.SetValue(1,
                    new Vector2(_questionStyleGraphSeries1.pointValues[1].x, StandalonePercent));
                _questionStyleGraphSeries2.SetValue(1,
                    new Vector2(_questionStyleGraphSeries2.pointValues[1].x, StandaloneAverage));

                _questionStyleGraphSeries1.SetValue(2,
                    new Vector2(_questionStyleGraphSeries1.pointValues[2].x, LanguagePercent));
                _questionStyleGraphSeries2.SetValue(2,
                    new Vector2(_questionStyleGraphSeries2.pointValues[2].x, LanguageAverage));
            }
        }
        catch
        {
        }
    }

    #endregion

    #region Toggle Buttons Functions

    /// <summary>
    /// Makes the toggles match SkillLevel. Setting isOn from code raises a toggle's change event
    /// when its value changes. The flag is set only when the chosen toggle was off, so a SetStrong,
    /// SetGood or SetWeak call raised by that change skips the sound and the ratings rebuild, which
    /// SetupPanel does anyway.
    /// </summary>
    private void SetupSkill()
    {
        switch (SkillLevel)
        {
            case Skill.Strong:
                if (!_strongToggle.isOn) _dontSetSkill = true;
                _strongToggle.isOn = true;
                _goodToggle.isOn = false;
                _weakToggle.isOn = false;
                break;
            case Skill.Good:
                if (!_goodToggle.isOn) _dontSetSkill = true;
                _strongToggle.isOn = false;
                _goodToggle.isOn = true;
                _weakToggle.isOn = false;
                break;
            case Skill.Weak:
                if (!_weakToggle.isOn) _dontSetSkill = true;
                _strongToggle.isOn = false;
                _goodToggle.isOn = false;
                _weakToggle.isOn = true;
                break;
        }
    }

    /// <summary>
    /// Acts only when its own toggle is on, so the off event of the previously selected toggle does
    /// nothing. It rebuilds only the rating list, because the skill band affects nothing else. The
    /// flag is cleared whether or not the change was skipped.
    /// </summary>
    public void SetStrong()
    {
        if (_strongToggle.isOn)
        {
            if (!_dontSetSkill)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                SkillLevel = Skill.Strong;
                SetupRatings();
            }

            _dontSetSkill = false;
        }
    }

    /// <summary>
    /// Same pattern as SetStrong for the Good band, 60 up to but not including 80.
    /// </summary>
    public void SetGood()
    {
        if (_goodToggle.isOn)
        {
            if (!_dontSetSkill)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                SkillLevel = Skill.Good;
                SetupRatings();
            }

            _dontSetSkill = false;
        }
    }

    /// <summary>
    /// Same pattern as SetStrong for the Weak band, below 60.
    /// </summary>
    public void SetWeak()
    {
        if (_weakToggle.isOn)
        {
            if (!_dontSetSkill)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                SkillLevel = Skill.Weak;
                SetupRatings();
            }

            _dontSetSkill = false;
        }
    }

    /// <summary>
    /// Same syncing as SetupSkill, applied to the period toggles and using _dontSetTime.
    /// </summary>
    private void SetupTimePeriod()
    {
        switch (TimeP)
        {
            case TimePeriod.Weekly:
                if (!_weeklyToggle.isOn) _dontSetTime = true;
                _weeklyToggle.isOn = true;
                _monthlyToggle.isOn = false;
                _quarterlyToggle.isOn = false;
                break;
            case TimePeriod.Monthly:
                if (!_monthlyToggle.isOn) _dontSetTime = true;
                _weeklyToggle.isOn = false;
                _monthlyToggle.isOn = true;
                _quarterlyToggle.isOn = false;
                break;
            case TimePeriod.Quarterly:
                if (!_quarterlyToggle.isOn) _dontSetTime = true;
                _weeklyToggle.isOn = false;
                _monthlyToggle.isOn = false;
                _quarterlyToggle.isOn = true;
                break;
        }
    }

    public void SetWeekly()
    {
        SetTimePeriod(_weeklyToggle, TimePeriod.Weekly);
    }

    public void SetMonthly()
    {
        SetTimePeriod(_monthlyToggle, TimePeriod.Monthly);
    }

    public void SetQuarterly()
    {
        SetTimePeriod(_quarterlyToggle, TimePeriod.Quarterly);
    }

    /// <summary>
    /// Runs only for the toggle that is now on. After a user change, it updates TimeP and redraws
    /// the summary texts and the progress graph, leaving the ratings and the question-style graph
    /// as they are.
    /// </summary>
    private void SetTimePeriod(Toggle toggle, TimePeriod period)
    {
        if (toggle.isOn)
        {
            if (!_dontSetTime)
            {
                SyranexAudioManager.Instance.Play("buttonclick");

                TimeP = period;

                SetupSummary();
                SetupProgressGraph();
            }

            _dontSetTime = false;
        }
    }

    #endregion

    #region Extra Functions

    public void TogglePanelActive(bool activeState)
    {
        _statisticsPanel.SetActive(activeState);
    }

    #endregion

    #region Language Functions

    private void LocalisePanel()
    {
    }

    /// <summary>
    /// Looks the button up by name on each call, so the stats panel must have a direct child called
    /// EditPlayerButton.
    /// </summary>
    public void ToggleAllowEditPlayer(bool enabled)
    {
        _statisticsPanel.transform.Find("EditPlayerButton").gameObject.SetActive(enabled);
    }

    #endregion
}
