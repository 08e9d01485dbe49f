// Stand-in for Unity's TextMesh Pro (TMPro): text components with rich-text links, sprite assets and shader ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly string[] Tags = { "b", "i", "u", "s", "color", "size", "sprite", "link", "nobr", "br", "align", "font", "mark", "sup", "sub",
            "style", "voffset", "cspace", "mspace", "indent", "line-height", "lowercase", "uppercase", "smallcaps", "alpha", "width", "pos", "margin", "rotate", "material", "space" };
        string m_text = "";
        [NonSerialized] TMP_TextInfo m_textInfo;
        public virtual string text { get => m_text; set { m_text = value ?? ""; m_textInfo = null; } }
        public float fontSize { get; set; } = 36;
        public bool enableAutoSizing { get; set; }
        public bool autoSizeTextContainer { get; set; }
        /// <summary>The layout of the current text: its visible characters and links, as TMP parses its rich-text tags.</summary>
        public TMP_TextInfo textInfo => m_textInfo ??= Parse(m_text);
        public void ForceMeshUpdate() => m_textInfo = Parse(m_text);

        static TMP_TextInfo Parse(string raw)
        {
            var shown = new StringBuilder();
            var links = new List<TMP_LinkInfo>();
            int open = -1; string id = null;
            for (int i = 0; i < raw.Length; i++)
            {
                int end = raw[i] == '<' ? raw.IndexOf('>', i) : -1;
                string tag = end > i ? raw.Substring(i + 1, end - i - 1) : null;
                string tagName = tag?.TrimStart('/').Split('=', ' ', '"')[0].ToLowerInvariant();
                if (tag == null || !Tags.Contains(tagName)) { shown.Append(raw[i]); continue; }
                i = end;
                if (tagName == "sprite") shown.Append('\u25A1');
                else if (tagName == "br") shown.Append('\n');
                else if (tagName == "link" && tag[0] != '/') { open = shown.Length; id = tag.Substring(Math.Min(tag.Length, 5)).Trim('"', '\''); }
                else if (tagName == "link" && open >= 0) { links.Add(new TMP_LinkInfo(id, shown.ToString(open, shown.Length - open), open)); open = -1; }
            }
            return new TMP_TextInfo(shown.ToString(), links.ToArray());
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        internal readonly string shown;
        public TMP_LinkInfo[] linkInfo;
        internal TMP_TextInfo(string shown, TMP_LinkInfo[] links) { this.shown = shown; linkInfo = links; }
    }

    public struct TMP_LinkInfo
    {
        internal readonly string id, linkText;
        internal readonly int first;
        internal TMP_LinkInfo(string id, string linkText, int first) { this.id = id; this.linkText = linkText; this.first = first; }
        public string GetLinkText() => linkText;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Index of the link under the position, or -1. The visible characters are laid out evenly on one line across the text's rect.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            // The camera argument is never used, and position is compared with the rect's world
            // corners as given. TMP uses the camera to relate a screen position to the text's
            // corners.
            var c = new Vector3[4];
            text.rectTransform.GetWorldCorners(c);
            var info = text.textInfo;
            float width = c[2].x - c[0].x;
            if (info.shown.Length == 0 || width <= 0 || position.x < c[0].x || position.x > c[2].x || position.y < c[0].y || position.y > c[2].y) return -1;
            int ch = Math.Min(info.shown.Length - 1, (int)((position.x - c[0].x) / width * info.shown.Length));
            return Array.FindIndex(info.linkInfo, l => ch >= l.first && ch < l.first + l.linkText.Length);
        }
    }

    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material = Graphic.Blank<Material>("Sprite Material");
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
        public List<TMP_Sprite> spriteInfoList = new List<TMP_Sprite>();
    }

    [Serializable]
    public class TMP_Sprite
    {
        public string name;
    }

    public static class ShaderUtilities
    {
        /// <summary>The shader property id of "_MainTex" (a stable hash of the name, as Shader.PropertyToID gives one id per name).</summary>
        public static int ID_MainTex = "_MainTex".Aggregate(17, (h, ch) => h * 31 + ch);
    }
}
