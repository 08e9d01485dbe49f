// Stand-in for the AppsFlyer Unity SDK (old v4 static API): keeps its settings and the events it is sent.
using System.Collections.Generic;

public static class AppsFlyer
{
    /// <summary>Settings by name: devKey, callbackObject, appId, customerUserId, conversionDataObject, gcmProjectNumber.</summary>
    public static readonly Dictionary<string, string> Settings = new();
    public static readonly List<(string Name, Dictionary<string, string> Values)> Events = new();

    static void Set(string name, string value) { lock (Settings) Settings[name] = value; }

    public static void setAppsFlyerKey(string key) => Set("devKey", key);
    public static void init(string devKey, string callbackObject) { Set("devKey", devKey); Set("callbackObject", callbackObject); }
    public static void setAppID(string appId) => Set("appId", appId);
    public static void setCustomerUserID(string id) => Set("customerUserId", id);
    public static void loadConversionData(string callbackObject) => Set("conversionDataObject", callbackObject);
    public static void setGCMProjectNumber(string number) => Set("gcmProjectNumber", number);

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        lock (Events) Events.Add((eventName, eventValues == null ? null : new Dictionary<string, string>(eventValues)));
    }
}
