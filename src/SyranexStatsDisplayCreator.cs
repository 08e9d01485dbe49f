/*
 * Renders a Summary into the stats screen: the overall question total and averaged correct rate,
 * the first four weekly results, and per-subject bars for question share and correct rate. Subject
 * data is read from the Subjects map by the fixed keys mathamount, mathcorrect, progamount and
 * progcorrect. Math is drawn at index 0 and prog at index 1 of the subject arrays.
 * SyranexStatistics calls the three Display methods together, and Start localises the fixed
 * labels.
 */
using System.Collections.Generic;
using System.Linq;
using Syranex.Core.Entities.Statistic;
using TMPro;
using UnityEngine;

public class SyranexStatsDisplayCreator : MonoBehaviour
{
    //Display Stuff
    public TextMeshProUGUI _summaryQuestions;
    public TextMeshProUGUI _summaryPercent;
    /// <summary>
    /// Index 0 shows math and index 1 shows prog, so both arrays need at least two entries whenever
    /// Subjects is present.
    /// </summary>
    public SyranexSubjectStats[] _subjectStats;
    public SyranexSubjectStats[] _subjectDistribution;
    /// <summary>
    /// Needs at least four entries, or DisplayWeeklySummary leaves them untouched; entries are
    /// filled in reverse order of Summary.Weekly.
    /// </summary>
    public SyranexWeekStatsDisplay[] _weeklyStats;

    private void Start()
    {
        LocalisePanel();
    }

    /// <summary>
    /// Averages the correct rates of the subjects present without weighting them by question count.
    /// For example, math 90 and prog 70 show 80%. With no subject present, the texts show 0 questions
    /// and 0%.
    /// </summary>
    public void DisplayStatsSummary(Summary summary)
    {
        int amountOfQuestions = 0;
        float percentage = 0f;
        int amountOfSubjects = 0;

        //Stats summary
        if (summary.Subjects != null)
        {
            if (summary.Subjects.ContainsKey("mathcorrect"))
            {
                amountOfQuestions += (int)summary.Subjects["mathamount"];
                percentage += summary.Subjects["mathcorrect"];
                amountOfSubjects++;
            }

            if (summary.Subjects.ContainsKey("progcorrect"))
            {
                amountOfQuestions += (int)summary.Subjects["progamount"];
                percentage += summary.Subjects["progcorrect"];
                amountOfSubjects++;
            }
        }

        _summaryQuestions.text = amountOfQuestions.ToString();
        // Mathf.Round sends a value ending in .5 to the even integer, so 80.5 shows 80%.
        _summaryPercent.text = Mathf.Round(percentage / Mathf.Max(amountOfSubjects, 1)).ToString() + "%";
    }

    /// <summary>
    /// Fills the slots only when both arrays have four or more entries and the summary is present;
    /// otherwise the previous values stay. Weekly[0] goes to slot 3 and Weekly[3] to slot 0, so
    /// Weekly percents 90, 80, 70, 60 make slots 0 to 3 read 60, 70, 80, 90.
    /// </summary>
    public void DisplayWeeklySummary(Summary summary)
    {
        if (_weeklyStats != null && _weeklyStats.Length >= 4)
        {
            if (summary != null)
            {
                if (summary.Weekly != null && summary.Weekly.Length >= 4)
                {
                    //SETUP THE LAST FOUR WEEKS
                    for (int i = 0; i < 4; ++i)
                    {
                        _weeklyStats[3-i].DisplayWeeklyStats((float)summary.Weekly[i].CorrectAnswersPercent);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sums both subjects' question counts first, because each distribution is a share of that
    /// combined count, then fills prog at index 1 and math at index 0. A subject missing from the
    /// map gets zeroed bars, and a null summary or Subjects map leaves the displays unchanged.
    /// Mathf.Max keeps the divisor at least 1 when both counts are zero.
    /// </summary>
    public void DisplaySubjectsSummary(Summary summary)
    {
        int questionCount = 0;
        float percentage = 0f;

        //Stats summary
        if (summary != null)
        {
            if (summary.Subjects != null)
            {
                if (summary.Subjects.ContainsKey("mathamount"))
                {
                    questionCount += (int)summary.Subjects["mathamount"];
                    percentage += summary.Subjects["mathcorrect"];
                }

                if (summary.Subjects.ContainsKey("progamount"))
                {
                    questionCount += (int)summary.Subjects["progamount"];
                    percentage += summary.Subjects["progcorrect"];
                }

                if (summary.Subjects.ContainsKey("progamount"))
                {
                    // The subject's count over the combined count, multiplied by 100 on the next
                    // line to give the bar a percent.
                    float distribution = summary.Subjects["progamount"] / Mathf.Max(questionCount, 1);
                    distribution *= 100;

                    _subjectDistribution[1]
                        .SetSubjectDistributionDisplay((int)summary.Subjects["progamount"], distribution);
                    _subjectStats[1]
                        .SetSubjectStatsDisplay((int)summary.Subjects["progamount"], summary.Subjects["progcorrect"]);
                }
                else
                {
                    _subjectDistribution[1].SetSubjectDistributionDisplay(0, 0);
                    _subjectStats[1].SetSubjectStatsDisplay(0, 0);
                }

                if (summary.Subjects.ContainsKey("mathamount"))
                {
                    float distribution = summary.Subjects["mathamount"] / Mathf.Max(questionCount, 1);
                    distribution *= 100;
                    _subjectDistribution[0]
                        .SetSubjectDistributionDisplay((int)summary.Subjects["mathamount"], distribution);
                    _subjectStats[0]
                        .SetSubjectStatsDisplay((int)summary.Subjects["mathamount"], summary.Subjects["mathcorrect"]);
                }
                else
                {
                    _subjectDistribution[0].SetSubjectDistributionDisplay(0, 0);
                    _subjectStats[0].SetSubjectStatsDisplay(0, 0);
                }
            }
        }
    }


    /// <summary>
    /// Finds the fixed labels by their hierarchy paths under StatsContainer, so renaming any of
    /// them makes Find return null and this throws. It then passes them to the localisation as a
    /// stats panel.
    /// </summary>
    private void LocalisePanel()
    {
        List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
        // Find and add references here
        Transform statsContainer = transform.Find("StatsContainer");
        Transform content = statsContainer.Find("Scroll View").Find("Viewport")
            .Find("Content");
        texts.Add(statsContainer.Find("Header").Find("Text").GetComponent<TextMeshProUGUI>());
        texts.Add(statsContainer.Find("SummaryContainer").Find("CorrectText").GetComponent<TextMeshProUGUI>());
        texts.Add(statsContainer.Find("SummaryContainer").Find("TotalQuestionsText").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("QuestionsDistribution")
            .Find("Title").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("QuestionsDistribution")
            .Find("MathStats").Find("Maths").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("QuestionsDistribution")
            .Find("ProgStats").Find("Programming").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("Percentages")
            .Find("Title").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("Percentages")
            .Find("MathStats").Find("Maths").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("Percentages")
            .Find("ProgStats").Find("Programming").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("4WeeksStats")
            .Find("Title").GetComponent<TextMeshProUGUI>());
        texts.Add(content.Find("4WeeksStats")
            .Find("ThisWeekText").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(texts.ToArray(),
            SyranexLocalisation.LocalisePanelTypes.StatsPanel);
    }
}
