/*
 * Sends the game's analytics events to the Facebook SDK. Init starts the SDK with two callbacks,
 * and once OnInitComplete sees that it is initialised, it reports app activation. The logging
 * methods share one pattern: if FB.IsInitialized, print a debug line and log the event with a
 * value of 1 and the given parameters. Otherwise the event is dropped, not queued.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Syranex.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class FBAnalytics : MonoBehaviour, IAnalytics
{
    private Dictionary<string, object> dict = new Dictionary<string, object>();
    
    /// <summary>
    /// FB.Init returns before setup finishes. Events logged before OnInitComplete fires fail the
    /// IsInitialized check and are lost.
    /// </summary>
    public void Init(){
        FB.Init(OnInitComplete, OnHideUnity);
    }

    /// <summary>
    /// The 1 passed to LogAppEvent is the value summed for the event, so each call counts one
    /// occurrence. paramList goes to the SDK as given, including a null from the handler's default.
    /// </summary>
    public void EventUserRegistration(string eventName, Dictionary<string, object> paramList){
        if(FB.IsInitialized){
            print("Facebook register event");
            // MonoBehaviour.print writes to the Unity console through Debug.Log, so these lines
            // show only in logs.
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventIAP(string eventName, Dictionary<string, object> paramList)
    {
    }

    public void EventSkipAndPlay(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook skip event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    /// <summary>
    /// Same pattern as the other logging methods: only the printed text differs, and the event name
    /// always comes from the caller.
    /// </summary>
    public void EventDailyLimit(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook daily limit event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventParentPressed(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook parent event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventAlreadyAccount(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook already account event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventSafeScreen(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook safe screen event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventCreateSignInScreen(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook create sign in account event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventInitiatedRegistration(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook initiated registration event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventInitiatedLogin(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook initiated login event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventUserLoggedIn(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook loggedin event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventGrownUpScreen(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook grownup screen event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventInterruptScreen(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook interrupt screen event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventGameIconPressed(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook game icon event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventPlayerRegistration(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook player registered event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventSubscribeButton(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook home screen subscribe button");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventHomeScreenDisplay(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook home screen display event");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    public void EventHomePlayButton(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print("Facebook home screen play button");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    /// <summary>
    /// Logs under whatever name the caller gives, so the Facebook event name is the caller's string
    /// unchanged.
    /// </summary>
    public void LogSyranexEvent(string eventName, Dictionary<string, object> paramList)
    {
        if(FB.IsInitialized){
            print(eventName + " event logged");
            FB.LogAppEvent(eventName, 1, paramList);
        }
    }

    /// <summary>
    /// Runs when FB.Init completes. The IsInitialized check guards ActivateApp, which records an
    /// app activation with the SDK.
    /// </summary>
    private void OnInitComplete(){
        print("FB initialised");
        if(FB.IsInitialized){
            FB.ActivateApp();
        }
    }
    /// <summary>
    /// Passed to FB.Init as its second callback, which the SDK calls with whether the game is
    /// shown. The bool is not read here.
    /// </summary>
    private void OnHideUnity(bool isGameShown){
        print("FB initialisation failed");   
    }
    
}
