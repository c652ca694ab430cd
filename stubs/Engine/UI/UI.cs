// Stand-in for the Unity engine's UnityEngine.UI (uGUI, no renderer and no layout engine): Graphic/Image/RawImage
// as data holders, Selectable/Button/Toggle/ToggleGroup/Slider with their events and pointer handling, layout
// components as empty types, LayoutRebuilder (nothing to rebuild) and GraphicRaycaster (rectangle hit test of the
// canvas' graphics).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // ------------------------------------------------------------------ graphics

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        /// <summary>True when this graphic takes a pointer at screen point sp (rectangle test, CanvasGroup rules).</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            Rect r;
            if (!UIHelpers.ScreenRect(transform, eventCamera, out r) || !r.Contains(sp)) return false;
            return UIHelpers.GroupsBlockRaycasts(transform);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    // ------------------------------------------------------------------ selectables

    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;
        // selection when the scene holds no EventSystem (stand-in helper)
        internal static Selectable s_SelectedWithoutSystem;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>interactable, and no CanvasGroup above says otherwise.</summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable && UIHelpers.GroupsInteractable(transform);
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null)
            {
                if (es.alreadySelecting) return;
                es.SetSelectedGameObject(gameObject);
                return;
            }
            // The engine's Select does nothing when there is no EventSystem; this stub instead
            // keeps one static selection, deselecting the previous Selectable and then calling
            // OnSelect on this one, both with null event data.
            if (s_SelectedWithoutSystem == this) return;
            var old = s_SelectedWithoutSystem;
            s_SelectedWithoutSystem = this;
            if (old != null) old.OnDeselect(null);
            OnSelect(null);
        }

        internal static void DeselectWithoutSystem()
        {
            var old = s_SelectedWithoutSystem;
            s_SelectedWithoutSystem = null;
            if (old != null) old.OnDeselect(null);
        }

        protected override void OnDisable()
        {
            if (s_SelectedWithoutSystem == this) s_SelectedWithoutSystem = null;
            base.OnDisable();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
        }

        /// <summary>
        /// Empty bodies: no pressed, highlighted or colour-tint transition state is kept, unlike
        /// the engine's Selectable, which updates its transition on these pointer events.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { if (m_OnClick == null) m_OnClick = new ButtonClickedEvent(); return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] Graphic m_Graphic;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { if (m_OnValueChanged == null) m_OnValueChanged = new ToggleEvent(); return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            // The engine fades the graphic's alpha (CrossFadeAlpha) rather than switching its
            // enabled flag as this stub does.
            if (m_Graphic != null) m_Graphic.enabled = m_IsOn;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        // toggles register themselves when enabled; entries of toggles now in another group (or destroyed) are dropped
        List<Toggle> Members()
        {
            m_Toggles.RemoveAll(t => t == null || t.group != this);
            return new List<Toggle>(m_Toggles);
        }

        /// <summary>
        /// The engine throws ArgumentException when the toggle is not registered in the group; this
        /// stub accepts any toggle and just switches the other members off.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in Members())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        public bool AnyTogglesOn() { return Members().Exists(t => t.isOn); }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { if (m_OnValueChanged == null) m_OnValueChanged = new SliderEvent(); return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>The fill part (a child "Fill" with an Image, as the engine's default slider has).</summary>
        public RectTransform fillRect
        {
            get { m_FillRect = Part(m_FillRect, "Fill"); return m_FillRect; }
            set { m_FillRect = value; }
        }

        /// <summary>The handle part (a child "Handle" with an Image, as the engine's default slider has).</summary>
        public RectTransform handleRect
        {
            get { m_HandleRect = Part(m_HandleRect, "Handle"); return m_HandleRect; }
            set { m_HandleRect = value; }
        }

        /// <summary>
        /// The engine's fillRect and handleRect getters return the assigned field as it is,
        /// possibly null; here reading them creates a missing child named Fill or Handle, and adds
        /// an Image when the part has no Graphic.
        /// </summary>
        RectTransform Part(RectTransform part, string name)
        {
            if (part == null)
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(transform, false);
                part = (RectTransform)go.transform;
            }
            if (part.GetComponent<Graphic>() == null) part.gameObject.AddComponent<Image>();
            return part;
        }

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        float ClampValue(float input)
        {
            float v = m_MinValue <= m_MaxValue ? Mathf.Clamp(input, m_MinValue, m_MaxValue) : Mathf.Clamp(input, m_MaxValue, m_MinValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            return v;
        }

        /// <summary>
        /// No visuals follow the value: the engine also moves the fill and handle anchors to match,
        /// which this stub never does.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    // ------------------------------------------------------------------ layout (no layout engine)

    public abstract class LayoutGroup : UIBehaviour { }

    /// <summary>
    /// These layout groups arrange nothing, and children keep the sizes and positions they are
    /// given, unlike the engine's groups.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    /// <summary>
    /// Resizes nothing, unlike the engine's fitter, which sizes its RectTransform to the preferred
    /// size of its content.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>No layout engine in the stand-in: sizes and positions stay as set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    // ------------------------------------------------------------------ raycaster

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas Canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera { get { return UIHelpers.CanvasCamera(Canvas); } }

        public override int sortOrderPriority
        {
            get
            {
                var c = Canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority;
            }
        }

        /// <summary>Hits every active, enabled raycast-target graphic of this canvas whose rectangle holds the pointer
        /// (graphics of nested canvases that have their own raycaster are left to it). Top-most (drawn last) first.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = Canvas;
            if (canvas == null || !canvas.enabled || !UIHelpers.CanvasesEnabled(transform)) return;
            UIHelpers.DriveRootCanvas(canvas.rootCanvas);
            var cam = eventCamera;
            var pos = eventData.position;
            var hits = new List<KeyValuePair<Graphic, int>>();
            int depth = 0;
            Collect(transform, canvas, cam, pos, hits, ref depth);
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                var g = hits[i].Key;
                var owner = UIHelpers.NearestCanvas(g.transform);
                // worldPosition is the graphic's transform position, not a point computed from the
                // pointer ray.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = 0f,
                    screenPosition = pos,
                    worldPosition = g.transform.position,
                    index = resultAppendList.Count,
                    depth = hits[i].Value,
                    sortingOrder = owner != null ? owner.sortingOrder : canvas.sortingOrder,
                });
            }
        }

        void Collect(Transform t, Canvas canvas, Camera cam, Vector2 pos, List<KeyValuePair<Graphic, int>> hits, ref int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (t != transform)
            {
                var nested = t.GetComponent<Canvas>();
                if (nested != null)
                {
                    if (!nested.enabled) return;
                    var r = t.GetComponent<GraphicRaycaster>();
                    if (r != null && r.IsActive()) return;
                }
            }
            foreach (var g in t.GetComponents<Graphic>())
            {
                depth++;
                if (g.raycastTarget && g.Raycast(pos, cam)) hits.Add(new KeyValuePair<Graphic, int>(g, depth));
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), canvas, cam, pos, hits, ref depth);
        }
    }
}
