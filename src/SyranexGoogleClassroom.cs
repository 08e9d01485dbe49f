/*
 * Runs a panel that lists classroom courses, then the students of a chosen course, and either
 * shows one student's statistics or posts an announcement to that course. OpenGoogleClassroomPanel
 * clears both lists, locks the controls and asks GoogleClassroom for courses, keeping the first
 * reply in _courses for later opens. Choosing a course locks the controls again and requests its
 * students, and the students callback unlocks them and builds one toggle per student. Choosing a
 * student fetches that student's data, hands it to the SyranexStatistics component on the same
 * GameObject and closes the panel. Every callback returns early if the panel was closed while it
 * waited.
 */
using Syranex.Sdk.Interface;
using Syranex.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SyranexGoogleClassroom : MonoBehaviour
{

    public GameObject GoogleClassroomTogglePrefab;
    public GameObject ClassRoomPanel;
    public GameObject ClassroomsContent;
    public GameObject StudentsContent;

    public GameObject StudentProgressPanel;
    public GameObject AnnouncementPanel;

    public Button OpenGCButton;
    public Button ShareToGoogleButton;
    public Toggle StudentsToggle;
    public Toggle AnnounmentToggle;
    public InputField AnnouncementTitleText;
    public InputField AnnouncementBodyText;
    public Text AnnouncementStatus;
    public Text NoStudentsFoundText;

    public GameObject ClassroomWaitingIndicator;
    public GameObject StudentWaitingIndicator;
    public GameObject NoInternetConnectionPanel;

    /// <summary>
    /// Set when a course is chosen and used as the target of MakeAnnouncement; it stays null until
    /// a course is chosen.
    /// </summary>
    private string _selectedClassroomId = null;
    /// <summary>
    /// Lets SelectClassroom ignore further events from the course toggle that is already selected,
    /// so its students are not fetched twice.
    /// </summary>
    private Toggle _lastClickedClassroomToggle = null;

    /// <summary>
    /// Maps course id to display name: the key becomes the toggle's object name and the id passed
    /// to GetStudents, and the value becomes its label.
    /// </summary>
    private Dictionary<string, string> _courses = null;
    /// <summary>
    /// Handle to the pending HideAnnouncementText coroutine, kept so that a newer status message
    /// can cancel it.
    /// </summary>
    private Coroutine _hideAnnouncementText = null;

    public void Start()
    {
    }

    /// <summary>
    /// A false value does nothing, which leaves the panels as the other tab's handler set them.
    /// </summary>
    public void ToogleStudentPanel(bool value)
    {
        if (value)
        {
            StudentProgressPanel.SetActive(true);
            AnnouncementPanel.SetActive(false);
        }
    }

    public void ToogleAnnouncementPanel(bool value)
    {
        if (value)
        {
            StudentProgressPanel.SetActive(false);
            AnnouncementPanel.SetActive(true);
        }
    }

    public void OpenGoogleClassroomPanel(bool playSound)
    {
        if (playSound)
        {
            SyranexAudioManager.Instance.Play("buttonclick");
        }

        // Destroy takes effect at the end of the frame, so childCount stays the same during the
        // loop and every index is still valid.
        for (int i = 0; i < ClassroomsContent.transform.childCount; ++i)
        {
            Destroy(ClassroomsContent.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < StudentsContent.transform.childCount; ++i)
        {
            Destroy(StudentsContent.transform.GetChild(i).gameObject);
        }

        // These stay locked until the students of a course arrive in
        // GoogleClassroomStudentsRecieved.
        ShareToGoogleButton.interactable = false;
        AnnouncementTitleText.interactable = false;
        AnnouncementBodyText.interactable = false;
        StudentsToggle.interactable = false;
        AnnounmentToggle.interactable = false;

        AnnouncementPanel.SetActive(false);
        StudentProgressPanel.SetActive(false);

        AnnounmentToggle.gameObject.SetActive(false);
        StudentsToggle.gameObject.SetActive(false);

        OpenGCButton.gameObject.SetActive(true);
        ClassRoomPanel.SetActive(true);

        AnnouncementTitleText.text = "";
        AnnouncementBodyText.text = "";

        StudentWaitingIndicator.SetActive(false);
        NoStudentsFoundText.gameObject.SetActive(false);

        // Only the first open fetches courses; later opens rebuild the toggles from the cache by
        // calling the callback directly.
        if (_courses == null)
        {
            ClassroomWaitingIndicator.SetActive(true);
            GoogleClassroom.GetCourses(GoogleClassroomCoursesRecieved);
        }
        else
        {
            ClassroomWaitingIndicator.SetActive(false);
            GoogleClassroomCoursesRecieved(_courses);
        }
    }

    private void GoogleClassroomCoursesRecieved(Dictionary<string, string> courses)
    {
        // If the panel closed before the reply arrived, the reply is dropped and _courses stays
        // null, so the next open fetches again.
        if (!ClassRoomPanel.activeSelf) return;

        if (_courses == null)
        {
            _courses = courses;
        }

        Toggle lastToggle = null;

        foreach (KeyValuePair<string, string> course in courses)
        {
            GameObject instance = Instantiate(GoogleClassroomTogglePrefab);
            instance.transform.SetParent(ClassroomsContent.transform, false);
            instance.name = course.Key;
            instance.GetComponentInChildren<Text>().text = course.Value;
            Toggle classroomToggle = instance.GetComponent<Toggle>();
            classroomToggle.group = ClassroomsContent.GetComponent<ToggleGroup>();
            // The toggle's value is ignored, so turning a toggle off also calls SelectClassroom.
            // The id and name are read back from the instance's name and label when the event
            // fires.
            classroomToggle.onValueChanged.AddListener(value => SelectClassroom(classroomToggle, instance.name, instance.GetComponentInChildren<Text>().text));
            lastToggle = classroomToggle;
        }
        
        ClassroomWaitingIndicator.SetActive(false);

        // When there is exactly one course, setting isOn fires the listener and loads its students
        // at once. With zero courses this is skipped, so the null lastToggle is never used.
        if (courses.Count == 1)
        {
            lastToggle.isOn = true;
        }
    }

    private void SelectClassroom(Toggle classroomToggle, string classroomId, string classroomName)
    {
        // The click sound plays even for a repeated event that the next check then ignores.
        SyranexAudioManager.Instance.Play("buttonclick");

        // Filters out repeated events from the selected toggle, such as its turning-off event, so
        // the student list is not cleared and fetched again.
        if (classroomToggle == _lastClickedClassroomToggle) return;

        _lastClickedClassroomToggle = classroomToggle;

        for (int i = 0; i < StudentsContent.transform.childCount; ++i)
        {
            Destroy(StudentsContent.transform.GetChild(i).gameObject);
        }
        // Course toggles stay locked until the students callback re-enables them, so a second
        // request cannot start while one is pending.
        for (int i = 0; i < ClassroomsContent.transform.childCount; ++i)
        {
            ClassroomsContent.transform.GetChild(i).GetComponent<Toggle>().interactable = false;
        }

        ShareToGoogleButton.interactable = false;
        AnnouncementTitleText.interactable = false;
        AnnouncementBodyText.interactable = false;
        StudentsToggle.interactable = false;
        AnnounmentToggle.interactable = false;
        NoStudentsFoundText.gameObject.SetActive(false);

        StudentWaitingIndicator.SetActive(true);
        _selectedClassroomId = classroomId;
        GoogleClassroom.GetStudents(classroomId, GoogleClassroomStudentsRecieved);
    }

    private void GoogleClassroomStudentsRecieved(Dictionary<string, string> students)
    {
        if (!ClassRoomPanel.activeSelf) return;

        for (int i = 0; i < ClassroomsContent.transform.childCount; ++i)
        {
            ClassroomsContent.transform.GetChild(i).GetComponent<Toggle>().interactable = true;
        }

        ShareToGoogleButton.interactable = true;
        AnnouncementTitleText.interactable = true;
        AnnouncementBodyText.interactable = true;
        StudentsToggle.interactable = true;
        AnnounmentToggle.interactable = true;
        AnnouncementPanel.SetActive(false);
        // The student progress tab is shown by default after a course loads.
        StudentProgressPanel.SetActive(true);

        AnnounmentToggle.gameObject.SetActive(true);
        StudentsToggle.gameObject.SetActive(true);

        StudentWaitingIndicator.SetActive(false);

        foreach (KeyValuePair<string, string> student in students)
        {
            GameObject instance = Instantiate(GoogleClassroomTogglePrefab);
            instance.transform.SetParent(StudentsContent.transform, false);
            instance.name = student.Key;
            instance.GetComponentInChildren<Text>().text = student.Value;
            instance.GetComponent<Toggle>().group = StudentsContent.GetComponent<ToggleGroup>();
            instance.GetComponent<Toggle>().onValueChanged.AddListener(value => SelectStudent(instance.name, instance.GetComponentInChildren<Text>().text));
        }

        // An empty reply leaves the list blank and shows the no-students message instead.
        if (students.Count == 0)
        {
            NoStudentsFoundText.gameObject.SetActive(true);
        }
    }

    private void SelectStudent(string studentId, string studentName)
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        // Nothing here unlocks these controls; the data callback closes the panel, and reopening
        // it rebuilds the toggles.
        for (int i = 0; i < ClassroomsContent.transform.childCount; ++i)
        {
            ClassroomsContent.transform.GetChild(i).GetComponent<Toggle>().interactable = false;
        }

        for (int i = 0; i < StudentsContent.transform.childCount; ++i)
        {
            StudentsContent.transform.GetChild(i).GetComponent<Toggle>().interactable = false;
        }

        StudentsToggle.interactable = false;
        AnnounmentToggle.interactable = false;
        GoogleClassroom.GetStudentData(studentId, GoogleClassroomStudentDataRecieved);
    }

    private void GoogleClassroomStudentDataRecieved(Hashtable hashtable)
    {
        if (!ClassRoomPanel.activeSelf) return;

        // The raw reply is turned into a summary by the statistics component, and the panel is
        // then filled with that summary and its grade.
        Syranex.Core.Entities.Statistic.Summary summary = GetComponent<SyranexStatistics>().GetSummaryWithHashtable(hashtable, 0, true);
        GetComponent<SyranexStatistics>().UpdateStatisticsPanelGoogleClassroom(summary, summary.Grade);

        ClassRoomPanel.SetActive(false);
    }

    public void CloseGoogleClassroomPanel()
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        // Closing without choosing a student restores the default statistics with the local
        // player's own grade.
        GetComponent<SyranexStatistics>().UpdateStatisticsPanelDefault(MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade());
        ClassRoomPanel.SetActive(false);
    }

    /// <summary>
    /// Posts the title and body to the course in _selectedClassroomId. The controls stay locked
    /// until AnnouncementResponse runs.
    /// </summary>
    public void MakeAnnouncement()
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        for (int i = 0; i < ClassroomsContent.transform.childCount; ++i)
        {
            ClassroomsContent.transform.GetChild(i).GetComponent<Toggle>().interactable = false;
        }

        ShareToGoogleButton.interactable = false;
        StudentsToggle.interactable = false;
        AnnounmentToggle.interactable = false;
        AnnouncementTitleText.interactable = false;
        AnnouncementBodyText.interactable = false;
        GoogleClassroom.PostAnnouncement(_selectedClassroomId, AnnouncementTitleText.text, AnnouncementBodyText.text, AnnouncementResponse);
    }

    private void AnnouncementResponse(string result)
    {
        if (!ClassRoomPanel.activeSelf) return;

        for (int i = 0; i < ClassroomsContent.transform.childCount; ++i)
        {
            ClassroomsContent.transform.GetChild(i).GetComponent<Toggle>().interactable = true;
        }

        ShareToGoogleButton.interactable = true;
        StudentsToggle.interactable = true;
        AnnounmentToggle.interactable = true;
        AnnouncementTitleText.interactable = true;
        AnnouncementBodyText.interactable = true;

        AnnouncementTitleText.text = "";
        AnnouncementBodyText.text = "";

        // Any non-null result counts as posted and null counts as failed. The input fields were
        // already cleared in either case.
        if (result != null)
        {
            AnnouncementStatus.text = "Announcement Posted";
        }
        else
        {
            AnnouncementStatus.text = "Announcement Failed";
        }

        AnnouncementStatus.gameObject.SetActive(true);
        // The status message hides after 3 seconds; a newer response restarts the timer, so an
        // earlier one cannot hide the newer message early.
        if (_hideAnnouncementText != null) StopCoroutine(_hideAnnouncementText);
        _hideAnnouncementText = StartCoroutine(HideAnnouncementText(3));
    }

    IEnumerator HideAnnouncementText(float delay)
    {
        // WaitForSeconds counts scaled time, so a lowered timeScale keeps the message visible for
        // longer.
        yield return new WaitForSeconds(delay);
        AnnouncementStatus.gameObject.SetActive(false);
    }

    private bool HasInternetConnection()
    {
        // True only for carrier data or local network reachability, so NotReachable gives false.
        return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public void CloseInternetConnectionWarning()
    {
        NoInternetConnectionPanel.SetActive(false);
    }
}
