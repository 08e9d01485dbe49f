/*
 * Shows queued error and info messages one at a time in a panel in the scene. Awake finds the UI
 * elements by fixed child paths, and Start subscribes to a static error event. Each event queues a
 * message unless its text matches the shown message or a queued one, ignoring case and surrounding
 * whitespace. Update opens the panel with the next queued message whenever the panel is hidden,
 * and keeps the pending count current. The public methods switch to the details view, close the
 * panel so the next message can appear, or copy the current error as text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Syranex.Core;
using UnityEngine.UI;

public class SyranexErrorView : MonoBehaviour
{
    private GameObject _errorMessageScreen;
    private GameObject _infoScreen;
    private GameObject _errorDetailScreen;
    private GameObject _scrollView;

    private Button _moreInfoButton;
    private TextMeshProUGUI _errorCountText;
    private TextMeshProUGUI _infoMessageText;
    private TextMeshProUGUI _scrollText;

    private TextMeshProUGUI _errorMessageText;
    private TextMeshProUGUI _errorDetailsText;
    private TextMeshProUGUI _errorStackTraceText;

    /// <summary>
    /// Pending messages in arrival order. The message on screen has already been dequeued, so the
    /// displayed count excludes it.
    /// </summary>
    private Queue<SyranexError> ErrorMessages = new Queue<SyranexError>();

    /// <summary>
    /// Message now on screen, or null after CloseErrorView. It is used for duplicate checks and for
    /// copying.
    /// </summary>
    private SyranexError _currentError;

    private void Awake()
    {
        // Every lookup depends on exact child names; if a name doesn't match, Find returns null
        // and the following access throws.
        _errorMessageScreen = transform.Find("Panel").gameObject;
        _infoScreen = _errorMessageScreen.transform.Find("InfoScreen").gameObject;
        _errorDetailScreen = _errorMessageScreen.transform.Find("ErrorDetailScreen").gameObject;

        var layout = _infoScreen.transform.Find("Layout");
        _moreInfoButton = layout.Find("MoreInfoButton").GetComponent<Button>();
        _errorCountText = layout.Find("ErrorCountText").GetComponent<TextMeshProUGUI>();
        _infoMessageText = layout.Find("InfoMessageText").GetComponent<TextMeshProUGUI>();
        _scrollView = layout.Find("Scroll View").gameObject;
        _scrollText = _scrollView.transform.Find("Viewport").Find("Content").Find("ScrollText").GetComponent<TextMeshProUGUI>();

        var detailsContent = _errorDetailScreen.transform.Find("Scroll View").Find("Viewport").Find("Content");
        _errorMessageText = detailsContent.Find("ErrorMessageText").GetComponent<TextMeshProUGUI>();
        _errorDetailsText = detailsContent.Find("ErrorDetailsText").GetComponent<TextMeshProUGUI>();
        _errorStackTraceText = detailsContent.Find("ErrorStackTraceText").GetComponent<TextMeshProUGUI>();
    }

    private void Start()
    {
        SyranexError.SyranexErrorEvent += OnSyranexError;
    }

    private void Update()
    {
        // Only one message is shown at a time: the next one is dequeued only on a frame when the
        // panel is inactive, so closing the panel advances the queue.
        if (ErrorMessages.Count > 0 && !_errorMessageScreen.activeSelf)
        {
            ShowErrorMessage(ErrorMessages.Dequeue());
        }

        if (_errorMessageScreen.activeSelf)
        {
            // Blank when nothing waits; with two messages queued behind the shown one, it reads
            // "2".
            _errorCountText.text = ErrorMessages.Count > 0 ? ErrorMessages.Count.ToString() : "";
        }
    }

    private void OnSyranexError(SyranexError error)
    {
        bool addToList = true;
        // Normalising both sides makes " Disk full" and "disk full" duplicates; a match with the
        // shown message skips the queue scan.
        if (_currentError != null && _currentError.ErrorMessage.Trim().ToLower() == error.ErrorMessage.Trim().ToLower())
            addToList = false;
        else
        {
            foreach (SyranexError e in ErrorMessages)
            {
                if (e.ErrorMessage.Trim().ToLower() == error.ErrorMessage.Trim().ToLower())
                    addToList = false;
            }
        }

        if (addToList)
            ErrorMessages.Enqueue(error);
        else
            Debug.Log("SyranexError not added (is duplicate): (isError=" + error.IsError + ") " + error.ErrorMessage + " " + error.ErrorDetails + " " + error.ErrorStackTrace);
    }

    private void ShowErrorMessage(SyranexError error)
    {
        _currentError = error;

        _infoMessageText.gameObject.SetActive(true);
        _scrollView.SetActive(false);

        // Errors get a generic notice plus a details button, while non-errors show their own
        // message text instead.
        if (error.IsError)
        {
            string errorMessage = "An unexpected error occured! Please try restarting the game.";
            // The English sentence doubles as the localisation key, and it is shown as-is when no
            // translation exists.
            if (SyranexLocalisation.Instance.ErrorTexts.ContainsKey(errorMessage))
            {
                _infoMessageText.text = SyranexLocalisation.Instance.ErrorTexts[errorMessage];
            }
            else
            {
                _infoMessageText.text = errorMessage;
            }

            // Each detail field is capped at 2000 characters, so a 2500-character stack trace
            // shows its first 2000 followed by " (truncated)".
            _errorMessageText.text = TruncateString(error.ErrorMessage, 2000);
            _errorDetailsText.text = TruncateString(error.ErrorDetails, 2000);
            _errorStackTraceText.text = TruncateString($"{error.ErrorStackTrace}", 2000);

            _moreInfoButton.gameObject.SetActive(true);

            Debug.LogWarning(error.ErrorMessage + " " + error.ErrorDetails + " " + error.ErrorStackTrace);
        }
        else
        {
            // Messages of 300 characters or more go into the scrollable text instead of the fixed
            // label.
            if (error.ErrorMessage.Length < 300)
            {
                _infoMessageText.text = error.ErrorMessage;
            }
            else
            {
                _infoMessageText.gameObject.SetActive(false);
                _scrollView.SetActive(true);

                _scrollText.text = error.ErrorMessage;
            }

            _moreInfoButton.gameObject.SetActive(false);
        }

        // Reopening always starts on the info screen, even if the details screen was open for the
        // last message.
        _errorDetailScreen.SetActive(false);
        _infoScreen.SetActive(true);
        _errorMessageScreen.SetActive(true);
    }

    public void ShowErrorDetails()
    {
        _infoScreen.SetActive(false);
        _errorDetailScreen.SetActive(true);
    }

    public void CloseErrorView()
    {
        // Clearing this lets an identical message be queued again later.
        _currentError = null;
        _errorMessageScreen.SetActive(false);
    }

    public void CopyToClipboard()
    {
        UniClipboard.SetText("Message:\n" + _currentError.ErrorMessage + "\n\nDetails:\n" + _currentError.ErrorDetails + "\n\nStack Trace:\n" + _currentError.ErrorStackTrace);
    }

    public static string TruncateString(string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value)) return value;
        // Null or empty input is returned unchanged, and the suffix is added only when characters
        // were cut.
        return value.Length <= maxLength ? value : value.Substring(0, maxLength) + " (truncated)";
    }
}
