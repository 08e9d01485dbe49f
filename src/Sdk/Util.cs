// The maker's SDK, utilities: log, dates, purchase and limit states, the device language.
using System;
using UnityEngine;

namespace Syranex.Sdk.Util
{
    public enum SyranexLogType { Log, Debug, Warning, Error }

    public static class SyranexLog
    {
        public static void write(string message, SyranexLogType type)
        {
            var text = "[Syranex " + type + "] " + message;
            if (type == SyranexLogType.Error) UnityEngine.Debug.LogError(text);
            else if (type == SyranexLogType.Warning) UnityEngine.Debug.LogWarning(text);
            else UnityEngine.Debug.Log(text);
        }
    }

    public static class DateExtension
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static double ToUnixTimestamp(DateTime date) => (date.ToUniversalTime() - Epoch).TotalSeconds;

        public static DateTime ConvertUnixtimeToDatetime(double seconds) => Epoch.AddSeconds(seconds).ToLocalTime();
    }

    /// <summary>Stored as Int16 in PlayerPrefs "syranex_AccountConfirmedState".</summary>
    public enum PurchaseStep { None = 0, Bought = 1, AccountConfirmed = 2 }

    /// <summary>The daily question allowance, written by CheckDailyLimit to "syranex_SessionLimitReached".</summary>
    public enum SessionLimitState { Unchecked = 0, NotReached = 1, Reached = 2 }

    /// <summary>The session length cap, written by CheckDailyLimit to "syranex_MaxSessionDurationReached".</summary>
    public enum SessionDurationState { Unchecked = 0, NotReached = 1, Reached = 2 }
}

namespace Syranex.UI
{
    public static class LocalisationHandler
    {
        /// <summary>The device language as a SystemLanguage name ("English", "Danish", ...). Main thread only.</summary>
        public static string GetLanguage => Application.systemLanguage.ToString();
    }
}

// Namespaces the game files import without using a type from them.
namespace Syranex.Sdk.Utils { }
namespace Syranex.Sdk.Adapters { }
