/*
 * Runs the shop panel, which offers three packs (small, medium and large), each with a set
 * question count. Awake claims the static Instance and caches panel children by hierarchy name.
 * Start subscribes to the reward system's events, so every answer or reward redraws the counts.
 * UpdateShop reads each pack's stored progress from PlayerPrefs and shows either the pack size or
 * a bar with progress over total. The Gold buttons pass a pack id, count and float value to
 * SyranexRewardSystem, and CloseShop raises ExitShopEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SyranexShop : MonoBehaviour
{
    public static SyranexShop Instance;
    /// <summary>
    /// Read only in Awake, so changing it later does not affect whether the object survives scene
    /// loads.
    /// </summary>
    public bool DoNotDestroyOnLoad = true;
    /// <summary>
    /// Each size is both the count passed to StartShopQuestions and the total that UpdateShop
    /// compares stored progress against.
    /// </summary>
    public int _smallQuestionCount = 5;
    public int _mediumQuestionCount = 15;
    public int _largeQuestionCount = 30;
    private GameObject _shopPanel;
    private SyranexProgressBar _smallProgress;
    private SyranexProgressBar _mediumProgress;
    private SyranexProgressBar _largeProgress;
    private TextMeshProUGUI _smallQuestionCountText;
    private TextMeshProUGUI _mediumQuestionCountText;
    private TextMeshProUGUI _largeQuestionCountText;
    private Image _avatarImageShopPanel;
    public delegate void ExitShopHandler();
    public event ExitShopHandler ExitShopEvent;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            if (DoNotDestroyOnLoad)
            {
                DontDestroyOnLoad(this.gameObject);
            }
            // Find matches child names, so renaming ShopPanel, ItemPanel, small, medium, large,
            // QuestionCountText, Avatar or Image in the hierarchy makes Awake throw.
            _shopPanel = this.transform.Find("ShopPanel").gameObject;
            _smallProgress = _shopPanel.transform.Find("ItemPanel").Find("small").GetComponent<SyranexProgressBar>();
            _mediumProgress = _shopPanel.transform.Find("ItemPanel").Find("medium").GetComponent<SyranexProgressBar>();
            _largeProgress = _shopPanel.transform.Find("ItemPanel").Find("large").GetComponent<SyranexProgressBar>();
            _smallQuestionCountText = _shopPanel.transform.Find("ItemPanel").Find("small").Find("QuestionCountText").GetComponent<TextMeshProUGUI>();
            _mediumQuestionCountText = _shopPanel.transform.Find("ItemPanel").Find("medium").Find("QuestionCountText").GetComponent<TextMeshProUGUI>();
            _largeQuestionCountText = _shopPanel.transform.Find("ItemPanel").Find("large").Find("QuestionCountText").GetComponent<TextMeshProUGUI>();
            _avatarImageShopPanel = _shopPanel.transform.Find("Avatar").Find("Image").GetComponent<Image>();
        }
        else if (Instance != this)
        {
            Debug.LogWarning("Multiple instances of SyranexShop detected. Removing this one.");
            // Destroy(this) removes only this component and leaves the duplicate's GameObject in
            // place.
            Destroy(this);
        }
    }

    /// <summary>
    /// Subscribed in Start on static events, which outlive this instance, so OnDestroy removes the
    /// handlers again.
    /// </summary>
    void Start()
    {
        SyranexRewardSystem.QuestionAnsweredEvent += QuestionAnswered;
        SyranexRewardSystem.RewardEvent += Reward;
        // Runs in Start, after Awake has cached _shopPanel, which LocalisePanel searches.
        LocalisePanel();
    }

    void OnDestroy()
    {
        SyranexRewardSystem.QuestionAnsweredEvent -= QuestionAnswered;
        SyranexRewardSystem.RewardEvent -= Reward;
    }

    /// <summary>
    /// Both reward handlers ignore their arguments and redraw all three packs.
    /// </summary>
    private void QuestionAnswered(string rewardId, bool correct)
    {
        UpdateShop();
    }

    private void Reward(string rewardId, float amount)
    {
        UpdateShop();
    }

    public void OpenShop()
    {
        // Sets the static UI audio flag before showing the panel. CloseShop clears it again.
        SyranexAudioManager.IN_UI = true;
        _avatarImageShopPanel.sprite = GarteRix.Instance.GetAvatarSprite();
        _shopPanel.SetActive(true);
        SyranexUI.Instance.Toggle(true);

        UpdateShop();
    }

    private void UpdateShop()
    {
        // Stored progress per pack is read under SyranexReward- plus the pack id used in
        // GoldSmall, GoldMedium and GoldLarge, and a missing key counts as 0.
        int smallLeft = _smallQuestionCount - PlayerPrefs.GetInt("SyranexReward-goldsmall", 0);
        int mediumLeft = _mediumQuestionCount - PlayerPrefs.GetInt("SyranexReward-goldmedium", 0);
        int bigLeft = _largeQuestionCount - PlayerPrefs.GetInt("SyranexReward-goldlarge", 0);

        // For the small pack with size 5: stored 0 gives smallLeft 5, so the bar is hidden and the
        // text shows 5. Stored 2 gives smallLeft 3, calls SetProgressBar(2) and shows 2/5.
        if (smallLeft == _smallQuestionCount)
        {
            _smallProgress.HideProgressBar();
            _smallQuestionCountText.text = smallLeft + " " + SyranexLocalisation.Instance.QuestionFlowTexts["multiQuestions"];
        }
        else
        {
            _smallProgress.SetProgressBar(_smallQuestionCount - smallLeft);
            _smallQuestionCountText.text = PlayerPrefs.GetInt("SyranexReward-goldsmall", 0) + "/" + _smallQuestionCount + " " + SyranexLocalisation.Instance.QuestionFlowTexts["multiQuestions"];
        }

        if (mediumLeft == _mediumQuestionCount)
        {
            _mediumProgress.HideProgressBar();
            _mediumQuestionCountText.text = mediumLeft + " " + SyranexLocalisation.Instance.QuestionFlowTexts["multiQuestions"];
        }
        else
        {
            _mediumProgress.SetProgressBar(_mediumQuestionCount - mediumLeft);
            _mediumQuestionCountText.text = PlayerPrefs.GetInt("SyranexReward-goldmedium", 0) + "/" + _mediumQuestionCount + " " + SyranexLocalisation.Instance.QuestionFlowTexts["multiQuestions"];
        }

        if (bigLeft == _largeQuestionCount)
        {
            _largeProgress.HideProgressBar();
            _largeQuestionCountText.text = bigLeft + " " + SyranexLocalisation.Instance.QuestionFlowTexts["multiQuestions"];
        }
        else
        {
            _largeProgress.SetProgressBar(_largeQuestionCount - bigLeft);
            _largeQuestionCountText.text = PlayerPrefs.GetInt("SyranexReward-goldlarge", 0) + "/" + _largeQuestionCount + " " + SyranexLocalisation.Instance.QuestionFlowTexts["multiQuestions"];
        }
    }

    public void CloseShop()
    {
        SyranexAudioManager.IN_UI = false;
        _shopPanel.SetActive(false);
        SyranexUI.Instance.Toggle(false);
        SyranexAudioManager.Instance.Play("buttonclick");
        // The null check skips the call when nothing has subscribed. Listeners run after the panel
        // is already hidden.
        if (ExitShopEvent != null)
        {
            ExitShopEvent();
        }
    }

    public void GoldSmall()
    {
        // The pack id matches the suffix of the PlayerPrefs key that UpdateShop reads.
        SyranexRewardSystem.INSTANCE.StartShopQuestions("goldsmall", _smallQuestionCount, 30f);
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    public void GoldMedium()
    {
        SyranexRewardSystem.INSTANCE.StartShopQuestions("goldmedium", _mediumQuestionCount, 120f);
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    public void GoldLarge()
    {
        SyranexRewardSystem.INSTANCE.StartShopQuestions("goldlarge", _largeQuestionCount, 300f);
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    public void GoToMathlab()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        GarteRix.Instance.ShowMathlabPanel();
    }

    private void LocalisePanel()
    {
        // Only the Textbubble text is localised, using the ShopPanel panel type.
        var textsArray = new System.Collections.Generic.List<TextMeshProUGUI>();
        textsArray.Add(_shopPanel.transform.Find("Avatar").transform.Find("Textbubble").Find("Text").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance
                .LocaliseUIPanel(textsArray.ToArray(), SyranexLocalisation.LocalisePanelTypes.ShopPanel);
    }
}
