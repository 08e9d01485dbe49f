/*
 * Fans every analytics call out to a list of services. GameObjects are placed in analyticsObj in
 * the Unity inspector, and Awake keeps each one that carries an IAnalytics component. Init and
 * every event method then forward the same arguments to each kept service, in list order, so one
 * call here reaches every provider. The class implements IAnalytics itself, so callers use the
 * same method set as they would for a single provider, and the static instance gives global
 * access. Awake must run before Init or any event; until then the service list is empty and calls
 * do nothing.
 */
using System.Collections.Generic;
using Syranex.Sdk;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class AnalyticsHandler : MonoBehaviour, IAnalytics
{
    /// <summary>
    /// Set by the first AnalyticsHandler to wake. A later one leaves it unchanged but still builds
    /// its own service list.
    /// </summary>
    public static AnalyticsHandler instance;

    /// <summary>
    /// Filled in the inspector. Awake skips entries without an IAnalytics component, and the order
    /// here sets the order in which services are called.
    /// </summary>
    public List<GameObject> analyticsObj = new List<GameObject>();
    /// <summary>
    /// Built once in Awake and never changed afterwards. Every forwarding method walks it.
    /// </summary>
    private List<IAnalytics> analyticsServices = new List<IAnalytics>();

    public void Awake(){
        if(instance == null){
            instance = this;
        }

        foreach(var item in analyticsObj){
            // GetComponent returns the first matching component, so an object with two IAnalytics
            // components contributes only one.
            if(item.GetComponent<IAnalytics>() != null){
                analyticsServices.Add(item.GetComponent<IAnalytics>());
            }
        }
    }

    /// <summary>
    /// Starts every service. The Facebook and Firebase providers both drop events that arrive
    /// before their own initialisation completes.
    /// </summary>
    public void Init(){
        foreach(var item in analyticsServices){
            item.Init();
        }
    }

    /// <summary>
    /// paramDict defaults to null only in this method. Each provider receives that null as is, and
    /// FirebaseAnalytics replaces it with an empty dictionary.
    /// </summary>
    public void EventUserRegistration(string eventName, Dictionary<string, object> paramDict = null)
    {
        foreach (var item in analyticsServices)
        {
            item.EventUserRegistration(eventName, paramDict);
        }
    }

    public void EventIAP(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventIAP(eventName, paramDict);
        }
    }

    public void EventDailyLimit(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventDailyLimit(eventName, paramDict);
        }
    }

    public void EventSkipAndPlay(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventSkipAndPlay(eventName, paramDict);
        }
    }
    public void EventParentPressed(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventParentPressed(eventName, paramDict);
        }
    }

    public void EventAlreadyAccount(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventAlreadyAccount(eventName, paramDict);
        }
    }

    public void EventSafeScreen(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventSafeScreen(eventName, paramDict);
        }
    }

    public void EventCreateSignInScreen(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventCreateSignInScreen(eventName, paramDict);
        }
    }

    public void EventInitiatedRegistration(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventInitiatedRegistration(eventName, paramDict);
        }
    }

    public void EventInitiatedLogin(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventInitiatedLogin(eventName, paramDict);
        }
    }

    public void EventUserLoggedIn(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventUserLoggedIn(eventName, paramDict);
        }
    }

    public void EventGrownUpScreen(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventGrownUpScreen(eventName, paramDict);
        }
    }

    public void EventInterruptScreen(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventInterruptScreen(eventName, paramDict);
        }
    }

    public void EventGameIconPressed(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventGameIconPressed(eventName, paramDict);
        }
    }

    public void EventPlayerRegistration(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventPlayerRegistration(eventName, paramDict);
        }
    }

    public void EventSubscribeButton(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventSubscribeButton(eventName, paramDict);
        }
    }

    public void EventHomeScreenDisplay(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventHomeScreenDisplay(eventName, paramDict);
        }
    }

    public void EventHomePlayButton(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.EventHomePlayButton(eventName, paramDict);
        }
    }

    /// <summary>
    /// Generic entry point that forwards any event name and its parameters, for events that have no
    /// dedicated method.
    /// </summary>
    public void LogSyranexEvent(string eventName, Dictionary<string, object> paramDict)
    {
        foreach (var item in analyticsServices)
        {
            item.LogSyranexEvent(eventName, paramDict);
        }
    }

    /// <summary>
    /// Names that callers can build event strings from. No method in this class reads the enum, so
    /// providers receive exactly the string passed as eventName.
    /// </summary>
    public enum EventName
    {
        SkippedSignUp,
        FirstScreen_Btn_Parent,
        FirstScreen_Btn_Account,
        UAScreen_Safe,
        UAScreen_Create_Sign_In,
        InitiatedRegistration,
        UserRegistered,
        PlayerRegistered,
        InitiatedLogin,
        UserLoggedIn,
        UAScreen_Get_a_Grown_Up,
        UAScreen_Interrupt,
        UAScreen_Daily_Limit,
        HomeScreen_Game_Pressed,
        HomeScreen_SubscribeButton,
        HomeScreen_Reached,
        HomeScreen_PlayButton,
        PurchaseInitiated,
        PurchaseSuccessful,
        PurchaseFailed,
        PurchaseCancelled,

    }
}
