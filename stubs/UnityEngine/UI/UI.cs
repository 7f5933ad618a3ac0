// Stand-in for the Unity engine: uGUI components; graphics and layout store what is set, controls raise their events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        UnityAction dirtyLayoutCallback;
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => GetComponent<RectTransform>();
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// The fades tween the canvas renderer, not color, so nothing stored changes.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
        public void RegisterDirtyLayoutCallback(UnityAction action) { dirtyLayoutCallback += action; }
        internal void SetLayoutDirty() { dirtyLayoutCallback?.Invoke(); }
    }

    public class Text : Graphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetLayoutDirty(); } }
        /// <summary>
        /// Changing size or alignment doesn't mark the layout dirty here, though Unity's Text does,
        /// so registered layout callbacks run only for new text.
        /// </summary>
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Image : Graphic
    {
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => m_OverrideSprite ?? sprite; set => m_OverrideSprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Math.Clamp(value, 0f, 1f); }
    }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class GraphicRaycaster : BaseRaycaster { }

    public struct Navigation
    {
        public enum Mode { None = 0 }
        public Mode mode { get; set; }
    }

    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Image image { get; set; }
        public Navigation navigation { get; set; }
        public SpriteState spriteState { get; set; }
    }

    /// <summary>
    /// Unlike Unity's Button, this one takes no pointer events, so onClick runs only when invoked
    /// directly, and interactable is not checked.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float m_Value;
        /// The range is set in the scene (Inspector): from 0 to maxValue, 1 by default.
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public virtual float value
        {
            get => m_Value;
            set
            {
                float v = Math.Clamp(value, 0f, maxValue);
                if (wholeNumbers) v = (float)Math.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public string text { get; set; } = "";
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public bool inertia { get; set; } = true;
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Normalized positions are only stored; Unity's setters move the content, which stays put
        /// here.
        /// </summary>
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    /// Preferred sizes are the stored size (no text measuring).
    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => rect.sizeDelta.x;
        public static float GetPreferredHeight(RectTransform rect) => rect.sizeDelta.y;
    }
}
