using Syranex.UI;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loads one image from an http(s) URL or a local file path and passes it to the callback. Dispose
/// destroys this object, so each load needs its own instance.
/// </summary>
public class SyranexImageCache : MonoBehaviour
{
    private string imageurl;
    private float timeout = 20f;
    private Texture2D texture = null;
    private Action<Texture2D> getTexture = null;
    private UnityWebRequest request = null;

    public void LoadImage(string url, Action<Texture2D> callback)
    {
        imageurl = url;
        getTexture = callback;
        StartCoroutine(DownloadImage());
    }

    IEnumerator DownloadImage()
    {
        // The "http" check also covers "https", so every web URL takes this branch.
        if (imageurl.StartsWith("https") || imageurl.StartsWith("http"))
        {
            float timer = 0;
            WWW www = new WWW(imageurl);

            SyranexDownloadHandler.instance.curState = SyranexDownloadState.kDownloading;

            while (!www.isDone)
            {
                // On timeout this object is destroyed at the end of the frame; the callback below
                // still runs, without a texture.
                if (timer > timeout)
                {
                    Dispose();
                    break;
                }

                // Checked once a frame in real time, so a stalled download times out even while
                // the game is paused.
                timer += Time.unscaledDeltaTime;
                yield return null;
            }

            if (www.isDone && www.texture != null)
            {
                texture = www.texture;
            }
            www.Dispose();
        }
        else if (File.Exists(imageurl))
        {
            byte[] imageBytes = File.ReadAllBytes(imageurl);
            this.texture = new Texture2D(2, 2);
            // LoadImage resizes the 2x2 placeholder to the decoded image. Bytes that do not
            // decode give the callback no texture.
            if (!this.texture.LoadImage(imageBytes))
            {
                this.texture = null;
            }
        }
        else
        {
            // A path that is neither a URL nor an existing file destroys this object at the end
            // of the frame; the callback below still runs, without a texture.
            Dispose();
        }

        SyranexDownloadHandler.instance.curState = SyranexDownloadState.kDownloaded;

        if (getTexture != null)
        {
            getTexture(texture);
        }
    }

    public void Dispose()
    {
        if (request != null)
            request.Dispose();

        Destroy(this.gameObject);
    }
}
