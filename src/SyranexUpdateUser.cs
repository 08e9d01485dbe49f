/*
 * Runs a single panel where the player enters an email and password to sign up or update their
 * account. Awake caches the panel's child controls by name. ShowScreen opens the panel, and
 * SignupUser sends the request with success, error and completion callbacks. The
 * _finishedUpdatingUser flag, which other code reads through the static accessors, goes false
 * while a request is pending and back to true when FinishedUpdatingUser runs or the panel is
 * hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Syranex.Sdk.Interface;

public class SyranexUpdateUser : MonoBehaviour
{
    public static SyranexUpdateUser Instance;

    GameObject _updateUserPanel;
    InputField _emailField;
    InputField _passwordField;
    Button _signupButton;

    bool _loading = false;
    bool _finishedUpdatingUser = true;

    #region MonoBehaviour Functions
    void Awake()
    {
        // Only the first instance registers; a later copy destroys just this component, not its
        // GameObject, so the static methods always reach the first panel.
        if (Instance == null)
        {
            Instance = this;
            // Transform.Find returns null for a missing child, so renaming any of these children
            // makes Awake throw a NullReferenceException.
            _updateUserPanel = transform.Find("UpdateUserPanel").gameObject;

            _emailField = _updateUserPanel.transform.Find("EmailField").GetComponent<InputField>();
            _passwordField = _updateUserPanel.transform.Find("PasswordField").GetComponent<InputField>();
            _signupButton = _updateUserPanel.transform.Find("RegisterButton").GetComponent<Button>();
        }
        else
        {
            Debug.LogWarning(this.GetType().ToString() + " already exists!");
            Destroy(this);
        }
    }

    void Start()
    {
        LocalisePanel();
    }
    #endregion

    public static void ShowScreen()
    {
        if (Instance != null)
        {
            // Moving the panel to the last sibling draws it above the other UI under the same
            // parent.
            Instance.transform.SetAsLastSibling();
            Instance._updateUserPanel.SetActive(true);
        }
    }

    public void HideScreen()
    {
        _updateUserPanel.SetActive(false);
        // Leaving the panel also resets the flag, so code polling GetFinishedUpdatingUser stops
        // waiting on an abandoned request.
        _finishedUpdatingUser = true;
        SyranexStatistics.Instance.BackToMathlab();
    }

    public void SignupUser()
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        // Cleared before the request so GetFinishedUpdatingUser reports false until the
        // FinishedUpdatingUser callback, or leaving the panel, sets it back.
        _finishedUpdatingUser = false;

        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        // FinishedUpdatingUser is handed over as the completion callback; errors are routed to
        // SyranexErrorHandler instead.
        MonoInterface<UserInterface>.GetInstance().SignupUpdate(_emailField.text, _passwordField.text, true, SyranexErrorHandler.OnUpdateUserInfo, SyranexErrorHandler.OnUpdateUserError, FinishedUpdatingUser);
    }

    public void SetLoading(bool state)
    {
        _loading = state;
        EnableButtons();
    }

    public void EnableButtons()
    {
        // For example, "a@b" with an empty password leaves the button disabled, as does any input
        // while loading.
        if (!_loading && _emailField.text.Length > 0 && _passwordField.text.Length > 0)
        {
            _signupButton.interactable = true;
        }
        else
        {
            _signupButton.interactable = false;
        }
    }

    public static bool GetFinishedUpdatingUser()
    {
        // With no panel instance this reports true, so callers never wait on a panel that does not
        // exist.
        return Instance == null ? true : Instance._finishedUpdatingUser;
    }

    public void FinishedUpdatingUser()
    {
        SetFinishedUpdatingUser(true);

        SyranexStatistics.Instance.FinishedDownloadingStats();
        _updateUserPanel.SetActive(false);
    }

    public static void SetFinishedUpdatingUser(bool state)
    {
        if (Instance != null)
        {
            Instance._finishedUpdatingUser = state;
        }
    }

    public void ShowSignupBenefits()
    {
        SyranexBenefitsSignup.ShowScreenOne();
    }

    void LocalisePanel()
    {
        List<TextMeshProUGUI> _texts = new List<TextMeshProUGUI>();
        _texts.Add(_updateUserPanel.transform.Find("InfoText").GetComponent<TextMeshProUGUI>());
        _texts.Add(_updateUserPanel.transform.Find("EmailField").Find("Placeholder").GetComponent<TextMeshProUGUI>());
        _texts.Add(_updateUserPanel.transform.Find("PasswordField").Find("Placeholder").GetComponent<TextMeshProUGUI>());
        _texts.Add(_updateUserPanel.transform.Find("BackButton").Find("Text").GetComponent<TextMeshProUGUI>());

        // The four texts are passed in the order collected above: info text, the email and
        // password placeholders, then the back-button label.
        SyranexLocalisation.Instance.LocaliseUIPanel(_texts.ToArray(), SyranexLocalisation.LocalisePanelTypes.UpdateUserPanel, null);
    }
}
