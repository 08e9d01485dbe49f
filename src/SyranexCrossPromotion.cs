/*
 * Runs two cross-promotion features. A scrollable list is built from games returned by the
 * cross-promotion interface, one prefab entry per game, with its icon loaded by a coroutine and a
 * parental gate before any store link opens. A single advertisement popup is instantiated under
 * the main menu from an asset bundle or a passed prefab. ShowCrossPromotionPanel shows it only
 * when PlayerPrefs counters allow: promotion active, fewer displays today than the limit, and
 * enough sessions since the last one. Showing it downloads the image from the stored URL, wires
 * the buttons and remembers the UI state to restore on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using Syranex.Sdk.Interface;

public class SyranexCrossPromotion : MonoBehaviour
{

    #region Class Variables

    public GameObject CrossPromotionPrefab;
    public Text downloadText;
    public Text downloadButtonText;
    public Button closeButton;
    public Button downloadButton;
    public Image crossPromoImage;

    GameObject _crossPromotionPanel;
    GameObject _crossPromotionContent;
    GameObject _subscribeButton;
    /// <summary>
    /// UI enabled state captured when the advertisement opens and restored when it closes.
    /// </summary>
    bool _initialUIState;
    /// <summary>
    /// Instantiated advertisement popup. It stays null until GenerateCrossPromotion or
    /// DownloadedCrosspromotionAssetbundle creates it, and DisplayCrossPromotionGame aborts while
    /// it is null.
    /// </summary>
    GameObject _crossPromotionAdvertisement;
    /// <summary>
    /// Downloaded advertisement image; a failed download leaves the previous value in place.
    /// </summary>
    public Texture2D _crossPromotionImage;

    public static SyranexCrossPromotion Instance { get; private set; }

    #endregion

    #region Unity methods

    /// <summary>
    /// Runs after Awake has set Instance. The game list request starts here, using the configured
    /// game name, only once the panel references are cached.
    /// </summary>
    void Start()
    {
        _crossPromotionPanel = transform.Find("CrossPromoPanel").gameObject;
        // List entries are parented to the first grandchild of Scroll View.
        _crossPromotionContent = _crossPromotionPanel.transform.Find("Scroll View").GetChild(0).GetChild(0).gameObject;
        _subscribeButton = _crossPromotionPanel.transform.Find("TopBackground").Find("VerticalLayout").Find("SubscribeButton").gameObject;

        StartCoroutine(MonoInterface<CrossPromotionInterface>.GetInstance().GetCrossPromotionGames(SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName));

		LocalisePanel();
    }

    void Awake()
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

    #region Cross promotion game list panel

    /// <summary>
    /// Hashtable returns null for a missing key, so a table without imageLink or text makes
    /// ToString throw.
    /// </summary>
    public void CrossPromotionSettingsReceived(Hashtable table)
    {
        _imageURL = table["imageLink"].ToString();
        _displayText = table["text"].ToString();
    }

    public void OpenCrossPromoPanel(bool cameFromSubscription)
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _crossPromotionPanel.SetActive(true);

        // Any non-empty syranex_Purchased value counts as purchased; the error handler stores one
        // when a receipt message contains "21007".
        bool purchased = !String.IsNullOrEmpty(PlayerPrefs.GetString("syranex_Purchased", ""));

        // The subscribe button appears only for players who opened the list directly and have no
        // purchase recorded.
        if (!cameFromSubscription && !purchased)
        {
            _subscribeButton.SetActive(true);
        }
        else
        {
            _subscribeButton.SetActive(false);
        }
    }

    public void CloseCrossPromoPanel()
    {
		SyranexAudioManager.Instance.Play("buttonclick");
        _crossPromotionPanel.SetActive(false);
    }

    /// <summary>
    /// Builds one list entry per game. Each prefab is parented with worldPositionStays false, so it
    /// keeps its own local layout, and the game's id and link go onto its element component.
    /// </summary>
    private void CrossPromotionGamesRecieved(List<CrossPromotionInterface.CrossPromotionGame> games)
    {
        foreach (CrossPromotionInterface.CrossPromotionGame game in games)
        {
            GameObject crossPromotion = Instantiate(CrossPromotionPrefab);
            crossPromotion.transform.SetParent(_crossPromotionContent.transform, false);

            SyranexCrossPromotionElement element = crossPromotion.GetComponent<SyranexCrossPromotionElement>();
            element.Id = game.Id;
            element.Link = game.Link;

            Text cpText = crossPromotion.GetComponentInChildren<Text>();
            cpText.text = game.Name;

            Button cpButton = crossPromotion.GetComponent<Button>();
            // element is declared inside the loop, so each listener captures its own entry.
            cpButton.onClick.AddListener(() =>
            {
                CrossPromotionElementClicked(element);
            });

            // A blank 180 by 180 texture becomes the sprite at once. The same texture object is
            // passed to the image coroutine, so whatever it writes into t shows through this
            // sprite without reassigning it.
            Texture2D t = new Texture2D(180, 180, TextureFormat.ARGB32, false);
            Sprite sp = Sprite.Create(t, new Rect(0, 0, 180, 180), Vector2.zero);
            Image i = crossPromotion.GetComponent<Image>();
            i.sprite = sp;

            StartCoroutine(MonoInterface<CrossPromotionInterface>.GetInstance().GetCrossPromotionGameImage(game.IconLink, t));
        }
    }

    /// <summary>
    /// The store link opens only from the parental gate's success callback. The link is the
    /// element's link with the configured game name appended.
    /// </summary>
    private void CrossPromotionElementClicked(SyranexCrossPromotionElement element)
    {
        SyranexParentalControl.INSTANCE.ShowParentalControl(() =>
        {
            Application.OpenURL(element.Link + SyranexSetupController.Instance.GetSyranexSettings().SyranexGameName);
        }, () => { }, true);
    }

    void LocalisePanel()
    {

    }

    public void ShowSubscribe()
    {
        SyranexFreeMode.Instance.ShowBuyPanel(false, true);
        CloseCrossPromoPanel();
    }

    #endregion

    #region Cross promotion advertising

    string _displayText = "";
    string _imageURL = "";


    /// <summary>
    /// Aborts before touching the UI when either the popup or its image is missing.
    /// </summary>
    private void DisplayCrossPromotionGame()
    {
        if (_crossPromotionAdvertisement == null || _crossPromotionImage == null)
        {
            Debug.Log("PREFAB NOT FOUND! ABORTING !");
            return;
        }

        _initialUIState = SyranexUI.Instance.IsEnabled();

        _crossPromotionAdvertisement.SetActive(true);
        SyranexUI.Instance.Toggle(true);
        // Listeners are cleared before being added, so repeated displays never stack duplicate
        // handlers on the reused buttons.
        downloadButton.onClick.RemoveAllListeners();
        downloadButton.onClick.AddListener(OpenCrossPromotionURL);
        downloadButtonText.text = LocaliseDownloadText();
        downloadText.text = _displayText;
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(CloseCrossPromoAdvertisement);

        if (crossPromoImage == null || closeButton == null)
        {
            return;
        }

        if (crossPromoImage != null && _crossPromotionImage != null)
        {
            // The sprite covers the whole texture and uses a centred pivot.
            crossPromoImage.sprite = Sprite.Create(_crossPromotionImage, new Rect(0, 0, _crossPromotionImage.width, _crossPromotionImage.height), new Vector2(0.5f, 0.5f));
        }

    }

    /// <summary>
    /// Picks the download label from the device language. Danish, Swedish and Norwegian have their
    /// own strings, and every other language falls back to "Download".
    /// </summary>
    private string LocaliseDownloadText()
    {
        if (Application.systemLanguage == SystemLanguage.Danish)
        {
            return "Hent";
        }
        else if (Application.systemLanguage == SystemLanguage.Swedish)
        {
            return "Ladda Ner";
        }
        else if (Application.systemLanguage == SystemLanguage.Norwegian)
        {
            return "Nedlasting";
        }

        return "Download";

    }

    private void OpenCrossPromotionURL()
    {
        // Reads the link from PlayerPrefs at click time, not from the settings table.
        string gameLink = PlayerPrefs.GetString("crossPromotionLink", "");

        SyranexParentalControl.INSTANCE.ShowParentalControl(() =>
        {
            Application.OpenURL(gameLink);
        }, () => { }, true);
    }

    private void CloseCrossPromoAdvertisement()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        _crossPromotionAdvertisement.SetActive(false);
        Debug.Log("Setting UI to " + _initialUIState);
        SyranexUI.Instance.Toggle(_initialUIState);
    }


    /// <summary>
    /// Counts sessions since the last display and shows the popup when the count exceeds the
    /// interval. With an interval of 3 and the counter just reset to 1, three calls raise it to 2,
    /// 3 and 4. The fourth call sees 4 &gt; 3, resets it to 1, bumps today's shown count and starts
    /// the display. A missing display limit reads as 0, so nothing shows.
    /// </summary>
    public void ShowCrossPromotionPanel()
    {
        // Runs first so the daily shown count is cleared before it is compared with the limit.
        SetCurrentDaySessions();
        print(PlayerPrefs.GetInt("crossPromotionActive"));
        if (PlayerPrefs.GetInt("crossPromotionActive") == 1
            && PlayerPrefs.GetInt("crossPromotionShown") < PlayerPrefs.GetInt("crossPromotionDisplayLimit"))
        {
            if (PlayerPrefs.GetInt("sessionsWithoutCrossPromotion") > PlayerPrefs.GetInt("crossPromotionSessionInterval"))
            {
                PlayerPrefs.SetInt("sessionsWithoutCrossPromotion", 1);

                int timesShown = PlayerPrefs.GetInt("crossPromotionShown", 0);
                timesShown++;
                PlayerPrefs.SetInt("crossPromotionShown", timesShown);

                StartCoroutine(ShowCrossPromotionTitle());

            }
            else
            {
                int sessions = PlayerPrefs.GetInt("sessionsWithoutCrossPromotion", 1);
                sessions++;
                PlayerPrefs.SetInt("sessionsWithoutCrossPromotion", sessions);
            }
        }
    }

    public void TestCrossPromotion()
    {
        StartCoroutine(ShowCrossPromotionTitle());
    }

    /// <summary>
    /// URLs of length 0 or 1 skip the download and show whatever image is already held.
    /// </summary>
    IEnumerator ShowCrossPromotionTitle()
    {
        Debug.Log("IMAGE URL IS " + _imageURL);
        if (_imageURL.Length > 1)
        {
            WWW www = new WWW(_imageURL);
            yield return www;

            // Only an error-free response replaces the image; the request is disposed either way.
            if (string.IsNullOrEmpty(www.error))
            {
                _crossPromotionImage = www.texture;
            }
            www.Dispose();

        }

        DisplayCrossPromotionGame();
    }

    /// <summary>
    /// The stored date is a tick-count string defaulting to "0", the earliest DateTime, so the
    /// first call always resets. Calendar dates are compared: a stored date of yesterday gives one
    /// day, which exceeds zero, so the shown count is reset and now is stored. The same day gives
    /// zero and keeps the count.
    /// </summary>
    private void SetCurrentDaySessions()
    {
        DateTime myNow = DateTime.Now;
        long currentDate = Convert.ToInt64(PlayerPrefs.GetString("crossPromotionCurrentDate", "0"));
        var date = new DateTime(currentDate);
        if (myNow.Date.Subtract(date.Date) > new TimeSpan())
        {
            PlayerPrefs.SetInt("crossPromotionShown", 0);
            PlayerPrefs.SetString("crossPromotionCurrentDate", myNow.Ticks.ToString());
        }
    }

    /// <summary>
    /// Receives a finished asset bundle load. The asset becomes the popup only when it is a
    /// GameObject, and the display check runs either way.
    /// </summary>
    public static void DownloadedCrosspromotionAssetbundle(AssetBundleRequest request)
    {
        GameObject prefabObject = null;

        prefabObject = request.asset as GameObject;

        GameObject mainMenu;

        // The popup's parent is the main menu clone that matches the current orientation.
        if (SyranexSetupController.Instance.IsPortraitMode)
        {
            mainMenu = GameObject.Find("MainMenuPanels(Clone)");
        }
        else
        {
            mainMenu = GameObject.Find("MainMenuPanelsLandscape(Clone)");
        }

        if (prefabObject != null)
        {
            Instance._crossPromotionAdvertisement = Instantiate(prefabObject, mainMenu.transform);
            Instance._crossPromotionAdvertisement.SetActive(false);
        }

        Instance.ShowCrossPromotionPanel();
    }

    /// <summary>
    /// Unlike the asset-bundle path, this also rebinds the image, close and download references
    /// from the popup's Panel child, so the display uses the new popup's own controls.
    /// </summary>
    public static void GenerateCrossPromotion(GameObject crossPromotionObj)
    {
        GameObject mainMenu;

        if (SyranexSetupController.Instance.IsPortraitMode)
        {
            mainMenu = GameObject.Find("MainMenuPanels(Clone)");
        }
        else
        {
            mainMenu = GameObject.Find("MainMenuPanelsLandscape(Clone)");
        }

        // With a null argument no new popup is made, and the lookups below use the one an earlier
        // call created.
        if (crossPromotionObj != null)
        {
            Instance._crossPromotionAdvertisement = Instantiate(crossPromotionObj, mainMenu.transform);
            print(Instance._crossPromotionAdvertisement.name);
            Instance._crossPromotionAdvertisement.SetActive(false);
        }
        Transform panel = Instance._crossPromotionAdvertisement.transform.Find("Panel").transform;

        Instance.crossPromoImage = panel.Find("CrossPromoImage").GetComponent<Image>();
        Instance.closeButton = panel.Find("CloseButton").GetComponent<Button>();
        Instance.downloadButton = panel.Find("DownloadButton").GetComponent<Button>();
        Instance.downloadButtonText = Instance.downloadButton.transform.Find("Text").GetComponent<Text>();
        Instance.downloadText = panel.Find("DownloadText").GetComponent<Text>();


        Instance.ShowCrossPromotionPanel();
    }

    #endregion
}
