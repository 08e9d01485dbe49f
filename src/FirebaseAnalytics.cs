/*
 * Sends analytics events to Firebase Analytics and, once Firebase is ready, spawns a
 * push-notification object. Init asks Firebase to check and fix its dependencies, and the async
 * continuation sets isInitialised only when they are available. Update polls that flag and, the
 * first time it is true, schedules GeneratePNObject after one second. Every event method routes to
 * LogFirebaseEvent, which drops events until the flag is set and otherwise turns the dictionary
 * into Firebase parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Analytics;

public class FirebaseAnalytics : MonoBehaviour, IAnalytics
{
    /// <summary>
    /// Written from the dependency-check continuation and read by Update and LogFirebaseEvent. If
    /// dependencies are unavailable it stays false, so no events are logged and no object is
    /// spawned.
    /// </summary>
    bool isInitialised = false;
    /// <summary>
    /// Ensures Update schedules the spawn only once.
    /// </summary>
    bool isGenerated = false;
    public GameObject firebasePN;

    public void Init()
    {
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            // task.Result holds the status after the check. A faulted task rethrows here instead.
            Firebase.DependencyStatus dependencyStatus = task.Result;
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                isInitialised = true;
            }
            else
            {
                UnityEngine.Debug.LogError(System.String.Format(
                  "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });
    }

    public void EventUserRegistration(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventIAP(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventDailyLimit(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventSkipAndPlay(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);

    }

    public void EventParentPressed(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventAlreadyAccount(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventSafeScreen(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventCreateSignInScreen(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventInitiatedRegistration(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventInitiatedLogin(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventUserLoggedIn(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventGrownUpScreen(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventInterruptScreen(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventGameIconPressed(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventPlayerRegistration(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventSubscribeButton(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventHomeScreenDisplay(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void EventHomePlayButton(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    public void LogSyranexEvent(string eventName, Dictionary<string, object> list)
    {
        LogFirebaseEvent(eventName, list);
    }

    void Update()
    {
        if (!isGenerated && isInitialised)
        {
            isGenerated = true;
            // Invoke looks the method up by its string name. Renaming GeneratePNObject without
            // changing this string stops the spawn with no compile error.
            Invoke("GeneratePNObject", 1f);
        }
    }

    public void GeneratePNObject()
    {
        // The clone is placed under this object's parent, as a sibling, and renamed to drop
        // Unity's (Clone) suffix.
        GameObject pnObject = Instantiate(firebasePN, transform.parent);
        pnObject.name = "FirebasePN";
    }

    private void LogFirebaseEvent(string eventName, Dictionary<string, object> list)
    {
        if (isInitialised)
        {
            // A null dictionary becomes empty, so the event is still logged, just with no
            // parameters.
            if (list == null)
            {
                list = new Dictionary<string, object>();
            }
            // These three keys are copied to user properties under camel-cased names; for example,
            // playerid 7 sets playerId to "7". They also stay in the dictionary, so they are sent
            // as event parameters too.
            if (list.ContainsKey("userid"))
            {
                Firebase.Analytics.FirebaseAnalytics.SetUserProperty("userId", list["userid"].ToString());
            }
            if (list.ContainsKey("playerid"))
            {
                Firebase.Analytics.FirebaseAnalytics.SetUserProperty("playerId", list["playerid"].ToString());
            }
            if (list.ContainsKey("deviceid"))
            {
                Firebase.Analytics.FirebaseAnalytics.SetUserProperty("deviceId", list["deviceid"].ToString());
            }
            Parameter[] param = new Parameter[list.Count];
            string[] keys = new string[list.Count];
            // Keys are copied to an array so the loop can index them. Each value is converted with
            // ToString, so a null value throws and numbers are sent as text.
            list.Keys.CopyTo(keys, 0);
            for (int i = 0; i < list.Count; i++)
            {
                param[i] = new Parameter(keys[i], list[keys[i]].ToString());
            }
            Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, param);
        }
    }
}
