// Stand-in for Unity's engine API: UnityEngine.UI (graphics, selectables and their value events, scroll/layout components as plain state).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Sets color's alpha at once and ignores duration and ignoreTimeScale; Unity instead
        /// tweens the CanvasRenderer alpha over time and leaves color unchanged.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
    }

    public abstract class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;
        /// <summary>
        /// These are rough estimates, unlike Unity, which measures with the font's text generator:
        /// width is characters × fontSize × 0.5, height is lines × fontSize × 1.2, so "ab\ncd" at
        /// size 14 gives 35 by 33.6.
        /// </summary>
        public float preferredWidth => value.Length * fontSize * 0.5f;
        public float preferredHeight => (value.Split('\n').Length) * fontSize * 1.2f;
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) =>
            new TextGenerationSettings { font = font, fontSize = fontSize, generationExtents = extents, lineSpacing = lineSpacing, scaleFactor = 1f };
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        float fill = 1f;
        public Sprite sprite { get; set; }
        /// <summary>
        /// In this stub this aliases sprite, so setting an override replaces sprite; in Unity it is
        /// a separate field drawn in place of sprite.
        /// </summary>
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
        /// <summary>
        /// Uses the sprite's pixel rect size as it is, without Unity's pixels-per-unit scaling.
        /// </summary>
        public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        // Like Unity: interactable and no enclosing CanvasGroup forbids interaction.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled) { if (!g.interactable) return false; if (g.ignoreParentGroups) break; }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        public bool AnyTogglesOn() => toggles.Exists(t => t != null && t.isOn);
        /// <summary>
        /// Each toggle goes through Toggle.isOn, which refuses to turn off the last one on when
        /// allowSwitchOff is false, so one can stay on; Unity lifts that rule while switching all
        /// off.
        /// </summary>
        public void SetAllTogglesOff() { foreach (var t in toggles.ToArray()) if (t != null) t.isOn = false; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        ToggleGroup groupField;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public ToggleGroup group
        {
            get => groupField;
            set { groupField?.toggles.Remove(this); groupField = value; value?.toggles.Add(this); if (on && value != null) TurnOthersOff(); }
        }
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                if (!value && groupField != null && !groupField.allowSwitchOff && !groupField.toggles.Exists(t => t != this && t != null && t.on)) return;
                on = value;
                if (on) TurnOthersOff();
                onValueChanged.Invoke(on);
            }
        }
        void TurnOthersOff() { if (groupField != null) foreach (var t in groupField.toggles.ToArray()) if (t != this && t != null && t.on) { t.on = false; t.onValueChanged.Invoke(false); } }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float min, max = 1f, val;
        bool whole;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => min; set { min = value; Set(val); } }
        public float maxValue { get => max; set { max = value; Set(val); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(val); } }
        public float value { get => val; set => Set(value); }
        public float normalizedValue { get => Mathf.Approximately(min, max) ? 0 : Mathf.InverseLerp(min, max, val); set => Set(Mathf.Lerp(min, max, value)); }
        void Set(float v)
        {
            v = Mathf.Clamp(v, Mathf.Min(min, max), Mathf.Max(min, max));
            if (whole) v = Mathf.Round(v);
            if (v == val) return;
            val = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float val;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get; set; } = 0.2f;
        public float value { get => val; set { var v = Mathf.Clamp01(value); if (v == val) return; val = v; onValueChanged.Invoke(v); } }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        string value = "";
        int limit;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public int characterLimit { get => limit; set { limit = Math.Max(0, value); text = this.value; } }
        public string text
        {
            get => value;
            set
            {
                // Only truncates to characterLimit and masks Password/Pin; unlike Unity, no
                // characters are filtered by contentType or lineType.
                var v = value ?? "";
                if (limit > 0 && v.Length > limit) v = v.Substring(0, limit);
                if (v == this.value) return;
                this.value = v;
                if (textComponent != null) textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', v.Length) : v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Focus is set at once here; Unity defers activation, so isFocused turns true on a later
        /// update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        int val;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        public int value
        {
            get => val;
            set
            {
                var v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == val) return;
                val = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }
        public void ClearOptions() { options.Clear(); val = 0; RefreshShownValue(); }
        public void AddOptions(List<string> list) { foreach (var s in list) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = val < options.Count ? options[val].text : ""; }
        /// <summary>
        /// Empty in this stub: no option list is built or shown, unlike Unity.
        /// </summary>
        public void Show() { }
        public void Hide() { }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 normalized = new Vector2(0, 1);
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public bool inertia { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public Vector2 normalizedPosition
        {
            get => normalized;
            // Only stores the clamped value and raises the event; unlike Unity, content is never
            // moved and the value is not read back from content and viewport bounds.
            set { var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); if (v.Equals(normalized)) return; normalized = v; onValueChanged.Invoke(v); }
        }
        public float horizontalNormalizedPosition { get => normalized.x; set => normalizedPosition = new Vector2(value, normalized.y); }
        public float verticalNormalizedPosition { get => normalized.y; set => normalizedPosition = new Vector2(normalized.x, value); }
        public void StopMovement() => velocity = Vector2.zero;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class Outline : Shadow { }
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public class RectMask2D : UIBehaviour { }
    public class GraphicRaycaster : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both do nothing here, whereas Unity recalculates the layout at once or before the next
        /// render.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
