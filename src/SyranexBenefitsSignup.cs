/*
 * Drives a three-screen sign-up benefits panel held as a scene singleton. Awake claims the static
 * Instance and caches the three screenshot objects under the BenefitsOfSignup child, and Start
 * then localises their text, so those cached screens must exist before it runs. ShowScreenOne is
 * the static entry point that brings the panel to the front and shows the first screen. The
 * instance methods switch between the screens or hide them, so at most one screen is active after
 * any of these calls.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;



public class SyranexBenefitsSignup : MonoBehaviour
{

    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static SyranexBenefitsSignup Instance { get; private set; }

    GameObject _benefitsScreenOne;
    GameObject _benefitsScreenTwo;
    GameObject _benefitsScreenThree;

    void Awake()
    {
        // A second copy logs a warning and destroys only this component, not its GameObject, so
        // the first copy keeps serving calls through Instance.
        if (Instance == null)
        {
            Instance = this;
            // Transform.Find returns null for a missing child, so a renamed panel or screenshot
            // makes these lookups throw here.
            Transform benefitsPanel = transform.Find("BenefitsOfSignup");
            _benefitsScreenOne = benefitsPanel.Find("ScreenShot1").gameObject;
            _benefitsScreenTwo = benefitsPanel.Find("ScreenShot2").gameObject;
            _benefitsScreenThree = benefitsPanel.Find("ScreenShot3").gameObject;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }

    void Start()
    {
        LocalisePanel();
    }

    /// <summary>
    /// Static so callers need no reference, and it does nothing until an instance has woken.
    /// SetAsLastSibling moves the panel last among its siblings, so the UI draws it above them.
    /// </summary>
    public static void ShowScreenOne()
    {
        if (Instance != null)
        {
            Instance.transform.SetAsLastSibling();
            Instance._benefitsScreenOne.SetActive(true);
            Instance._benefitsScreenTwo.SetActive(false);
            Instance._benefitsScreenThree.SetActive(false);
        }
    }

    public void ShowScreenTwo()
    {
        _benefitsScreenOne.SetActive(false);
        _benefitsScreenTwo.SetActive(true);
        _benefitsScreenThree.SetActive(false);
    }

    public void ShowScreenThree()
    {
        _benefitsScreenOne.SetActive(false);
        _benefitsScreenTwo.SetActive(false);
        _benefitsScreenThree.SetActive(true);
    }

    public void HideScreens()
    {
        _benefitsScreenOne.SetActive(false);
        _benefitsScreenTwo.SetActive(false);
        _benefitsScreenThree.SetActive(false);
    }

    void LocalisePanel()
    {
        // Collects eleven text components in a fixed order, five from screen one, two from screen
        // two and four from screen three. It hands them to the localisation service as one array
        // tagged with the SkipSignupScreen panel type.
        List<TextMeshProUGUI> localisablePanelObjects = new List<TextMeshProUGUI>();

        localisablePanelObjects.Add(_benefitsScreenOne.transform.Find("Banner").Find("Text").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenOne.transform.Find("Text (1)").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenOne.transform.Find("Text (2)").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenOne.transform.Find("Text (3)").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenOne.transform.Find("Icons").Find("IconsMore").Find("Text").GetComponent<TextMeshProUGUI>());

        localisablePanelObjects.Add(_benefitsScreenTwo.transform.Find("Banner").Find("Text").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenTwo.transform.Find("EggPanel").Find("Text").GetComponent<TextMeshProUGUI>());

        localisablePanelObjects.Add(_benefitsScreenThree.transform.Find("Banner").Find("Text").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenThree.transform.Find("Image1").Find("Text").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenThree.transform.Find("Image2").Find("Text").GetComponent<TextMeshProUGUI>());
        localisablePanelObjects.Add(_benefitsScreenThree.transform.Find("Image3").Find("Text").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(localisablePanelObjects.ToArray(), SyranexLocalisation.LocalisePanelTypes.SkipSignupScreen);
    }
}
