// Engine stand-in: UnityEngine.EventSystems. The EventSystem raycasts the live RectTransforms whose world rect holds
// the pointer (topmost first; a CanvasGroup with blocksRaycasts off lets the pointer through) and, each frame, turns
// the stand-in's Input pointer into pointer down/up/click/enter/exit and drag events, as the standalone input module does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public abstract class AbstractEventData
    {
        /// <summary>
        /// Empty in this stub, which keeps no used flag; Unity's Reset clears the used flag that
        /// Use sets.
        /// </summary>
        public virtual void Reset() { }
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub; Unity's BaseEventData keeps it and
        /// reaches currentInputModule and selectedObject through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { hovered = new List<GameObject>(); }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered;
        public bool eligibleForClick { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public virtual int sortOrderPriority { get { return int.MinValue; } }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;
        PointerEventData m_Pointer;
        /// <summary>
        /// Fixed in this stub; Unity reads the threshold from the EventSystem's pixelDragThreshold,
        /// which defaults to 10 pixels and can be changed.
        /// </summary>
        const float DragThreshold = 10f;

        public static EventSystem current
        {
            get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set { if (value != null) { s_Systems.Remove(value); s_Systems.Insert(0, value); } }
        }
        protected override void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }
        public bool alreadySelecting { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call while a selection change is running returns silently here, where Unity
            // logs an error before returning.
            if (alreadySelecting || selected == m_Selected) return;
            alreadySelecting = true;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
            m_Selected = selected;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        /// <summary>Every live RectTransform under the pointer, topmost (last drawn) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unity asks each active raycaster and, for UI, hits only Graphics with raycastTarget
            // set, sorted by canvas and depth; this stub needs no raycaster, canvas, camera or
            // Graphic and counts any RectTransform whose corners enclose the position.
            raycastResults.Clear();
            Vector3[] corners = new Vector3[4];
            List<GameObject> drawOrder = new List<GameObject>();
            foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null))
                Collect(root, drawOrder);
            for (int i = drawOrder.Count - 1; i >= 0; i--)
            {
                RectTransform rt = (RectTransform)drawOrder[i].transform;
                rt.GetWorldCorners(corners);
                Vector2 p = eventData.position;
                float minX = Mathf.Min(corners[0].x, corners[2].x), maxX = Mathf.Max(corners[0].x, corners[2].x);
                float minY = Mathf.Min(corners[0].y, corners[2].y), maxY = Mathf.Max(corners[0].y, corners[2].y);
                if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY) continue;
                raycastResults.Add(new RaycastResult { gameObject = drawOrder[i] });
            }
        }

        static void Collect(GameObject go, List<GameObject> order)
        {
            if (!go.m_Live) return;
            CanvasGroup group = go.GetComponents<CanvasGroup>().FirstOrDefault();
            if (group != null && !group.blocksRaycasts) return;
            if (go.transform is RectTransform) order.Add(go);
            foreach (Transform child in go.transform.m_Children.ToList()) Collect(child.gameObject, order);
        }

        GameObject TopHit(Vector2 position)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        /// <summary>The input module's work: pointer events from the stand-in's Input.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            if (m_Pointer == null) m_Pointer = new PointerEventData(this);
            PointerEventData p = m_Pointer;
            Vector2 pos = Input.mousePosition;
            p.delta = pos - p.position;
            p.position = pos;
            GameObject hit = TopHit(pos);
            UpdateHover(p, hit);
            // Only the left button is read in this stub; Unity's standalone module also sends
            // these events for the right and middle buttons.
            if (Input.GetMouseButtonDown(0))
            {
                p.Reset();
                p.eligibleForClick = true;
                p.pressPosition = pos;
                GameObject press = ExecuteEvents.ExecuteHierarchy(hit, p, ExecuteEvents.pointerDownHandler)
                                   ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                p.pointerPress = press;
                p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
                if (p.pointerDrag != null) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.initializePotentialDrag);
                // The selection changes only when the hit has a select handler, so a press on
                // empty space keeps it; Unity's module sets the selection to null when the press
                // lands on anything whose select handler differs from the current selection,
                // including nothing.
                if (hit != null && ExecuteEvents.GetEventHandler<ISelectHandler>(hit) != null) SetSelectedGameObject(ExecuteEvents.GetEventHandler<ISelectHandler>(hit), p);
            }
            if (Input.GetMouseButton(0) && p.pointerDrag != null)
            {
                if (!p.dragging && (pos - p.pressPosition).sqrMagnitude >= DragThreshold * DragThreshold)
                {
                    ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
                    p.dragging = true;
                }
                if (p.dragging && p.delta.sqrMagnitude > 0f) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                if (p.pointerPress != null && p.pointerPress == clickHandler && p.eligibleForClick)
                {
                    ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
                }
                else if (p.pointerDrag != null && p.dragging)
                    ExecuteEvents.ExecuteHierarchy(hit, p, ExecuteEvents.dropHandler);
                if (p.pointerDrag != null && p.dragging) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
                p.eligibleForClick = false;
                p.pointerPress = null;
                p.pointerDrag = null;
                p.dragging = false;
            }
            Vector2 scroll = Input.mouseScrollDelta;
            if (scroll.sqrMagnitude > 0f)
            {
                // The event data has no scroll amount in this stub, so OnScroll cannot read one;
                // Unity sets scrollDelta on it before sending.
                ExecuteEvents.ExecuteHierarchy(hit, p, ExecuteEvents.scrollHandler);
            }
            if (m_Selected != null) ExecuteEvents.Execute(m_Selected, new BaseEventData(this), ExecuteEvents.updateSelectedHandler);
        }

        void UpdateHover(PointerEventData p, GameObject hit)
        {
            HashSet<GameObject> now = new HashSet<GameObject>();
            for (Transform t = hit == null ? null : hit.transform; t != null; t = t.parent) now.Add(t.gameObject);
            foreach (GameObject left in p.hovered.Where(g => !now.Contains(g)).ToList())
            {
                ExecuteEvents.Execute(left, p, ExecuteEvents.pointerExitHandler);
                p.hovered.Remove(left);
            }
            foreach (GameObject entered in now.Where(g => !p.hovered.Contains(g)).Reverse().ToList())
            {
                ExecuteEvents.Execute(entered, p, ExecuteEvents.pointerEnterHandler);
                p.hovered.Add(entered);
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Event data of the wrong type reaches the handler as null here, whereas Unity's
        /// ExecuteEvents throws an ArgumentException.
        /// </summary>
        static T Cast<T>(BaseEventData data) where T : BaseEventData { return data as T; }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return (h, d) => h.OnPointerEnter(Cast<PointerEventData>(d)); } }
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return (h, d) => h.OnPointerExit(Cast<PointerEventData>(d)); } }
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown(Cast<PointerEventData>(d)); } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, d) => h.OnPointerUp(Cast<PointerEventData>(d)); } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick(Cast<PointerEventData>(d)); } }
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get { return (h, d) => h.OnInitializePotentialDrag(Cast<PointerEventData>(d)); } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, d) => h.OnBeginDrag(Cast<PointerEventData>(d)); } }
        public static EventFunction<IDragHandler> dragHandler { get { return (h, d) => h.OnDrag(Cast<PointerEventData>(d)); } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, d) => h.OnEndDrag(Cast<PointerEventData>(d)); } }
        public static EventFunction<IDropHandler> dropHandler { get { return (h, d) => h.OnDrop(Cast<PointerEventData>(d)); } }
        public static EventFunction<IScrollHandler> scrollHandler { get { return (h, d) => h.OnScroll(Cast<PointerEventData>(d)); } }
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get { return (h, d) => h.OnUpdateSelected(d); } }
        public static EventFunction<ISelectHandler> selectHandler { get { return (h, d) => h.OnSelect(d); } }
        public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, d) => h.OnDeselect(d); } }

        static IEnumerable<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return Enumerable.Empty<T>();
            return target.GetComponents<Component>().OfType<T>().Where(h => !(h is Behaviour) || ((Behaviour)(object)h).isActiveAndEnabled).ToList();
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            bool handled = false;
            foreach (T h in Handlers<T>(target))
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
                handled = true;
            }
            return handled;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Any(); }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
