// Engine stand-in: UnityEngine.UI. Controls keep their state and fire their events; nothing is drawn, and layout
// components only hold their settings.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }
    public interface ICanvasElement { }
    public interface ILayoutElement { }
    public interface ILayoutController { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        [SerializeField] protected Color m_Color = Color.white;
        [NonSerialized] UnityAction m_OnDirtyLayout, m_OnDirtyVertices, m_OnDirtyMaterial;

        public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// Callbacks fire even when the graphic is inactive, and nothing is queued for rebuild.
        /// Unity's dirty methods return early on an inactive graphic and mark it with the canvas
        /// update registry before calling back.
        /// </summary>
        public virtual void SetLayoutDirty() { if (m_OnDirtyLayout != null) m_OnDirtyLayout(); }
        public virtual void SetVerticesDirty() { if (m_OnDirtyVertices != null) m_OnDirtyVertices(); }
        public virtual void SetMaterialDirty() { if (m_OnDirtyMaterial != null) m_OnDirtyMaterial(); }
        public void RegisterDirtyLayoutCallback(UnityAction action) { m_OnDirtyLayout += action; }
        public void UnregisterDirtyLayoutCallback(UnityAction action) { m_OnDirtyLayout -= action; }
        public void RegisterDirtyVerticesCallback(UnityAction action) { m_OnDirtyVertices += action; }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { m_OnDirtyVertices -= action; }
        public void RegisterDirtyMaterialCallback(UnityAction action) { m_OnDirtyMaterial += action; }
        public void UnregisterDirtyMaterialCallback(UnityAction action) { m_OnDirtyMaterial -= action; }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;

        public virtual string text { get { return m_Text; } set { if (m_Text != (value ?? "")) { m_Text = value ?? ""; SetVerticesDirty(); SetLayoutDirty(); } } }
        /// <summary>
        /// Font and size setters only store the value. Unity's Text marks itself dirty on these
        /// changes, so no dirty callbacks fire here.
        /// </summary>
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;

        /// <summary>
        /// Only stores the flag. Unity's setter also updates the visual state and, on false,
        /// deselects the object if it is selected.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>(true))
            {
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }
        public override bool IsActive() { return base.IsActive(); }
        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnMove(AxisEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None) Select();
        }
        /// <summary>
        /// Pointer, select and move handlers do nothing here. Unity runs colour or sprite
        /// transitions and moves the selection between controls on navigation.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        protected override void OnEnable() { if (m_Group != null) m_Group.RegisterToggle(this); }
        protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }
        void Set(bool value, bool send)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) { m_IsOn = true; m_Group.NotifyToggleOn(this, send); }
            }
            if (send) onValueChanged.Invoke(m_IsOn);
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            // A toggle that was never registered is accepted here. Unity's ToggleGroup throws an
            // ArgumentException for a toggle that is not part of the group.
            foreach (Toggle t in m_Toggles.ToList())
                if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable, ICanvasElement
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] float m_Value, m_Size = 0.2f;
        [SerializeField] int m_NumberOfSteps;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();
        public float value
        {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set { float v = Mathf.Clamp01(value); if (m_Value == v) return; m_Value = v; m_OnValueChanged.Invoke(this.value); }
        }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual void Rebuild(CanvasUpdate executing) { }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, ICanvasElement
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] Vector2 m_Normalized = new Vector2(0, 1);

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        /// <summary>
        /// The position is stored on its own, and the content is never moved. Unity computes it
        /// from the content and viewport bounds and fires onValueChanged from LateUpdate, not from
        /// the setter. The drag and scroll handlers below are empty, so only code moves it.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get { return m_Normalized; }
            set
            {
                Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == m_Normalized) return;
                m_Normalized = v;
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.value = v.x;
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.value = v.y;
                m_OnValueChanged.Invoke(v);
            }
        }
        public float verticalNormalizedPosition { get { return m_Normalized.y; } set { normalizedPosition = new Vector2(m_Normalized.x, value); } }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
    }

    public class InputField : Selectable, IUpdateSelectedHandler, ISubmitHandler, IPointerClickHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] bool m_Focused, m_WasCanceled;
        [NonSerialized] int m_Caret;

        public string text
        {
            get { return m_Text; }
            set
            {
                // Assigned text is cut to the limit only. Unity's InputField also strips newlines
                // in single-line mode and runs onValidateInput or the character validation on it.
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (m_Text == v) return;
                m_Text = v;
                m_Caret = Mathf.Min(m_Caret, v.Length);
                if (m_TextComponent != null) m_TextComponent.text = v;
                m_OnValueChanged.Invoke(v);
            }
        }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public OnValidateInput onValidateInput { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get { return m_Focused; } }
        public bool wasCanceled { get { return m_WasCanceled; } }
        public int caretPosition { get { return m_Caret; } set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); } }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            // Focus is taken at once. Unity only requests activation here, so isFocused turns true
            // on a later update, and by default all the text is selected on focus.
            m_Focused = true;
            m_WasCanceled = false;
            m_Caret = m_Text.Length;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) Select();
        }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
        public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; }
        public override void OnSelect(BaseEventData eventData) { ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        protected override void OnDisable() { m_Focused = false; }

        /// <summary>Typing: while focused, the frame's Input.inputString is applied; Return ends the edit (submit),
        /// Escape cancels it.</summary>
        protected virtual void LateUpdate()
        {
            if (!m_Focused || readOnly) return;
            // The edited text is kept and onEndEdit still fires. Unity puts back the text from
            // before editing when an edit is cancelled with Escape.
            if (Input.GetKeyDown(KeyCode.Escape)) { m_WasCanceled = true; DeactivateInputField(); return; }
            // Only characters from Input.inputString are read. Unity processes key events, so
            // arrows, Delete, selection and clipboard shortcuts have no effect here.
            foreach (char ch in Input.inputString)
            {
                if (ch == '\b') { if (m_Caret > 0) { string t = m_Text.Remove(m_Caret - 1, 1); m_Caret--; text = t; } continue; }
                if ((ch == '\n' || ch == '\r') && lineType != LineType.MultiLineNewline)
                {
                    m_WasCanceled = false;
                    DeactivateInputField();
                    return;
                }
                char c = onValidateInput != null ? onValidateInput(m_Text, m_Caret, ch) : ch;
                if (c == 0 || (characterLimit > 0 && m_Text.Length >= characterLimit)) continue;
                string inserted = m_Text.Insert(m_Caret, c.ToString());
                m_Caret++;
                text = inserted;
            }
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData() { }
            public string text { get { return m_Text; } set { m_Text = value; } }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        void Set(int input, bool send)
        {
            if (m_Options.Count == 0) return;
            int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (send) m_OnValueChanged.Invoke(v);
        }
        public void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = m_Options.Count > 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
        /// <summary>
        /// No option list is ever built or shown, so a choice can only be made by setting value.
        /// </summary>
        public void Show() { }
        public void Hide() { }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class GraphicRaycaster : BaseRaycaster
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing, so sizes are not recalculated. Unity runs the layout controllers under the
        /// root at once, and ContentSizeFitter and the layout groups here are likewise inert.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
        public virtual void SetLayoutVertical() { }
    }
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
