/*
 * Shows the terms panel and routes the answer. With a decline callback, both yes and no buttons
 * appear; without one, only the accept-only button shows. Accepting with no accept callback stores
 * the acceptance in PlayerPrefs and, when a user exists, tells the user interface; with a
 * callback, only the callback runs. CheckTerms opens the panel with no callbacks.
 */
using System.Collections.Generic;
using Syranex.Core.Entities;
using Syranex.Sdk.Interface;
using TMPro;
using UnityEngine;

public class SyranexTerms : MonoBehaviour
{
    public static SyranexTerms Instance { get; private set; }

    private GameObject _termsPanel;
    private GameObject _acceptButton;
    private GameObject _declineButton;
    private GameObject _acceptOnlyButton;

    /// <summary>
    /// Kept until the next ShowTermsPanel call replaces them; they are not cleared after use.
    /// </summary>
    private System.Action _acceptTerms;
    private System.Action _declineTerms;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            _termsPanel = transform.Find("TermsPanel").gameObject;
            _acceptButton = _termsPanel.transform.Find("Panel").Find("TermsYesButton").gameObject;
            _declineButton = _termsPanel.transform.Find("Panel").Find("TermsNoButton").gameObject;
            _acceptOnlyButton = _termsPanel.transform.Find("Panel").Find("TermsYesOnlyButton").gameObject;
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

    public void ShowTermsPanel(System.Action acceptTerms, System.Action declineTerms)
    {
        _termsPanel.SetActive(true);

        _acceptTerms = acceptTerms;
        _declineTerms = declineTerms;

        _acceptButton.SetActive(declineTerms != null);
        _declineButton.SetActive(declineTerms != null);
        _acceptOnlyButton.SetActive(declineTerms == null);
    }

    public void AcceptTerms()
    {
        _termsPanel.SetActive(false);

        if (_acceptTerms != null)
        {
            _acceptTerms();
        }
        else
        {
            // Saving right away writes the flag to disk, so CheckTerms sees it on the next launch.
            PlayerPrefs.SetInt("syranex_termsAccepted", 1);
            PlayerPrefs.Save();

            if (MonoInterface<UserInterface>.GetInstance().GetUser() != null)
            {
                MonoInterface<UserInterface>.GetInstance().AcceptTerms();
            }
        }
    }

    /// <summary>
    /// With no decline callback, declining only hides the panel and stores nothing.
    /// </summary>
    public void DeclineTerms()
    {
        _termsPanel.SetActive(false);
        if (_declineTerms != null)
        {
            _declineTerms();
        }
    }

    /// <summary>
    /// A missing key counts as accepted because the default is 1, so the panel opens only for an
    /// explicit 0 when signup was not skipped.
    /// </summary>
    public void CheckTerms()
    {
        int termsAccepted = PlayerPrefs.GetInt("syranex_termsAccepted", 1);
        int skippedSignup = PlayerPrefs.GetInt("syranex_skippedSignup", 0);
        if (termsAccepted == 0 && skippedSignup == 0)
        {
            ShowTermsPanel(null, null);
        }
    }

    /// <summary>
    /// Localises the body text and the three button labels as the create-account screen, and
    /// localises the scrolling terms body separately through the terms key of the menu panel.
    /// </summary>
    private void LocalisePanel()
    {
        List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
        // Find and add references here
        texts.Add(_termsPanel.transform.Find("Panel").Find("Text")
            .GetComponent<TextMeshProUGUI>());
        texts.Add(_termsPanel.transform.Find("Panel").Find("TermsYesButton").Find("Text")
            .GetComponent<TextMeshProUGUI>());
        texts.Add(_termsPanel.transform.Find("Panel").Find("TermsNoButton").Find("Text")
            .GetComponent<TextMeshProUGUI>());
        texts.Add(_termsPanel.transform.Find("Panel").Find("TermsYesOnlyButton").Find("Text")
            .GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(texts.ToArray(),
            SyranexLocalisation.LocalisePanelTypes.CreateAccountScreen);

        Dictionary<string, TextMeshProUGUI> textMap = new Dictionary<string, TextMeshProUGUI>();
        textMap.Add("terms", _termsPanel.transform.Find("Panel").Find("Scroll View")
            .Find("Viewport").Find("Content").Find("Text").GetComponent<TextMeshProUGUI>());
        SyranexLocalisation.Instance.LocaliseUIPanelWithDictionary(textMap, SyranexLocalisation.LocalisePanelTypes.MenuPanel);
    }
}
