// Stand-in for Unity's UnityEngine.UI: graphics, selectables and the layout pieces the scripts use (state only, no drawing).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        [SerializeField] Material m_Material;
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>Without its own material a graphic shows Unity's default UI material.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial ??= Blank<Material>("Default UI Material");
            set => m_Material = value;
        }
        internal static T Blank<T>(string name) where T : Object { var o = (T)Activator.CreateInstance(typeof(T), true); o.name = name; return o; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get; set; } = 14;
    }

    public class RectMask2D : UIBehaviour { }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] Graphic m_TargetGraphic;
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f) };
        /// <summary>The target graphic; an unwired selectable uses the Image on its own object, as Unity's default controls do.</summary>
        public Image image { get => (m_TargetGraphic != null ? m_TargetGraphic : m_TargetGraphic = GetComponent<Image>()) as Image; set => m_TargetGraphic = value; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A click on an interactable button selects it in the event system, then runs its onClick.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored, so a click with any pointer button runs onClick, while Unity's
            // Button reacts only to the left button.
            if (!IsActive() || !interactable) return;
            EventSystem.current?.SetSelectedGameObject(gameObject);
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        /// <summary>Setting raises onValueChanged; a toggle turned on in a group turns the others off first, and the group keeps one on.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // The group has no allowSwitchOff and acts as Unity's default of false. A toggle
                // that is the last one on in an active group is turned straight back on when set
                // to false, and it still raises onValueChanged(true).
                if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || !m_Group.AnyTogglesOn()))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            m_Group?.toggles.Remove(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.toggles.Add(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void OnEnable() => SetToggleGroup(m_Group, false);
        void OnDisable() => m_Group?.toggles.Remove(this);
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] internal List<Toggle> toggles = new List<Toggle>();
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in toggles.ToList()) if (t != toggle) t.isOn = false;
        }
        internal bool AnyTogglesOn() => toggles.Any(t => t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>The handle; an unwired slider has Unity's default "Handle Slide Area/Handle" child.</summary>
        public RectTransform handleRect { get => m_HandleRect != null ? m_HandleRect : m_HandleRect = (RectTransform)transform.Find("Handle Slide Area/Handle"); set => m_HandleRect = value; }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        /// <summary>Clamped to the range; a change raises onValueChanged.</summary>
        public float value { get => m_Value; set => Set(value); }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            // The handle is not moved to match the new value, unlike Unity's Slider, which updates
            // its visuals whenever the value changes.
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [SerializeField] string m_Text = "";
        [SerializeField] Graphic m_Placeholder;
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; ForceLabelUpdate(); } }

        /// <summary>Setting cuts the text to characterLimit (when above 0) and shows the placeholder only while it is empty.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value = (value ?? "").Replace("\0", "");
                // contentType is not applied, so characters are not filtered, for example to
                // digits for IntegerNumber. Unity's InputField validates each character against
                // its content type when text is set.
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (m_Text == value) return;
                m_Text = value;
                ForceLabelUpdate();
                onValueChanged.Invoke(value);
            }
        }

        public void ForceLabelUpdate() { if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0; }
    }
}
