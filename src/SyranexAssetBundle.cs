/*
 * Runs a store panel loaded from an asset bundle. It localises the panel's texts and puts the deal
 * buttons and the policy and terms buttons behind a parental-control gate. It builds full store
 * ids by joining each platform's bundle id and a deal's short id with a dot, then passes them to
 * SyranexFreeMode.InitializePurchasing. Store price callbacks go through LocalisePrises into the
 * deals, and UpdatePriceUI then writes prices and savings percentages. Known purchases start a
 * receipt-sending coroutine, and each frame a limit countdown is worked out from stored minutes
 * less the unscaled time since the last limit check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Syranex.Core;
using Syranex.Sdk.Utils;
using Syranex.Sdk.Interface;
using Debug = UnityEngine.Debug;

public class SyranexAssetBundle : MonoBehaviour
{
    private Sprite testSprite;
    public string AssetBundleId;
    public Text iOSText;
    public Text saveAnnualText;
    public Text saveGeniusPackText;
    public ScrollRect scrollView;

    private bool _sixPlayersEnabled = false;
    private Transform _dealPanel;
    private GameObject _backButton;
    private Image[] _slideshowImages;
    private int _slideIndex;
    private SyranexDeal _selectedDeal;
    private SyranexDeal _dealClicked;
    private float _limitCheckedAt;
    /// <summary>
    /// Reading gives the unscaled seconds since _limitCheckedAt. Writing moves _limitCheckedAt back
    /// by the value, so writing 0 restarts the count from now. Example: last checked at 100 s, now
    /// 130 s, gives 30.
    /// </summary>
    private float _timePassedSinceCheckLimit { get => Time.unscaledTime - _limitCheckedAt; set => _limitCheckedAt = Time.unscaledTime - value; }
    public Button _loginButton;
    public Text _limitRemainingText;

    /// <summary>
    /// The countdown panel is shown only while this is true and time remains; see UpdateTimer.
    /// </summary>
    public bool LimitReached = false;

    /// <summary>
    /// Filled by SetupSubscribeAsset with full "bundleId.shortId" strings; OnProductPurchased and
    /// GetLimits compare against them.
    /// </summary>
    internal string UnlockGameContentInAppNameIOS { get; private set; }
    internal string UnlockGameContentInAppNameAndroid { get; private set; }
    internal List<string> SubscriptionDealProductIdsIOS { get; private set; }
    internal List<string> SubscriptionDealProductIdsAndroid { get; private set; }

    /// <summary>
    /// Method that runs when the asset bundle is loaded
    /// </summary>
    public void InitialSetup()
    {
        scrollView.gameObject.SetActive(false);
        // The parameter is not read by LocaliseAssetBundle, so null is enough here.
        LocaliseAssetBundle(null);
    }
    private void Update()
    {
        if (gameObject.activeSelf)
        {
            // UpdateTimer uses _backButton, which only SetupSubscribeAsset assigns, so setup has
            // to run before this object updates.
            UpdateTimer();
        }
    }

    /// <summary>
    /// Set the texts of the asset bundle to the correct localisation
    /// </summary>
    /// <param name="languageJsonText"></param>
    public void LocaliseAssetBundle(TextAsset languageJsonText)
    {
        Hashtable errorHashtable = null;

        try
        {
            Transform foundObject = transform;

            // GetComponentsInChildren without includeInactive skips inactive objects, so the
            // TimeLimit label, whose parent UpdateTimer can hide, is added by path; when it is
            // active it appears in the list twice.
            List<Text> textList = new List<Text>(foundObject.gameObject.GetComponentsInChildren<Text>());
            textList.Add(foundObject.Find("TimeLimit").Find("Text").GetComponent<Text>());
            // Labels whose current text starts with "--" keep their text and are not localised.
            textList.RemoveAll(x => x.text.StartsWith("--"));

            SyranexLocalisation.Instance.LocaliseUIPanelUnityUi(textList.ToArray(), SyranexLocalisation.LocalisePanelTypes.SubscriptionAssetBundle, errorHashtable);
        }
        catch (Exception e)
        {
            if (errorHashtable != null)
            {
                SyranexError.ThrowSyranexError(e.Message, errorHashtable, new StackTrace(), true);
            }
            else
            {
                SyranexError.ThrowSyranexError("Error localising subscription AssetBundle.", e.Message, new StackTrace(), true);
            }
        }
    }

    /// <summary>
    /// Connect UI buttons, such as registration screen transition, voice-over and utility buttons
    /// </summary>
    public void SetupSubscribeAsset()
    {
        try
        {
            Transform foundObject = transform;

            // The video audio is moved under the audio manager, where GetVideoAudio later finds it
            // by the same child name.
            Transform audioCopy = foundObject.Find("VideoAudio");
            if (audioCopy != null)
            {
                audioCopy.SetParent(SyranexAudioManager.Instance.transform);
            }

            // Find returns null for a missing child, so a missing BackButton, TimeLimit or Deals
            // throws here; the catch below reports it and skips the rest of setup, including
            // InitializePurchasing.
            _backButton = foundObject.Find("BackButton").gameObject;

            _backButton.GetComponent<Button>().onClick.AddListener(OnBackButton);

            _limitRemainingText = foundObject.Find("TimeLimit").Find("TimeLimitText").GetComponent<Text>();

            _dealPanel = foundObject.Find("Deals");
            // Only children that carry both a SyranexDeal and a Button get a listener. Because
            // deal is declared inside the loop, each lambda captures its own deal.
            for (int i = 0; i < _dealPanel.childCount; i++)
            {
                SyranexDeal deal = _dealPanel.GetChild(i).GetComponent<SyranexDeal>();
                Button button = _dealPanel.GetChild(i).GetComponent<Button>();

                if (deal != null && button != null)
                {
                    button.onClick.AddListener(() =>
                    {
                        var pressedDealProductType = deal.ProductTypeAndroid;
                        SyranexFreeMode.Instance.SyranexVideo.Pause();
                        // The video is paused before the gate. If the gate succeeds, the deal is
                        // clicked with the value _sixPlayersEnabled has at click time; if it is
                        // dismissed, the video resumes.
                        SyranexParentalControl.INSTANCE.ShowParentalControl(() =>
                        {
                            deal.ClickedOnDeal(_sixPlayersEnabled);
                        }, () =>
                        {
                            SyranexFreeMode.Instance.SyranexVideo.Play();
                        }, true);
                    });
                }
            }

            Button _privacyPolicies = null;
            _privacyPolicies = foundObject.Find("BottomButtons").Find("PrivacyPolicy").GetComponent<Button>();

            Button _termsConditions = null;
            _termsConditions = foundObject.Find("BottomButtons").Find("Terms").GetComponent<Button>();

            // _loginButton is public and not looked up here, so it must already be assigned on the
            // component.
            _loginButton.onClick.AddListener(delegate
            {
                Login();
            });

            _privacyPolicies.onClick.AddListener(delegate
            {
                SyranexFreeMode.Instance.SyranexVideo.Pause();
                SyranexParentalControl.INSTANCE.ShowParentalControl(() =>
                {
                    Application.OpenURL("http://kidsgames.example/privacy-policy/");
                    // After the page opens the video is left paused; it resumes only if the gate
                    // is dismissed.
                    SyranexFreeMode.Instance.SyranexVideo.Pause();
                }, () =>
                {
                    SyranexFreeMode.Instance.SyranexVideo.Play();
                }, true);
            });

            _termsConditions.onClick.AddListener(delegate
            {
                SyranexFreeMode.Instance.SyranexVideo.Pause();
                SyranexParentalControl.INSTANCE.ShowParentalControl(() =>
                {
                    Application.OpenURL("http://kidsgames.example/terms/");
                    SyranexFreeMode.Instance.SyranexVideo.Pause();
                }, () =>
                {
                    SyranexFreeMode.Instance.SyranexVideo.Play();
                }, true);
            });

            // Keyed by full store id, mapped to the product type each deal gives for that
            // platform.
            Dictionary<string, ProductType> knownProductsIOS = new Dictionary<string, ProductType>();
            Dictionary<string, ProductType> knownProductsAndroid = new Dictionary<string, ProductType>();

            SubscriptionDealProductIdsIOS = new List<string>();
            SubscriptionDealProductIdsAndroid = new List<string>();

            string bundleIdIOS = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdIOS;
            string bundleIdAndroid = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid;

            // A deal is registered only when its DealOrder equals its child index. Dictionary.Add
            // throws on a repeated id, which aborts setup through the catch before purchasing is
            // initialised.
            for (int i = 0; i < _dealPanel.childCount; i++)
            {
                SyranexDeal deal = _dealPanel.GetChild(i).GetComponent<SyranexDeal>();

                if (deal != null && deal.DealOrder == i)
                {
                    knownProductsIOS.Add(bundleIdIOS + "." + deal.ProductIdSmallIOS, deal.ProductTypeIOS);
                    knownProductsAndroid.Add(bundleIdAndroid + "." + deal.ProductIdSmallAndroid, deal.ProductTypeAndroid);

                    SubscriptionDealProductIdsIOS.Add(bundleIdIOS + "." + deal.ProductIdSmallIOS);
                    SubscriptionDealProductIdsAndroid.Add(bundleIdAndroid + "." + deal.ProductIdSmallAndroid);
                }

                // The deal named BuyOnlyThisBundle sets the unlock ids. It also lands in the
                // subscription lists if its DealOrder matches its index.
                if (deal != null && deal.name.Equals("BuyOnlyThisBundle"))
                {
                    UnlockGameContentInAppNameIOS = bundleIdIOS + "." + deal.ProductIdSmallIOS;
                    UnlockGameContentInAppNameAndroid = bundleIdAndroid + "." + deal.ProductIdSmallAndroid;
                    // The icon is loaded from Resources only when none is cached yet, then stored
                    // back into the settings so later calls reuse it.
                    if (SyranexSetupController.Instance.GetSyranexSettings().GameIcon.Image == null && !string.IsNullOrEmpty(SyranexSetupController.Instance.GetSyranexSettings().GameIcon.ImagePath))
                    {
                        Sprite icon = (Sprite)Resources.Load(SyranexSetupController.Instance.GetSyranexSettings().GameIcon.ImagePath, typeof(Sprite));
                        SyranexSetupController.Instance.GetSyranexSettings().GameIcon.Image = icon;
                    }
                    deal.transform.Find("GameIcon").GetComponent<Image>().sprite = SyranexSetupController.Instance.GetSyranexSettings().GameIcon.Image;
                }

            }

            // Runs once every deal id has been gathered; the stores then report prices back
            // through LocalisePrises.
            SyranexFreeMode.Instance.InitializePurchasing(knownProductsIOS, knownProductsAndroid);

        }
        catch (Exception e)
        {
            SyranexError.ThrowSyranexError("Error setting up subscription AssetBundle.", e.Message, new StackTrace(), true);
        }
    }

    /// <summary>
    /// Child 0 of Deals is the base deal and must carry a SyranexDeal; it always shows its small
    /// price. Each later deal shows its small or large price by _sixPlayersEnabled and appends a
    /// savings percent on a new line of the matching label, so repeated calls keep appending.
    /// </summary>
    public void UpdatePriceUI()
    {
        Transform foundObject = transform;

        if (foundObject != null)
        {
            _dealPanel = foundObject.Find("Deals");
            SyranexDeal baseDeal = _dealPanel.GetChild(0).GetComponent<SyranexDeal>();

            float basePrice = (float)baseDeal.DealPrice;

            baseDeal.transform.Find("Price").Find("PriceText").GetComponent<Text>().text = baseDeal.GetSmallPrice();

            // Update price UI
            for (int i = 1; i < _dealPanel.childCount; i++)
            {
                SyranexDeal deal = _dealPanel.GetChild(i).GetComponent<SyranexDeal>();

                if (deal != null)
                {
                    var price = deal.transform.Find("Price").Find("PriceText").GetComponent<Text>();

                    if (!_sixPlayersEnabled)
                    {
                        price.text = deal.GetSmallPrice();
                    }
                    else
                    {
                        price.text = deal.GetLargePrice();
                    }

                    float amount = (float)deal.DealPrice;
                    // Deals whose iOS short id contains "annual" are measured against 12 base
                    // prices, and all others against 72.
                    if (deal.ProductIdSmallIOS.Contains("annual"))
                    {
                        saveAnnualText.text = saveAnnualText.text + "\n" + CalculateDiscount(basePrice, amount, 12) + "%";
                    }
                    else
                    {
                        saveGeniusPackText.text = saveGeniusPackText.text + "\n" + CalculateDiscount(basePrice, amount, 72) + "%";
                    }
                }
            }
        }

    }

    /// <summary>
    /// Multiplies the base by term and returns the difference as a whole percent, truncated.
    /// Example: base 5, amount 40, term 12 gives 60, and |40-60| / 60 * 100 = 33.3, so 33. Abs
    /// makes a price above the total also give a positive number.
    /// </summary>
    private int CalculateDiscount(float baseAmount, float amount, int term)
    {
        baseAmount = baseAmount * term;
        return (int)(((Mathf.Abs(amount - baseAmount)) / baseAmount) * 100);
    }

    public void LocalisePrises(string product, string price, decimal dPrice)
    {
        // Offline, prices are left as they were.
        if (!SyranexFreeMode.Instance.HasInternetConnection())
        {
            return;
        }

        Transform foundObject = transform;

        string bundleIdIOS = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdIOS;
        string bundleIdAndroid = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid;

        if (foundObject != null)
        {
            _dealPanel = foundObject.Find("Deals");
            for (int i = 0; i < _dealPanel.childCount; i++)
            {
                SyranexDeal deal = _dealPanel.GetChild(i).GetComponent<SyranexDeal>();

                if (deal != null)
                {
                    // The product id is matched against both platforms' full ids, and every
                    // matching deal gets the numeric price for UpdatePriceUI and the display
                    // string.
                    if (product.Equals(bundleIdIOS + "." + deal.ProductIdSmallIOS) || product.Equals(bundleIdAndroid + "." + deal.ProductIdSmallAndroid))
                    {
                        deal.DealPrice = dPrice;
                        deal.SetSmallPrice(price);

                    }
                }
            }
        }
    }


    public void OnProductPurchased(string name, string receipt, bool bought)
    {
        if (!SyranexFreeMode.Instance.HasInternetConnection())
        {
            return;
        }

        // Nothing happens when offline, when bought is false or when the id is not one of this
        // panel's products.
        if (bought)
        {
            if (SubscriptionDealProductIdsIOS.Contains(name) || SubscriptionDealProductIdsAndroid.Contains(name) || name.Equals(UnlockGameContentInAppNameIOS) || name.Equals(UnlockGameContentInAppNameAndroid))
            {

                string assetBundleId = "AssetBundleNotFound";

                // Reads AssetBundleId from the SyranexAssetBundle on this object, falling back to
                // "AssetBundleNotFound" when none is found.
                SyranexAssetBundle assetBundleObject = gameObject.GetComponent<SyranexAssetBundle>();
                if (assetBundleObject != null)
                {
                    assetBundleId = assetBundleObject.AssetBundleId;
                }

                // The Android bundle id is sent as the app id on every platform.
                string appId = SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid;

                // The working screen goes up before the request; hiding it and continuing is left
                // to the receipt callbacks and ContinueToGame.
                SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);

                Debug.Log("Starting coroutine to verify receipt");

                // The coroutine runs on SyranexFreeMode so it keeps running if this panel is
                // deactivated.
                SyranexFreeMode.Instance.StartCoroutine(MonoInterface<SubscriptionInteface>.GetInstance().SendReceipt(receipt, name, assetBundleId, appId, SyranexErrorHandler.OnReceiptInfo, SyranexErrorHandler.OnReceiptError, SyranexFreeMode.Instance.ContinueToGame));
            }
        }
    }

    public void GetLimits()
    {
        // UpdateTimer runs with the old elapsed time first, then the count restarts from the
        // stored minutes. The reset happens even when offline.
        UpdateTimer();
        _timePassedSinceCheckLimit = 0;

        if (!SyranexFreeMode.Instance.HasInternetConnection())
        {
            return;
        }

        Debug.Log("CheckLimits called");
        SyranexFreeMode.Instance.StartCoroutine(MonoInterface<SubscriptionInteface>.GetInstance().CheckDailyLimit(SyranexErrorHandler.OnDailyLimitInfo, SyranexErrorHandler.OnDailyLimitError));
    }

    /// <summary>
    /// Unlike the parameterless overload, this skips UpdateTimer and also requests subscription
    /// info for the Android unlock id and this device. Offline it returns early, so callback is
    /// never passed on.
    /// </summary>
    public void GetLimits(Action callback)
    {
        _timePassedSinceCheckLimit = 0;

        if (!SyranexFreeMode.Instance.HasInternetConnection())
        {
            return;
        }

        Debug.Log("CheckLimits called");
        SyranexFreeMode.Instance.StartCoroutine(MonoInterface<SubscriptionInteface>.GetInstance().CheckDailyLimit(SyranexErrorHandler.OnDailyLimitInfo, SyranexErrorHandler.OnDailyLimitError));
        SyranexFreeMode.Instance.StartCoroutine(MonoInterface<SubscriptionInteface>.GetInstance().GetSubscriptionInfo(UnlockGameContentInAppNameAndroid, SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.GetSyranexSettings().SyranexBundleIdAndroid, SyranexErrorHandler.OnSubscriptionInfoInfo, SyranexErrorHandler.OnSubscriptionInfoError, callback));
    }

    public void UpdateTimer()
    {
        int limitMinutes = 0;

        // This default applies only when PlayerPrefs holds no "syranex_remainingMinutes": 5
        // minutes on the test server, otherwise 1440 (24 hours).
        if (SyranexSetupController.Instance.GetSyranexSettings().TestServerEnabled)
        {
            limitMinutes = 5;
        }
        else
        {
            limitMinutes = 1440;
        }

        // Example: 90 stored minutes with 30 seconds elapsed leaves 89.5 minutes, shown as
        // "01:29:30". TotalHours is cast rather than wrapped, so more than a day shows as 24 or
        // above.
        TimeSpan remainingTime = TimeSpan.FromMinutes(PlayerPrefs.GetInt("syranex_remainingMinutes", limitMinutes)) - TimeSpan.FromSeconds(_timePassedSinceCheckLimit);
        _limitRemainingText.text = String.Format("{0:00}:{1:00}:{2:00}", (int)remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds);

        // Once the remaining time reaches zero or below, or LimitReached is false, the countdown
        // is hidden and the back button is turned back on.
        if (remainingTime.TotalMinutes > 0 && LimitReached)
        {
            _limitRemainingText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            _limitRemainingText.transform.parent.gameObject.SetActive(false);
            if (_backButton.activeSelf == false)
            {
                ToggleBackButon(true);
            }
        }
    }
    public void Login()
    {
        // If no registration instance exists, the panels are loaded with LoginBeforeSubscribe for
        // all three callbacks before the video is hidden and the login screen opened.
        if (SyranexRegistration.Instance == null)
        {
            SyranexSetupController.Instance.LoadRegistrationPanels(SyranexFreeMode.Instance.LoginBeforeSubscribe, SyranexFreeMode.Instance.LoginBeforeSubscribe, SyranexFreeMode.Instance.LoginBeforeSubscribe);
        }

        SyranexFreeMode.Instance.ToggleSyranexVideo(false);
        SyranexRegistration.Instance.HidePanels();
        SyranexRegistration.Instance.GoToLoginScreen();
    }

    public void SetLoginButton()
    {
        if (_loginButton != null)
        {
            // Hidden once the user interface reports a completed sign-up.
            _loginButton.gameObject.SetActive(!MonoInterface<UserInterface>.GetInstance().HasSignedUp());
        }
    }

    public void ToggleBackButon(bool toggle)
    {
        _backButton.SetActive(toggle);
    }

    public void OnBackButton()
    {
        // Limits are refreshed and the working screen is shown; ClosePanel is called by name two
        // seconds later, so renaming it would stop the panel from closing without any error at
        // compile time.
        GetLimits();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(true);
        Invoke("ClosePanel", 2);
    }

    public void ClosePanel()
    {
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
        SyranexFreeMode.Instance.ClosePanel();
    }
}
