/*
 * Runs a player-picking panel. Start looks up the panel's child objects and localises its labels,
 * so it must run before any other method here. ShowPickPlayerPanel stores two callbacks, hides
 * other panels and shows the active player's avatar and name. IncreasePlayer and DecreasePlayer
 * move a shared index through the user's players, wrapping at both ends. SelectPlayer logs in as
 * the player at that index, while NewPlayer and AddPlayer hand off to the player creator; all
 * three pass on the callbacks stored by ShowPickPlayerPanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syranex.Core.Entities;
using Syranex.Core.Subject;
using Syranex.Sdk.Interface;
using TMPro;
using Unity.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class SyranexPickPlayer : MonoBehaviour
{
    #region Singleton

    public static SyranexPickPlayer Instance;

    /// <summary>
    /// Keeps the first instance as the singleton; a later duplicate destroys only this component,
    /// and its GameObject stays.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }
    #endregion

    private GameObject _pickPlayerPanel;
    private GameObject _closePanelButton;

    private Image _avatarImage;
    private TextMeshProUGUI _playerName;

    /// <summary>
    /// Position in the list from GetUsersPlayers, shared by the show, cycle and select methods.
    /// </summary>
    private int _playerIndex;

    /// <summary>
    /// Set only by ShowPickPlayerPanel and forwarded unchanged to login or player creation, so they
    /// stay null until that coroutine has run.
    /// </summary>
    private Action OnLoginWithNewPlayer;
    private Action OnFinishedDownloadingSubtopics;
    // Start is called before the first frame update
    void Start()
    {
        // Each Find path must match the child names in the hierarchy; a missing child makes the
        // chained call throw.
        _pickPlayerPanel = transform.Find("PickPlayerPanel").gameObject;
        _closePanelButton = _pickPlayerPanel.transform.Find("PickPlayerCloseButton").gameObject;

        _avatarImage = _pickPlayerPanel.transform.Find("Avatar").Find("AvatarImage").GetComponent<Image>();
        _playerName = _pickPlayerPanel.transform.Find("Avatar").Find("Text").GetComponent<TextMeshProUGUI>();

        LocalisePanel();
    }

    public IEnumerator ShowPickPlayerPanel(bool cameFromMathlab, Action loginWithNewPlayer, Action finishedDownloadingSubtopics)
    {
        OnLoginWithNewPlayer = loginWithNewPlayer;
        OnFinishedDownloadingSubtopics = finishedDownloadingSubtopics;
        SyranexTerms.Instance.CheckTerms();
        // Everything below runs after the next fixed update.
        yield return new WaitForFixedUpdate();
        if (SyranexRegistration.Instance != null)
        {
            SyranexRegistration.Instance.HidePanels();
        }

        if (SyranexFreeMode.Instance != null)
        {
            SyranexFreeMode.Instance.ToggleFreemodePanel(false);
        }
        
        SyranexPlayerCreator.Instance.SetCameFromMathlab(cameFromMathlab);
        
        _pickPlayerPanel.SetActive(true);
        // The close button is visible only when the panel was opened from Mathlab.
        _closePanelButton.SetActive(cameFromMathlab);
        
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        
        var players = MonoInterface<PlayerInterface>.GetInstance().GetUsersPlayers();
        
        // Points the index at the active player; if no id matches, the index keeps its earlier
        // value.
        for (var i = 0; i < players.Count; i++)
        {
            if (players[i].id == MonoInterface<PlayerInterface>.GetInstance().GetPlayerId())
            {
                _playerIndex = i;
            }
        }

        // Avatar choices are stored per player under a key built from the player id, and 0 is used
        // when none is saved.
        var avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
        
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Normal);
        _playerName.text = MonoInterface<PlayerInterface>.GetInstance().GetPlayerName();
    }

    public void HidePanel()
    {
        _pickPlayerPanel.SetActive(false);
    }
    
    public void IncreasePlayer()
    {
        var players = MonoInterface<PlayerInterface>.GetInstance().GetUsersPlayers();
        _playerIndex++;
        // Wraps past the end. With 3 players, index 2 becomes 3, which is over 2, so it resets to
        // 0.
        if (_playerIndex > players.Count - 1)
        {
            _playerIndex = 0;
        }
        else if (_playerIndex < 0)
        {
            _playerIndex = players.Count - 1;
        }

        var avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + players[_playerIndex].id, 0);
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Normal);
        _playerName.text = players[_playerIndex].Nickname;
    }

    public void DecreasePlayer()
    {
        var players = MonoInterface<PlayerInterface>.GetInstance().GetUsersPlayers();
        _playerIndex--;
        // Wraps before the start. With 3 players, index 0 becomes -1, so it is set to 2.
        if (_playerIndex > players.Count - 1)
        {
            _playerIndex = 0;
        }
        else if (_playerIndex < 0)
        {
            _playerIndex = players.Count - 1;
        }

        var avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + players[_playerIndex].id, 0);

        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, _avatarImage, SyranexSettings.AvatarPose.Normal);
        _playerName.text = players[_playerIndex].Nickname;
    }

    /// <summary>
    /// Returns false when no id is stored under the key; otherwise it compares the stored id with
    /// the argument, case-sensitively.
    /// </summary>
    private bool MatchingPlayerId(string id)
    {
        var currentPlayerId = PlayerPrefs.GetString("syranex_playerId");
        if (string.IsNullOrEmpty(currentPlayerId))
        {
            return false;
        }

        return currentPlayerId.Equals(id);
    }

    /// <summary>
    /// Reloads the questions panel only when the player's subject is maths or english and differs
    /// from the loaded subject. The load screen is shown in every case.
    /// </summary>
    public void LoginWithNewPlayerFromMathlab()
    {
        _pickPlayerPanel.SetActive(false);
        SubjectType subjectType = MonoInterface<PlayerInterface>.GetInstance().GetPlayer().Subject;

        if (subjectType == SubjectType.maths)
        {
            if (SyranexQuestionsBase.Instance.GetSubjectType() != SubjectType.maths)
            {
                SyranexSetupController.Instance.LoadQuestionsPanel(SubjectType.maths);
            }
        }

        else
        {
            if (subjectType == SubjectType.english)
            {
                if (SyranexQuestionsBase.Instance.GetSubjectType() != SubjectType.english)
                {
                    SyranexSetupController.Instance.LoadQuestionsPanel(SubjectType.english);
                }
            }
        }

        GarteRix.Instance.ShowLoadScreenForMathlab();
    }
    
    
    public void SelectPlayer()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        // Resets grade, next question and the saved base value before login, so the chosen player
        // starts from a cleared state.
        GarteRix.Instance.SetPlayerGrade(-1);
        
        if (SyranexQuestionsBase.Instance != null)
        {
            SyranexQuestionsBase.Instance.ResetNextQuestion();
        }

        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        PlayerPrefs.SetFloat("syranex_baseSaved",0);
        SyranexQuestionsBase.RandomTopics = true;
        var players = MonoInterface<PlayerInterface>.GetInstance().GetUsersPlayers();
        
        // The login coroutine runs on this component with the shared error handlers and the stored
        // callbacks.
        StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().LoginWithPlayer(players[_playerIndex].id,
            SyranexErrorHandler.OnLoginWithPlayerInfo, SyranexErrorHandler.OnLoginWithPlayerError, OnLoginWithNewPlayer, OnFinishedDownloadingSubtopics));
    }

    public void NewPlayer()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        GarteRix.Instance.SetPlayerGrade(-1);
        
        if (SyranexQuestionsBase.Instance != null)
        {
            SyranexQuestionsBase.Instance.ResetNextQuestion();
        }
        // Unlike AddPlayer, this hides the panel before creation starts, and it leaves
        // CameFromMathLabAddButton unchanged.
        _pickPlayerPanel.SetActive(false);
        SyranexPlayerCreator.Instance.StartCreatingNewPlayer(false, 0, OnLoginWithNewPlayer, OnFinishedDownloadingSubtopics);
    }

    public void AddPlayer()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        GarteRix.Instance.SetPlayerGrade(-1);
        
        if (SyranexQuestionsBase.Instance != null)
        {
            SyranexQuestionsBase.Instance.ResetNextQuestion();
        }
        // Flags the creator that creation began from the add button; the panel stays as it is.
        SyranexPlayerCreator.Instance.CameFromMathLabAddButton = true;
        SyranexPlayerCreator.Instance.StartCreatingNewPlayer(false, 0, OnLoginWithNewPlayer, OnFinishedDownloadingSubtopics);
    }

    public void ClosePanel()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _pickPlayerPanel.SetActive(false);
        // Closing returns to the Mathlab panel.
        GarteRix.Instance.ShowMathlabPanel();
    }

    private void LocalisePanel()
    {
        var uiElements = new List<TextMeshProUGUI>();
        uiElements.Add(_pickPlayerPanel.transform.Find("PickPlayer").GetComponent<TextMeshProUGUI>());
        uiElements.Add(_pickPlayerPanel.transform.Find("AddPlayerText").GetComponent<TextMeshProUGUI>());
        // The child name must match the hierarchy exactly as spelled here.
        uiElements.Add(_pickPlayerPanel.transform.Find("PickPlaterButton").Find("Text").GetComponent<TextMeshProUGUI>());

        // The three labels are passed in this order.
        SyranexLocalisation.Instance.LocaliseUIPanel(uiElements.ToArray(), SyranexLocalisation.LocalisePanelTypes.PickPlayerPanel, null);
    }
}
