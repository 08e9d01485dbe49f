// Stand-in for Unity's assets (Sprite, Texture2D, Material, Shader, AudioClip, Font, AssetBundle) and the legacy WWW download: no pixels, no sound.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; } = 8;
        public int height { get; protected set; } = 8;
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        internal void Resize(int w, int h) { width = w; height = h; }

        /// <summary>Reads the size of a PNG or JPEG image from its header (no pixels are kept); false when the bytes are neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            int Be(int i, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | data[i + k]; return v; }
            if (Be(0, 4) == unchecked((int)0x89504E47) && Be(12, 4) == 0x49484452) { width = Be(16, 4); height = Be(20, 4); return true; }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + Be(i + 2, 2))
            {
                byte m = data[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { height = Be(i + 5, 2); width = Be(i + 7, 2); return true; }
            }
            return false;
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
        internal Texture2D texture;
        internal Rect rect;
        internal Vector2 pivot;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
    }

    public sealed class Shader : Object
    {
        internal Shader() { }
        /// <summary>Every shader is taken as present: a shader object of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal Material() { }
        public Shader shader { get; set; }
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        /// <summary>Game time a clip lasts; art is not shipped, so every clip is a one-second blank.</summary>
        internal float seconds = 1;
    }

    public sealed class Font : Object { }

    /// <summary>A bundle file lists the names of its audio clips, one a line; its assets are blank clips of those names.</summary>
    public sealed class AssetBundle : Object
    {
        string[] clips;
        internal AssetBundle() { }
        public static AssetBundle LoadFromFile(string path) => System.IO.File.Exists(path) ? new AssetBundle { name = System.IO.Path.GetFileName(path), clips = System.IO.File.ReadAllLines(path) } : null;
        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var r = new AssetBundleRequest { allAssets = Array.ConvertAll(Array.FindAll(clips, n => n.Trim() != ""), n => (Object)new AudioClip { name = n.Trim() }) };
            r.Finish();
            return r;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
        public Object[] allAssets { get; internal set; } = new Object[0];
    }

    /// <summary>
    /// The legacy download: it reaches no network and is done on the next frame with a blank texture, as missing art, and no
    /// error; an address the host marks stalled (UnityHost.Network) is never done.
    /// </summary>
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string url;
        readonly int startFrame = Time.frameCount;
        Texture2D tex;
        public WWW(string url) { this.url = url; }
        public bool isDone => Time.frameCount > startFrame && !UnityHost.Network.Stalled.Exists(url.StartsWith);
        public override bool keepWaiting => !isDone;
        public string error => null;
        public Texture2D texture => !isDone ? null : tex ?? (tex = new Texture2D(8, 8) { name = url });
        public void Dispose() { }
        public void LoadImageIntoTexture(Texture2D target) => target.Resize(texture.width, texture.height);
        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
    }
}

namespace UnityHost
{
    /// <summary>The host's side of downloads: the addresses (by their start) whose server never answers, for a test's own use.</summary>
    public static class Network
    {
        public static readonly List<string> Stalled = new List<string>();
    }
}
