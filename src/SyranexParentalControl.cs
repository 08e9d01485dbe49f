/*
 * Runs a parental gate panel with two sliders: pushing _parentalSlider to its end runs a stored
 * success callback, and pushing _parentalSliderFake to its end runs a stored fail callback, as
 * does the back button. ShowParentalControl stores the callbacks and opens the panel. Update reads
 * both slider values each frame and starts the Confirmed or WrongAnswer coroutine once; those
 * coroutines hide the panel and reset the sliders. Dragging, fed by slider drag events, keeps a
 * timestamp that Update uses to slide released sliders back to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Syranex.Sdk.Interface;
using UnityEngine;
using UnityEngine.UI;

public class SyranexParentalControl : MonoBehaviour
{
    private GameObject _parentCheckPanel;
    private Slider _parentalSlider;
    private Slider _parentalSliderFake;
    private Action _savedAction;
    private Action _savedFailAction;
    /// <summary>
    /// Time of the last accepted drag event; Update retracts the sliders once this is more than 0.1
    /// seconds old.
    /// </summary>
    private float _dragTime;
    /// <summary>
    /// True while Update is retracting the sliders. It stops Dragging from refreshing _dragTime, so
    /// the retraction carries on until both sliders are back at 0.
    /// </summary>
    private bool _stopDrag;
    /// <summary>
    /// Set when either slider reaches 1 so that the result coroutine starts only once; Update does
    /// nothing until a coroutine clears it.
    /// </summary>
    private bool _confirmed;
    /// <summary>
    /// When false, closing the gate switches the SDK UI and SyranexAudioManager.IN_UI off again.
    /// </summary>
    private bool _inSyranexUI = true;

    public static SyranexParentalControl INSTANCE;

    void Awake()
    {
        // The first instance becomes INSTANCE; later ones log a warning but stay active and leave
        // INSTANCE unchanged.
        if (INSTANCE == null)
        {
            INSTANCE = this;
        }
        else
        {
            Debug.LogWarning("SyranexParentalControl already exists!");
        }
    }

    // Use this for initialization
    void Start()
    {
        // These child names must exist: Find returns null for a missing child, and the
        // GetComponent call that follows then throws.
        _parentCheckPanel = transform.Find("ParentCheckPanel").gameObject;

        _parentalSlider = _parentCheckPanel.transform.Find("Slider").GetComponent<Slider>();
        _parentalSliderFake = _parentCheckPanel.transform.Find("SliderFake").GetComponent<Slider>();

        var greenBGSelector = _parentCheckPanel.transform.Find("GreenBackground").GetComponent<Image>();
        greenBGSelector.material.SetFloat("_Size", 3.5f);

        LocalisePanel();
    }

    public void Dragging(bool realSlider)
    {
        if (!_stopDrag) _dragTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        if (_confirmed) return;
        if (_parentalSlider.value >= 1)
        {
            _confirmed = true;
            _parentalSlider.interactable = false;
            _parentalSliderFake.interactable = false;
            StartCoroutine(Confirmed());
        }
        else if (_parentalSliderFake.value >= 1)
        {
            _confirmed = true;
            _parentalSlider.interactable = false;
            _parentalSliderFake.interactable = false;
            StartCoroutine(WrongAnswer());
        }
        else if (_dragTime - Time.time < -0.1f && (_parentalSlider.value > 0.0f || _parentalSliderFake.value > 0.0f))
        {
            _stopDrag = true;
            _parentalSlider.value -= Time.deltaTime * 5;
            _parentalSliderFake.value -= Time.deltaTime * 5;
        }
        else
        {
            // Reached when both sliders are at 0 or a drag happened within the last 0.1 seconds,
            // which lets Dragging update the timestamp again.
            _stopDrag = false;
        }
    }

    /// <summary>
    /// Both callbacks are stored and invoked later without a null check, so callers must pass
    /// non-null actions. inSyranexUI decides whether the SDK UI and its audio flag are switched off
    /// again when the gate closes.
    /// </summary>
    public void ShowParentalControl(Action onSuccess, Action onFail, bool inSyranexUI)
    {
        // The SDK UI and the audio flag are switched on whatever inSyranexUI says; only the
        // closing paths depend on it.
        SyranexAudioManager.IN_UI = true;
        SyranexUI.Instance.Toggle(true);

        _inSyranexUI = inSyranexUI;
        _parentCheckPanel.SetActive(true);
        _savedAction = onSuccess;
        _savedFailAction = onFail;
        // Making the object the last sibling draws it above its siblings in the UI.
        transform.SetAsLastSibling();
    }

    public void BackClicked()
    {
        SyranexAudioManager.Instance.Play("buttonclick");

        if (!_inSyranexUI)
        {
            SyranexAudioManager.IN_UI = false;
            SyranexUI.Instance.Toggle(false);
        }

        _parentCheckPanel.SetActive(false);
        // Slider values are not reset here; Update keeps running on this object while the panel is
        // hidden and slides them back.
        _savedFailAction();
    }

    public IEnumerator WrongAnswer()
    {
        SyranexAudioManager.Instance.Play("answer_wrong");
        yield return new WaitForSeconds(1f);

        if (!_inSyranexUI)
        {
            SyranexAudioManager.IN_UI = false;
            SyranexUI.Instance.Toggle(false);
        }

        // The panel is hidden and the state reset before the fail callback runs, so a callback
        // that reopens the gate finds it shown and fresh.
        _parentCheckPanel.SetActive(false);
        _confirmed = false;
        _parentalSlider.value = 0;
        _parentalSlider.interactable = true;
        _parentalSliderFake.value = 0;
        _parentalSliderFake.interactable = true;
        _stopDrag = false;
        _savedFailAction();
    }

    public IEnumerator Confirmed()
    {
        SyranexAudioManager.Instance.Play("coin_collect");
        yield return new WaitForSeconds(1f);

        if (!_inSyranexUI)
        {
            SyranexAudioManager.IN_UI = false;
            SyranexUI.Instance.Toggle(false);
        }

        _parentCheckPanel.SetActive(false);
        // The success callback runs 0.1 seconds after the panel is hidden. The state is reset only
        // after the callback returns, so _confirmed stays true during it and Update keeps ignoring
        // both sliders.
        yield return new WaitForSeconds(0.1f);

        _savedAction();
        _confirmed = false;
        _parentalSlider.value = 0;
        _parentalSlider.interactable = true;
        _parentalSliderFake.value = 0;
        _parentalSliderFake.interactable = true;
        _stopDrag = false;
    }


    private void LocalisePanel()
    {
        List<TextMeshProUGUI> labels = new List<TextMeshProUGUI>();

        labels.Add(_parentCheckPanel.transform.Find("TitleText").GetComponent<TextMeshProUGUI>());
        labels.Add(_parentCheckPanel.transform.Find("InfoText").GetComponent<TextMeshProUGUI>());

        // The two labels are passed in title, then info order.
        SyranexLocalisation.Instance.LocaliseUIPanel(labels.ToArray(), SyranexLocalisation.LocalisePanelTypes.CreateAccountScreen, null);
    }
}
