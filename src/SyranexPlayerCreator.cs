/*
 * Runs a player-profile form: Start finds its widgets under the "CreatePlayerScreen" child, and
 * the user steps through avatar, grade, gender and subject selectors before it registers a new
 * player or updates the current one through PlayerInterface. The chosen gender and subject live
 * only in which Image is enabled, and the grade only in the grade label's text, so each step
 * method reads and writes the UI directly and later code parses the label back with int.Parse.
 * StartCreatingNewPlayer relies on the fields Start fills in, and it presets or resets the form by
 * calling the step methods repeatedly until they match. The two callbacks it stores go to the
 * player requests and, when backing out of a new profile, to the pick-player panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syranex.Sdk.Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Syranex.Core.Gender;
using Syranex.Core.Subject;

public class SyranexPlayerCreator : MonoBehaviour
{
	/// <summary>
	/// Awake sets this to the first instance; a later copy logs a warning and removes itself, so
	/// other classes reach the form only through this field.
	/// </summary>
	public static SyranexPlayerCreator Instance;
	private GameObject _createPlayerScreen;

	private InputField _nicknameFieldCreatePlayer;
	private Image _avatarImage;
	private Button _createPlayerButton;
	private Button _backFromCreatePlayerButton;
	private TextMeshProUGUI _gradeNumberText;

	private Button _increaseAvatarButton;
	private Button _decreaseAvatarButton;
	private Button _increaseGradeButton;
	private Button _decreaseGradeButton;
	private Button _increaseGenderButton;
	private Button _decreaseGenderButton;
	private Button _increaseSubjectButton;
	private Button _decreaseSubjectButton;

	private Image _boyGenderImage;
	private Image _girlGenderImage;
	private Image _noGenderImage;
	private Image _mathSubjectImage;
	private Image _progSubjectImage;

	/// <summary>
	/// Set from outside by SetCameFromMathlab and read only when backing out of a new profile,
	/// where it is passed on to the pick-player panel.
	/// </summary>
	private bool cameFromMathlab;
	/// <summary>
	/// When true, backing out of edit mode reopens statistics instead of the maths-lab panel; the
	/// back handler clears it after use.
	/// </summary>
	private bool _cameFromStatistics;

	/// <summary>
	/// When true, backing out of a new profile only clears this flag and does not open the
	/// pick-player panel.
	/// </summary>
	private bool _mathlabAddButton;
	public bool CameFromMathLabAddButton
    {
		get
        {
			return _mathlabAddButton;
        }
		set
        {
			_mathlabAddButton = value;
        }
    }

	/// <summary>
	/// Chooses UpdatePlayer over RegisterPlayer and picks the back route; cleared on every back
	/// path, on a successful update and by ChangeSubjectFromMathlab.
	/// </summary>
	private bool _editingPlayer;
	/// <summary>
	/// Index into the Normal-pose Avatars list, kept in 0..Count-1 by the two step methods and sent
	/// as the player's avatar.
	/// </summary>
	private int _avatarIndex = 0;

	/// <summary>
	/// Stored by StartCreatingNewPlayer or ShowCreatePlayerScreen; invoked after a successful
	/// register or update.
	/// </summary>
	private Action OnLoginWithNewPlayer;
	private Action OnFinishedDownloadingSubtopics;

    void Awake() {
	    if (Instance == null)
	    {
		    Instance = this;
	    }
	    else
	    {
		    Debug.LogWarning(GetType() + " already exists!");
		    // Destroy(this) removes only this component, so the GameObject stays and Instance
		    // still points to the first copy.
		    Destroy(this);
	    }
    }

    // Start is called before the first frame update
    void Start() {
	    // These Find paths must match the scene hierarchy; a missing child gives a null here and
	    // the chained GetComponent call throws.
	    _createPlayerScreen = transform.Find("CreatePlayerScreen").gameObject;

	    _createPlayerButton = _createPlayerScreen.transform.Find("CreatePlayerButton").GetComponent<Button>();
	    _backFromCreatePlayerButton = _createPlayerScreen.transform.Find("BackButton").GetComponent<Button>();

	    Transform container = _createPlayerScreen.transform.Find("Container");
	    Transform avatarContainer = container.Find("Avatar");
	    Transform gradeContainer = container.Find("Grade");
	    Transform genderContainer = container.Find("Gender");
	    Transform subjectContainer = container.Find("Subject");

	    _avatarImage = avatarContainer.Find("AvatarImage").GetComponent<Image>();
	    _nicknameFieldCreatePlayer = avatarContainer.Find("NicknameField").GetComponent<InputField>();
	    _gradeNumberText = gradeContainer.Find("NumberText").GetComponent<TextMeshProUGUI>();

	    _increaseAvatarButton = avatarContainer.Find("NextButton").GetComponent<Button>();
	    _decreaseAvatarButton = avatarContainer.Find("PreviousButton").GetComponent<Button>();
	    _increaseGradeButton = gradeContainer.Find("NextButton").GetComponent<Button>();
	    _decreaseGradeButton = gradeContainer.Find("PreviousButton").GetComponent<Button>();
	    _increaseGenderButton = genderContainer.Find("NextButton").GetComponent<Button>();
	    _decreaseGenderButton = genderContainer.Find("PreviousButton").GetComponent<Button>();
	    _increaseSubjectButton = subjectContainer.Find("NextButton").GetComponent<Button>();
	    _decreaseSubjectButton = subjectContainer.Find("PreviousButton").GetComponent<Button>();
	    
	    _boyGenderImage = genderContainer.Find("BoyImage").GetComponent<Image>();
	    _girlGenderImage = genderContainer.Find("GirlImage").GetComponent<Image>();
	    _noGenderImage = genderContainer.Find("NoGenderImage").GetComponent<Image>();
	    _mathSubjectImage = subjectContainer.Find("MathImage").GetComponent<Image>();
	    _progSubjectImage = subjectContainer.Find("ProgImage").GetComponent<Image>();

	    // When the InputField has no placeholder assigned, the TextMeshProUGUI on its
	    // "Placeholder" child is used, which works because InputField.placeholder takes any
	    // Graphic.
	    if (_nicknameFieldCreatePlayer.placeholder == null) {
			_nicknameFieldCreatePlayer.placeholder = _nicknameFieldCreatePlayer.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>();
		}

		ShowAvatarWithIndex(_avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Normal);
		LocalisePanel();
    }

    /// <summary>
    /// In edit mode the current player's nickname, grade, avatar, gender and subject are copied
    /// into the selectors; otherwise the form resets to an empty name, grade 0, avatar 0, boy and
    /// maths. Stepping is used rather than setting values directly so that each selector's image
    /// and text stay in step with the state.
    /// </summary>
    public void StartCreatingNewPlayer(bool editingPlayer, int playerGrade, Action loginWithNewPlayer, Action finishedDownloadingSubtopics) {
	    OnLoginWithNewPlayer = loginWithNewPlayer;
	    OnFinishedDownloadingSubtopics = finishedDownloadingSubtopics;
	    SyranexTerms.Instance.CheckTerms();

	    if (SyranexRegistration.Instance != null) {
		    SyranexRegistration.Instance.HidePanels();
	    }

	    if (SyranexFreeMode.Instance != null) {
		    SyranexFreeMode.Instance.ToggleFreemodePanel(false);
	    }

	    _backFromCreatePlayerButton.gameObject.SetActive(true);

	    if (editingPlayer) {
		    _editingPlayer = true;
		    _nicknameFieldCreatePlayer.text = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Nickname;

			//Grade
			var currentGrade = int.Parse(_gradeNumberText.text);
			// Walks the label toward playerGrade one step at a time, re-reading it after each
			// call; for example, a label of 3 and playerGrade 1 take two DecreaseGrade calls, 3 to
			// 2 to 1.
			while(playerGrade < currentGrade) {
				DecreaseGrade();
				currentGrade = int.Parse(_gradeNumberText.text);
			}

			while(playerGrade > currentGrade) {
				IncreaseGrade();
				currentGrade = int.Parse(_gradeNumberText.text);
			}

			//Avatar
			var avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
			// A saved index at or above Avatars.Count is shown as avatar 0, as ShowAvatarWithIndex
			// shows it; the wrap in IncreaseAvatar would never reach it.
			if(avatarIndex >= SyranexSetupController.Instance.GetSyranexSettings().Avatars.Count) {
				avatarIndex = 0;
			}

			// Each step also redraws the avatar image; for example, _avatarIndex 4 and a saved
			// index of 1 take three DecreaseAvatar calls.
			while(avatarIndex < _avatarIndex) {
				DecreaseAvatar();
			}

			while(avatarIndex > _avatarIndex) {
				IncreaseAvatar();
			}

			//Gender
			var gender = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Gender;

			// Gender behaves as an ordered selector boy, girl, none in which DecreaseGender moves
			// toward boy and IncreaseGender toward none without wrapping, so these loops stop at
			// the ends and one step reaches girl from either side.
			if(gender == GenderType.BOY) {
				while(!_boyGenderImage.enabled) {
					DecreaseGender();
				}
			} else if(gender == GenderType.GIRL) {
				if(_boyGenderImage.enabled) {
					IncreaseGender();
				} else if(_noGenderImage.enabled) {
					DecreaseGender();
				}
			} else {
				while(!_noGenderImage.enabled) {
					IncreaseGender();
				}
			}

			//Subject
			var subject = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject;

			// Subject has only two options and either step method flips it, so a single call
			// switches it.
			if(subject == SubjectType.MATH && _progSubjectImage.enabled) {
				IncreaseSubject();
			} else if(subject == SubjectType.PROG && _mathSubjectImage.enabled) {
				DecreaseSubject();
			}
		} else {
			_nicknameFieldCreatePlayer.text = "";

			var currentGrade = int.Parse(_gradeNumberText.text);
			// The loop stops at 0 because one more DecreaseGrade would wrap the label to 5; from
			// grade g it takes g calls.
			while(currentGrade > 0) {
				DecreaseGrade();
				currentGrade = int.Parse(_gradeNumberText.text);
			}

			while(_avatarIndex > 0) {
				DecreaseAvatar();
			}

			while(!_boyGenderImage.enabled) {
				DecreaseGender();
			}

			// The subject selector resets to maths for a new profile.
			if(_progSubjectImage.enabled) {
				IncreaseSubject();
			}
		}

		_createPlayerScreen.SetActive(true);
    }

    /// <summary>
    /// Hides the form and then routes back: edit mode goes to statistics or the maths-lab panel,
    /// the maths-lab add flag just clears itself, and any other case reopens the pick-player panel
    /// with the stored callbacks.
    /// </summary>
    public void BackFromCreatePlayerScreen() {
		_backFromCreatePlayerButton.gameObject.SetActive(false);
	    _createPlayerScreen.SetActive(false);

	    if (_editingPlayer) {
			if(_cameFromStatistics) {
				_cameFromStatistics = false;
				// The grade is pushed to GarteRix before OpenStatistics so the statistics open on
				// the player's current grade.
				GarteRix.Instance.SetPlayerGrade(MonoInterface<PlayerInterface>.GetInstance().GetPlayerGrade());
				GarteRix.Instance.OpenStatistics();
			} else {
				GarteRix.Instance.ShowMathlabPanel();
			}
		} else if (CameFromMathLabAddButton)
		{
			CameFromMathLabAddButton = false;
		}
		else {
			StartCoroutine(SyranexPickPlayer.Instance.ShowPickPlayerPanel(cameFromMathlab, OnLoginWithNewPlayer, OnFinishedDownloadingSubtopics));
		}

	    _editingPlayer = false;
    }

    /// <summary>
    /// Reads the form and sends either an update or a new registration; the subject stays MATH when
    /// neither subject image is enabled, and RandomTopics is set only on the maths path.
    /// </summary>
    public void RegisterPlayer() {
	    SyranexAudioManager.Instance.Play("buttonclick");
	    SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);

	    var subject = SubjectType.MATH;
	    
	    var grade = int.Parse(_gradeNumberText.text);

	    if (_mathSubjectImage.enabled) {
		    subject = SubjectType.MATH;
		    SyranexQuestionsBase.RandomTopics = true;
	    } else if (_progSubjectImage.enabled) {
		    subject = SubjectType.PROG;
	    }

	    // Saved question templates and the saved base value are cleared before the request in both
	    // modes.
	    MonoInterface<SetupInterface>.GetInstance().ResetQuestionTemplatesSaved();
	    PlayerPrefs.SetFloat("syranex_baseSaved", 0);
	    
	    // Edit mode lasts until the update succeeds, so a refused update can be corrected and saved again.
	    if (_editingPlayer) {
		    StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().UpdatePlayer(_boyGenderImage.enabled,
			    _girlGenderImage.enabled, _nicknameFieldCreatePlayer.text, grade, _avatarIndex,
			    SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(), subject, 
			    SyranexErrorHandler.OnRegisterNewPlayerInfo, SyranexErrorHandler.OnRegisterNewPlayerError, 
			    FinishedUpdatingPlayer,
		    	OnFinishedDownloadingSubtopics));
	    } else {
		    
		    // Gender goes as two flags, boy and girl; the no-gender choice sends both as false.
		    StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().RegisterPlayer(false, _boyGenderImage.enabled,
			    _girlGenderImage.enabled, _nicknameFieldCreatePlayer.text, grade, _avatarIndex,
			    SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(), subject, 
			    SyranexErrorHandler.OnRegisterNewPlayerInfo, SyranexErrorHandler.OnRegisterNewPlayerError,
			    FinishedRegistringPlayer,
		    	OnFinishedDownloadingSubtopics));
	    }

	    // StartCoroutine returns at the request's first yield, so the question panel switch runs
	    // before the request has finished.
	    SubjectChangedLoadQuestionPanel();
    }

    /// <summary>
    /// Success callback for UpdatePlayer; it leaves edit mode only here, so a failed update keeps
    /// the form in edit mode.
    /// </summary>
    private void FinishedUpdatingPlayer() {
	    _editingPlayer = false;
	    _createPlayerScreen.SetActive(false);
	    OnLoginWithNewPlayer();
    }

    /// <summary>
    /// Success callback for a new registration; _editingPlayer is already false in this path.
    /// </summary>
    private void FinishedRegistringPlayer() {
	    _createPlayerScreen.SetActive(false);
	    OnLoginWithNewPlayer();
    }

    /// <summary>
    /// Reuses StartCreatingNewPlayer in edit mode only to load the current player into the
    /// selectors and store the setup controller's callbacks, then hides the form and sends
    /// UpdatePlayer with the given subject instead of the subject selector's value.
    /// </summary>
    public void ChangeSubjectFromMathlab(SubjectType subject, int playerGrade) {
	    StartCreatingNewPlayer(true, playerGrade, SyranexSetupController.Instance.LoadMainMenuShowMathlab, SyranexSetupController.Instance.FinishedDownloadingAndSavingSubtopics);
	    _createPlayerScreen.SetActive(false);
	    _editingPlayer = false;
	    SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
	    // The label now holds playerGrade, because StartCreatingNewPlayer stepped it there.
	    var grade = int.Parse(_gradeNumberText.text);
		MonoInterface<SetupInterface>.GetInstance().ResetQuestionTemplatesSaved();
		PlayerPrefs.SetFloat("syranex_baseSaved", 0);
	    StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().UpdatePlayer(_boyGenderImage.enabled,
		    _girlGenderImage.enabled, _nicknameFieldCreatePlayer.text, grade, _avatarIndex,
		    SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(), subject,
		    SyranexErrorHandler.OnRegisterNewPlayerInfo, SyranexErrorHandler.OnRegisterNewPlayerError,
		    FinishedUpdatingPlayer,
		    OnFinishedDownloadingSubtopics));
		// Without a question base instance the update is still sent, but no question panel is
		// loaded.
		if (SyranexQuestionsBase.Instance == null)
        {
			return;
        }
	    if (subject == SubjectType.PROG) {
		    if (SyranexQuestionsBase.Instance.GetSubjectType() != SubjectType.PROG) {
			    SyranexSetupController.Instance.LoadQuestionsPanel(SubjectType.PROG);
		    }
	    } else if (subject == SubjectType.MATH) {
		    if (SyranexQuestionsBase.Instance.GetSubjectType() != SubjectType.MATH) {
			    SyranexSetupController.Instance.LoadQuestionsPanel(SubjectType.MATH);
		    }
	    }
    }

    /// <summary>
    /// Any text, including spaces, enables the create button; only an empty field disables it.
    /// </summary>
    public void EnableButtonsCreatePlayer() {
	    if (_nicknameFieldCreatePlayer.text.Length > 0) {
		    _createPlayerButton.interactable = true;
	    } else {
		    _createPlayerButton.interactable = false;
	    }
    }

    /// <summary>
    /// The grade wraps within 0..5, so 5 goes to 0; the lower check applies only to a negative
    /// label, for example -3 goes to -2 and then 5. A label that is not an integer makes int.Parse
    /// throw.
    /// </summary>
    public void IncreaseGrade() {
	    var currentGrade = int.Parse(_gradeNumberText.text);
	    currentGrade++;
	    if (currentGrade > 5) {
		    currentGrade = 0;
	    }

	    if (currentGrade < 0) {
		    currentGrade = 5;
	    }

	    _gradeNumberText.text = currentGrade.ToString();
    }

    /// <summary>
    /// 0 goes to -1 and wraps to 5; a label above 6, for example 9, gives 8 and falls back to 0.
    /// </summary>
    public void DecreaseGrade () {
	    var currentGrade = int.Parse(_gradeNumberText.text);
	    currentGrade--;
	    if (currentGrade > 5) {
		    currentGrade = 0;
	    }

	    if (currentGrade < 0) {
		    currentGrade = 5;
	    }

	    _gradeNumberText.text = currentGrade.ToString();
    }

    /// <summary>
    /// Moves boy to girl and girl to none, and stops at none; with no image enabled it does
    /// nothing.
    /// </summary>
    public void IncreaseGender() {
	    if (_boyGenderImage.enabled) {
		    _boyGenderImage.enabled = false;
		    _girlGenderImage.enabled = true;
	    } else if (_girlGenderImage.enabled) {
		    _girlGenderImage.enabled = false;
		    _noGenderImage.enabled = true;
	    }
    }

    /// <summary>
    /// Moves none to girl and girl to boy, and stops at boy.
    /// </summary>
    public void DecreaseGender() {
	     if (_girlGenderImage.enabled) {
		    _girlGenderImage.enabled = false;
		    _boyGenderImage.enabled = true;
	    } else if (_noGenderImage.enabled) {
		    _noGenderImage.enabled = false;
		    _girlGenderImage.enabled = true;
	    } 
    }

    /// <summary>
    /// Swaps maths and programming; with only two options it has the same effect as
    /// DecreaseSubject.
    /// </summary>
    public void IncreaseSubject() {
	    if (_progSubjectImage.enabled) {
		    _mathSubjectImage.enabled = true;
		    _progSubjectImage.enabled = false;
	    } else if (_mathSubjectImage.enabled) {
		    _progSubjectImage.enabled = true;
		    _mathSubjectImage.enabled = false;
	    }
    }

    public void DecreaseSubject() {
	    if (_mathSubjectImage.enabled) {
		    _progSubjectImage.enabled = true;
		    _mathSubjectImage.enabled = false;
	    } else if (_progSubjectImage.enabled) {
		    _mathSubjectImage.enabled = true;
		    _progSubjectImage.enabled = false;
	    }
    }

    /// <summary>
    /// Loads the question panel for the selected subject only when the question base reports a
    /// different subject; with neither subject image enabled nothing happens.
    /// </summary>
    public void SubjectChangedLoadQuestionPanel() {
      if (SyranexQuestionsBase.Instance == null){
        return;
      }
	    if (_progSubjectImage.enabled ) {
		    if (SyranexQuestionsBase.Instance.GetSubjectType() != SubjectType.PROG) {
			    SyranexSetupController.Instance.LoadQuestionsPanel(SubjectType.PROG);
		    }
	    } else if (_mathSubjectImage.enabled) {
		    if (SyranexQuestionsBase.Instance.GetSubjectType() != SubjectType.MATH) {
			    SyranexSetupController.Instance.LoadQuestionsPanel(SubjectType.MATH);
		    }
	    }
    }

    /// <summary>
    /// The list is chosen by pose, with Normal for any pose other than Happy or Pointing; an empty
    /// or null list is rebuilt by SetupAvatarLists first.
    /// </summary>
    public void ShowAvatarWithIndex(int index, Image avatarImage, SyranexSettings.AvatarPose avatarPose) {
		List<SyranexSettings.QuestionEntity> avatarEntities = null;

	    if (avatarPose == SyranexSettings.AvatarPose.Happy) {
		    if (SyranexSetupController.Instance.GetSyranexSettings().AvatarsHappy == null || SyranexSetupController.Instance.GetSyranexSettings().AvatarsHappy.Count == 0) {
			    SyranexSetupController.Instance.GetSyranexSettings().SetupAvatarLists();
		    }

		    avatarEntities = SyranexSetupController.Instance.GetSyranexSettings().AvatarsHappy;
	    } else if (avatarPose == SyranexSettings.AvatarPose.Pointing) {
		    if (SyranexSetupController.Instance.GetSyranexSettings().AvatarsPointing == null || SyranexSetupController.Instance.GetSyranexSettings().AvatarsPointing.Count == 0) {
			    SyranexSetupController.Instance.GetSyranexSettings().SetupAvatarLists();
		    }

		    avatarEntities = SyranexSetupController.Instance.GetSyranexSettings().AvatarsPointing;
	    } else {
			if (SyranexSetupController.Instance.GetSyranexSettings().Avatars == null || SyranexSetupController.Instance.GetSyranexSettings().Avatars.Count == 0)   {
				SyranexSetupController.Instance.GetSyranexSettings().SetupAvatarLists();
			}

			avatarEntities = SyranexSetupController.Instance.GetSyranexSettings().Avatars;
		}

	    // An index past the end shows entry 0, so index 7 with five avatars shows avatar 0; an
	    // empty list leaves the image unchanged.
	    if (index >= avatarEntities.Count) {
		    if (avatarEntities.Count > 0) {
			    index = 0;
		    } else {
			    return;
		    }
	    }

	    // The loaded sprite is cached on the entity so later calls skip Resources.Load; if no
	    // sprite loads, the current image stays.
	    if (avatarEntities [index].Image == null && !string.IsNullOrEmpty(avatarEntities [index].ImagePath)) {
		    avatarEntities [index].Image = (Sprite)Resources.Load(avatarEntities [index].ImagePath, typeof(Sprite));
    	}
    	 
	    if (avatarEntities [index].Image != null) {
		    avatarImage.sprite = avatarEntities [index].Image;
	    }
    }

    /// <summary>
    /// Wraps past the last avatar; with four avatars, index 3 goes to 0.
    /// </summary>
    public void IncreaseAvatar() {
		_avatarIndex++;

		if(_avatarIndex > SyranexSetupController.Instance.GetSyranexSettings().Avatars.Count - 1) {
			_avatarIndex = 0;
		}

		if(_avatarIndex < 0) {
			_avatarIndex = SyranexSetupController.Instance.GetSyranexSettings().Avatars.Count - 1;
		}

		ShowAvatarWithIndex(_avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Normal);
	}
    
    /// <summary>
    /// Wraps below zero; with four avatars, index 0 goes to 3.
    /// </summary>
    public void DecreaseAvatar() {
		_avatarIndex--;

		if(_avatarIndex > SyranexSetupController.Instance.GetSyranexSettings().Avatars.Count - 1) {
			_avatarIndex = 0;
		}

		if(_avatarIndex < 0) {
			_avatarIndex = SyranexSetupController.Instance.GetSyranexSettings().Avatars.Count - 1;
		}

		ShowAvatarWithIndex(_avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Normal);
	}

	public bool GetCameFromStatistics()
	{
		return _cameFromStatistics;
	}

    public void SetCameFromStatistics(bool value) {
	    _cameFromStatistics = value;
    }

    public void SetCameFromMathlab(bool value) {
	    cameFromMathlab = value;
    }

    public bool GetCameFromMathlab() {
	    return cameFromMathlab;
    }

    /// <summary>
    /// Shows the form as it was last left, without resetting the selectors, checking terms or
    /// showing the back button, which StartCreatingNewPlayer does.
    /// </summary>
    public IEnumerator ShowCreatePlayerScreen(Action loginWithNewPlayer, Action finishedDownloadingSubtopics) {		
	    OnLoginWithNewPlayer = loginWithNewPlayer;
	    OnFinishedDownloadingSubtopics = finishedDownloadingSubtopics;

	    // The panels are hidden and the form shown only after the current frame has finished
	    // rendering.
	    yield return new WaitForEndOfFrame();

	    if (SyranexRegistration.Instance != null) {
		    SyranexRegistration.Instance.HidePanels();
	    }

	    if (SyranexFreeMode.Instance != null) {
		    SyranexFreeMode.Instance.ToggleFreemodePanel(false);
	    }

	    SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

	    _createPlayerScreen.SetActive(true);
    }

    public void HidePanel() {
		_createPlayerScreen.SetActive(false);
    }

    /// <summary>
    /// Collects the grade, subject, placeholder and create-button labels and passes them to the
    /// localisation service for the RegisterPlayerPanel type; it uses _nicknameFieldCreatePlayer,
    /// so it runs at the end of Start.
    /// </summary>
    private void LocalisePanel()
    {
	    var textsToLocalise = new List<TextMeshProUGUI>();
	    textsToLocalise.Add(_createPlayerScreen.transform.Find("Container").Find("Grade").Find("Text").GetComponent<TextMeshProUGUI>());
	    textsToLocalise.Add(_createPlayerScreen.transform.Find("Container").Find("Subject").Find("Text").GetComponent<TextMeshProUGUI>());
	    textsToLocalise.Add(_nicknameFieldCreatePlayer.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>());
	    textsToLocalise.Add(_createPlayerScreen.transform.Find("CreatePlayerButton").Find("Text").GetComponent<TextMeshProUGUI>());

		SyranexLocalisation.Instance.LocaliseUIPanel(textsToLocalise.ToArray(), SyranexLocalisation.LocalisePanelTypes.RegisterPlayerPanel, null);
    }
}
