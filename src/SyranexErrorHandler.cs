/*
 * Provides static callbacks for subscription, data, session and player operations, with one Info
 * and one Error handler per operation. Most Info handlers pass the message to
 * SyranexError.ThrowSyranexError, and several also hide the working screen. The login,
 * registration, skip-signup and subtopic error handlers call TryToLoadDefaultEscapeMethod before
 * hiding the working screen, while several other error handlers take no action. Both
 * receipt-related Info handlers treat a message containing "21007" as a purchase and continue into
 * the game.
 */
using System.Collections;
using System;
using Syranex.Core;
using UnityEngine;


using Object = UnityEngine.Object;


public static class SyranexErrorHandler
{
    #region Subscriptions

    /// <summary>
    /// A message containing "21007" records a purchase by storing "product" under
    /// syranex_Purchased, which other screens read as purchased, and then continues to the game.
    /// Any other message is shown as an error, and the working screen is hidden after either
    /// branch.
    /// </summary>
    public static void OnReceiptInfo(string msg)
    {
        if (msg.Contains("21007"))
        {

            PlayerPrefs.SetString("syranex_Purchased", "product");

            SyranexFreeMode.Instance.ContinueToGame();
        }
        else
        {
            SyranexError.ThrowSyranexError(msg);
        }
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    /// <summary>
    /// Only hides the working screen; the message and info table go unused.
    /// </summary>
    public static void OnReceiptError(string msg, System.Collections.Hashtable info)
    {
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    /// <summary>
    /// Logs the message before passing it on as an error.
    /// </summary>
    public static void OnDailyLimitInfo(string msg)
    {
        Debug.Log("OnDailyLimitInfo is " + msg);

        SyranexError.ThrowSyranexError(msg);

    }

    public static void OnDailyLimitError(string msg, System.Collections.Hashtable info)
    {
        Debug.Log("OnDailyLimitError is " + msg);
    }

    /// <summary>
    /// Applies the same "21007" check as OnReceiptInfo, but this handler leaves the working screen
    /// as it is.
    /// </summary>
    public static void OnSubscriptionInfoInfo(string msg)
    {

        if (!msg.Contains("21007"))
            SyranexError.ThrowSyranexError(msg);
        else
        {
            PlayerPrefs.SetString("syranex_Purchased", "product");
            SyranexFreeMode.Instance.ContinueToGame();
        }
    }

    public static void OnSubscriptionInfoError(string msg, System.Collections.Hashtable info)
    {
    }
    #endregion
    #region Datarecivier

    public static void OnDownloadSessionSettingsInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
    }

    public static void OnDownloadSessionSettingsError(string msg, System.Collections.Hashtable info)
    {

    }

    public static void OnDownloadAssetbundleInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
    }

    public static void OnDownloadAssetbundleError(string msg, System.Collections.Hashtable info)
    {
    }

    public static void OnSessionMaxDurationInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
    }

    public static void OnSessionMaxDurationError(string msg, System.Collections.Hashtable info)
    {
    }
    #endregion
    #region SessionManager
    public static void OnSessionDoneInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
    }

    public static void OnSessionDoneError(string msg, System.Collections.Hashtable info)
    {
    }
    #endregion

    #region Playermanager
    public static void OnSetPlayerSubtopicInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
    }

    public static void OnSetPlayerSubtopicError(string msg, object info)
    {
    }

    public static void OnLoginWithPlayerInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    /// <summary>
    /// Shows no error message; it falls back to the escape method and then hides the working
    /// screen.
    /// </summary>
    public static void OnLoginWithPlayerError(string msg, object info)
    {
        SyranexWorkingScreen.Instance.TryToLoadDefaultEscapeMethod();

        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnRegisterNewPlayerInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    /// <summary>
    /// Shows a fixed message in place of msg, then falls back to the escape method and hides the
    /// working screen, in that order.
    /// </summary>
    public static void OnRegisterNewPlayerError(string msg, object info)
    {
        SyranexError.ThrowSyranexError("Player registration failed.");
        SyranexWorkingScreen.Instance.TryToLoadDefaultEscapeMethod();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnUpdatePlayerFromQuestionsInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
    }

    public static void OnUpdatePlayerFromQuestionsError(string msg, object info)
    {
    }

    public static void OnSkipSignupInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnSkipSignupError(string msg, object info)
    {
        SyranexError.ThrowSyranexError("Failed to skip signup.");
        SyranexWorkingScreen.Instance.TryToLoadDefaultEscapeMethod();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);

    }

    public static void OnResetPasswordInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    /// <summary>
    /// Shows a fixed message but, unlike the login and registration errors, does not call the
    /// escape method.
    /// </summary>
    public static void OnResetPasswordError(string msg, System.Collections.Hashtable info)
    {
        SyranexError.ThrowSyranexError("Failed to reset password.");
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnUpdateUserInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnUpdateUserError(string msg, System.Collections.Hashtable info)
    {
        SyranexError.ThrowSyranexError("Updating player profile failed.");
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnRegisterUserInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnRegisterUserError(string msg, System.Collections.Hashtable info)
    {
        SyranexError.ThrowSyranexError("Account registration failed.");
        SyranexWorkingScreen.Instance.TryToLoadDefaultEscapeMethod();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnLoginUserInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnLoginUserError(string msg, object info)
    {
        SyranexError.ThrowSyranexError("Account login failed.");
        SyranexWorkingScreen.Instance.TryToLoadDefaultEscapeMethod();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }

    public static void OnDownloadSubtopicsInfo(string msg)
    {
        SyranexError.ThrowSyranexError(msg);
    }

    /// <summary>
    /// Like OnLoginWithPlayerError, falls back and hides the working screen without showing a
    /// message.
    /// </summary>
    public static void OnDownloadSubtopicsError(string msg, object info)
    {
        SyranexWorkingScreen.Instance.TryToLoadDefaultEscapeMethod();
        SyranexWorkingScreen.Instance.ToggleWorkingScreen(false);
    }
    #endregion
}
