using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Connectivity checks and image downloads. Each image is loaded by its own SyranexImageCache
/// object, because that object destroys itself when it is done or gives up.
/// </summary>
public class SyranexDownloadHandler : MonoBehaviour
{
    public static SyranexDownloadHandler instance;

    public SyranexDownloadState curState = SyranexDownloadState.kIdle;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Answers on the next frame, so callers can show the working screen first.
    /// </summary>
    public void IsInternetAvailable(Action<bool> callback)
    {
        StartCoroutine(CheckInternet(callback));
    }

    IEnumerator CheckInternet(Action<bool> callback)
    {
        yield return null;
        bool connected = Application.internetReachability != NetworkReachability.NotReachable;
        if (!connected)
        {
            Debug.LogWarning("No internet connection.");
        }
        callback(connected);
    }

    /// <summary>
    /// A web address gets the version as a query parameter, so a new version of an image is not
    /// served from an old cache; a local file path is loaded as it is.
    /// </summary>
    public void LoadImage(string url, int version, Action<Texture2D> callback)
    {
        if (string.IsNullOrEmpty(url))
        {
            callback(null);
            return;
        }
        if (url.StartsWith("http"))
        {
            url += (url.Contains("?") ? "&" : "?") + "v=" + version;
        }
        var loader = new GameObject("ImageCache").AddComponent<SyranexImageCache>();
        loader.transform.SetParent(transform);
        loader.LoadImage(url, callback);
    }
}
