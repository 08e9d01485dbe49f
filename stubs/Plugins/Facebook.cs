// Stand-in for the Facebook Unity SDK (Facebook.Unity.FB): initialises at once and keeps the app events it is sent.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        /// <summary>Every app event logged, in order (ActivateApp logs Facebook's "fb_mobile_activate_app").</summary>
        public static readonly List<(string Name, float? ValueToSum, Dictionary<string, object> Parameters)> Events = new();

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            lock (Events) Events.Add((logEvent, valueToSum, parameters == null ? null : new Dictionary<string, object>(parameters)));
        }

        public static void ActivateApp() => LogAppEvent("fb_mobile_activate_app");
    }
}
