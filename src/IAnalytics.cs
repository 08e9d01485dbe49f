/*
 * Defines what an analytics service must offer: a setup call and one void method per tracked
 * event, each taking the event's name and a dictionary of named parameters whose values are left
 * as object.
 */
using System.Collections.Generic;

/// <summary>
/// One analytics service. AnalyticsHandler fans every event out to each object that carries a
/// component implementing this.
/// </summary>
public interface IAnalytics
{
    /// <summary>
    /// Takes no arguments and returns nothing, so a service has no way to report a failed start
    /// through this call.
    /// </summary>
    void Init();
    /// <summary>
    /// Parameter values are typed only as object, so an implementation must check or convert each
    /// value it reads.
    /// </summary>
    void EventUserRegistration(string eventName, Dictionary<string, object> paramDict);
    void EventIAP(string eventName, Dictionary<string, object> paramDict);
    void EventDailyLimit(string eventName, Dictionary<string, object> paramDict);
    void EventSkipAndPlay(string eventName, Dictionary<string, object> paramDict);
    void EventParentPressed(string eventName, Dictionary<string, object> paramDict);
    void EventAlreadyAccount(string eventName, Dictionary<string, object> paramDict);
    void EventSafeScreen(string eventName, Dictionary<string, object> paramDict);
    void EventCreateSignInScreen(string eventName, Dictionary<string, object> paramDict);
    void EventInitiatedRegistration(string eventName, Dictionary<string, object> paramDict);
    void EventInitiatedLogin(string eventName, Dictionary<string, object> paramDict);
    void EventUserLoggedIn(string eventName, Dictionary<string, object> paramDict);
    void EventGrownUpScreen(string eventName, Dictionary<string, object> paramDict);
    void EventInterruptScreen(string eventName, Dictionary<string, object> paramDict);
    void EventGameIconPressed(string eventName, Dictionary<string, object> paramDict);
    void EventPlayerRegistration(string eventName, Dictionary<string, object> paramDict);
    void EventSubscribeButton(string eventName, Dictionary<string, object> paramDict);
    void EventHomeScreenDisplay(string eventName, Dictionary<string, object> paramDict);
    void EventHomePlayButton(string eventName, Dictionary<string, object> paramDict);
    /// <summary>
    /// Like every event method here, it returns void, so the caller cannot learn whether the
    /// service recorded the event.
    /// </summary>
    void LogSyranexEvent(string eventName, Dictionary<string, object> paramDict);
}
