// The maker's SDK, subscription, daily limit, sessions and cross promotion; nothing is sold and no receipt is validated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syranex.Sdk.Util;
using UnityEngine;

namespace Syranex.Sdk.Interface
{
    public class SubscriptionInteface : MonoInterface<SubscriptionInteface>
    {
        /// <summary>
        /// Coroutine: asks the server whether the product is owned and keeps the answer in PlayerPrefs "syranex_subscribed"
        /// (1 owned, 0 not); the server sells nothing, so it finds no subscription. Then onDone.
        /// </summary>
        public IEnumerator GetSubscriptionInfo(string productId, string deviceId, string bundleId, Action<string> onInfo, Action<string, Hashtable> onError, Action onDone)
        {
            bool owned = false;
            string message = null;
            if (SdkState.Call(() => owned = SdkState.Server.Subscribed(productId, deviceId, SdkState.User?.id, out message), onInfo, onError))
            {
                PlayerPrefs.SetInt("syranex_subscribed", owned ? 1 : 0);
                PlayerPrefs.Save();
                SyranexLog.write(message + " (" + bundleId + ")", SyranexLogType.Log);
                yield return null;
                onDone?.Invoke();
            }
        }

        /// <summary>
        /// Coroutine: sends a store receipt; the server validates none. Its answer is told through onInfo, then onDone runs
        /// (the caller reads the purchased flag there).
        /// </summary>
        public IEnumerator SendReceipt(string receipt, string productId, string gameName, string bundleId, Action<string> onInfo, Action<string, Hashtable> onError, Action onDone)
        {
            yield return null;
            string message = SdkState.Server.ValidateReceipt(receipt, productId);
            SyranexLog.write(message + " (" + gameName + ", " + bundleId + ")", SyranexLogType.Warning);
            onInfo?.Invoke(message);
            onDone?.Invoke();
        }

        /// <summary>
        /// Coroutine: today's allowance from the server, written at once to PlayerPrefs: "syranex_lastquestionDateBeforeToday"
        /// (1 while questions remain today, 0 once the day's allowance is used), "syranex_SessionLimitReached",
        /// "syranex_MaxSessionDurationReached" and "syranex_remainingMinutes" (until the allowance renews).
        /// </summary>
        public IEnumerator CheckDailyLimit(Action<string> onInfo, Action<string, Hashtable> onError)
        {
            var user = SdkState.User;
            if (user == null) { onError?.Invoke("No user signed in", new Hashtable()); yield break; }
            SyranexServer.DailyLimit limit = null;
            if (!SdkState.Call(() => limit = SdkState.Server.CheckDailyLimit(user.id, SdkState.GameName ?? "default"), onInfo, onError)) yield break;
            PlayerPrefs.SetInt("syranex_lastquestionDateBeforeToday", limit.reached ? 0 : 1);
            PlayerPrefs.SetInt("syranex_SessionLimitReached", (int)(limit.reached ? SessionLimitState.Reached : SessionLimitState.NotReached));
            PlayerPrefs.SetInt("syranex_MaxSessionDurationReached", (int)(limit.durationReached ? SessionDurationState.Reached : SessionDurationState.NotReached));
            PlayerPrefs.SetInt("syranex_remainingMinutes", limit.minutesToReset);
            PlayerPrefs.Save();
            yield return null;
        }

        public void SessionMaxDurationReached(string userId, Action<string> onInfo, Action<string, Hashtable> onError, Action onDone)
        {
            if (!SdkState.Call(() => SdkState.Server.SessionDone(userId, 0, true), onInfo, onError)) return;
            PlayerPrefs.SetInt("syranex_MaxSessionDurationReached", (int)SessionDurationState.Reached);
            onDone?.Invoke();
        }

        public void SessionDone(string userId, int durationSeconds, Action<string> onInfo, Action<string, Hashtable> onError, Action onDone)
        {
            if (SdkState.Call(() => SdkState.Server.SessionDone(userId, durationSeconds, false), onInfo, onError)) onDone?.Invoke();
        }
    }

    public class CrossPromotionInterface : MonoInterface<CrossPromotionInterface>
    {
        public class CrossPromotionGame
        {
            public string Id, Link, Name, IconLink;
        }

        /// <summary>
        /// Coroutine: fetches the other games to promote and hands the list, as Unity's messaging does, to every object
        /// with a "CrossPromotionGamesRecieved" method.
        /// </summary>
        public IEnumerator GetCrossPromotionGames(string gameName)
        {
            yield return null;
            var games = SdkState.Server.CrossPromotionGames(gameName)
                .Select(g => new CrossPromotionGame { Id = g.id, Link = g.link, Name = g.name, IconLink = g.icon }).ToList();
            foreach (var target in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(m => m.gameObject).Distinct().ToList())
                target.SendMessage("CrossPromotionGamesRecieved", games);
        }

        /// <summary>Coroutine: downloads the icon into the given texture.</summary>
        public IEnumerator GetCrossPromotionGameImage(string url, Texture2D target)
        {
            var www = new WWW(url);
            yield return www;
            www.LoadImageIntoTexture(target);
        }

        /// <summary>
        /// Coroutine: the home screen's game list as JSON, one entry per platform:
        /// {"platforms":[{"id":"ios","games":[{"id","iconlink","gameurl"}]},{"id":"android",...}]}; gameName asks it.
        /// </summary>
        public IEnumerator GetHomeScreenGames(string gameName, Action<string> onGames)
        {
            yield return null;
            var platforms = new[] { "ios", "android" }.Select(p => new
            {
                id = p,
                games = SdkState.Server.HomeScreenGames(p).Select(g => new { g.id, iconlink = g.icon, gameurl = g.url }).ToList(),
            });
            SyranexLog.write("Home-screen games for " + gameName, SyranexLogType.Log);
            onGames?.Invoke(System.Text.Json.JsonSerializer.Serialize(new { platforms }));
        }
    }
}
