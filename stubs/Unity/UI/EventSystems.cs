// Stand-in for Unity's API (ui), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract partial class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        public void RemoveAllListeners() => m_Calls.Clear();
        internal Delegate[] Calls() => m_Calls.ToArray();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void Invoke() { foreach (var c in Calls()) ((UnityAction)c)(); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in Calls()) ((UnityAction<T0>)c)(arg0); }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => m_Calls.Add(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in Calls()) ((UnityAction<T0, T1>)c)(arg0, arg1); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    /// <summary>
    /// Declares no method here; Unity's interface requires OnSubmit(BaseEventData).
    /// </summary>
    public interface ISubmitHandler : IEventSystemHandler { }

    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        /// <summary>
        /// Unlike Unity, enabling and disabling bump the shared UiRuntime.s_Gen counter, which the
        /// input module below compares to decide when to raycast again.
        /// </summary>
        protected virtual void OnEnable() => UiRuntime.s_Gen++;
        protected virtual void Start() { }
        protected virtual void OnDisable() => UiRuntime.s_Gen++;
        protected virtual void OnDestroy() { }
        protected internal virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class BaseEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        /// <summary>
        /// Only the object's name is printed; Unity's version also lists the module, distance,
        /// index, depth, positions, normal and sorting values.
        /// </summary>
        public override string ToString() => "Name: " + (gameObject != null ? gameObject.name : "null");
    }

    public abstract partial class BaseRaycaster : UIBehaviour { }
    public abstract partial class BaseInputModule : UIBehaviour { }

    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected; bool m_Selecting;

        public static EventSystem current
        {
            // The system enabled or set last wins here; Unity returns the earliest one still
            // enabled, and setting a system it does not know only logs an error, whereas this
            // setter adds it.
            get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; }
            set { if (value == null) return; s_Systems.Remove(value); s_Systems.Add(value); }
        }
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;
        public bool alreadySelecting => m_Selecting;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            m_Selecting = true;
            try
            {
                if (selected == m_Selected) return;
                if (m_Selected != null) ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                if (selected != null) ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_Selecting = false; }
        }

        // Whether the mouse is over a raycast target of the UI.
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// pointerId is ignored here and only the mouse position is tested; Unity asks the current
        /// input module about the pointer with that id, touches included.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            var mouse = Mouse.current;
            return mouse != null && Ui.PointerOverUi(mouse.position.ReadValue());
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(Ui.Raycast(eventData.position));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Remove(this); s_Systems.Add(this);
        }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }
        internal static void ClearSystems() => s_Systems.Clear();
    }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, e) => h.OnScroll((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        internal static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy) return list;
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    using UnityEngine.EventSystems;

    // Reads Mouse.current each frame: hover enter/exit, press/release/click per button, wheel to the scroll handler under the pointer.
    public partial class InputSystemUIInputModule : BaseInputModule
    {
        PointerEventData[] m_Buttons; GameObject m_Enter; readonly List<GameObject> m_Hovered = new List<GameObject>();
        Vector2 m_Last; bool m_HasLast; int m_RayGen = -1; RaycastResult m_Hit;

        /// <summary>
        /// Empty in this stub, which reads Mouse.current directly; Unity's version creates the
        /// default UI actions and binds them to the module.
        /// </summary>
        public void AssignDefaultActions() { }

        protected virtual void Update()
        {
            var es = GetComponent<EventSystem>();
            if (es == null || es != EventSystem.current) return;
            var mouse = Mouse.current;
            if (mouse == null) return;
            // Only the left and right buttons get pointer data, so the middle button and touch
            // send no events; Unity's module handles them too.
            m_Buttons ??= new[] { new PointerEventData(es) { button = PointerEventData.InputButton.Left }, new PointerEventData(es) { button = PointerEventData.InputButton.Right } };
            Vector2 pos = mouse.position.ReadValue();
            var delta = m_HasLast ? pos - m_Last : Vector2.zero; m_Last = pos; m_HasLast = true;
            bool pressed = mouse.leftButton.wasPressedThisFrame || mouse.leftButton.wasReleasedThisFrame || mouse.rightButton.wasPressedThisFrame || mouse.rightButton.wasReleasedThisFrame;
            Vector2 scroll = mouse.scroll.ReadValue();
            // a new raycast only when the pointer, a button, the wheel or the UI changed since the last one
            if (pressed || delta != Vector2.zero || scroll != Vector2.zero || m_RayGen != UiRuntime.s_Gen || m_Enter == null != (m_Hit.gameObject == null))
            {
                var hits = Ui.Raycast(pos);
                m_Hit = hits.Count > 0 ? hits[0] : new RaycastResult(); m_RayGen = UiRuntime.s_Gen;
            }
            var hit = m_Hit;
            var over = hit.gameObject;
            foreach (var d in m_Buttons) { d.position = pos; d.delta = delta; d.pointerCurrentRaycast = hit; d.scrollDelta = Vector2.zero; }
            Hover(m_Buttons[0], over);
            Press(es, m_Buttons[0], mouse.leftButton.wasPressedThisFrame, mouse.leftButton.wasReleasedThisFrame, over, hit);
            Press(es, m_Buttons[1], mouse.rightButton.wasPressedThisFrame, mouse.rightButton.wasReleasedThisFrame, over, hit);
            if (scroll != Vector2.zero && over != null)
            {
                m_Buttons[0].scrollDelta = scroll;
                ExecuteEvents.ExecuteHierarchy(over, m_Buttons[0], ExecuteEvents.scrollHandler);
            }
        }

        void Hover(PointerEventData data, GameObject enter)
        {
            if (m_Enter != null && m_Enter == enter) return;
            if (enter == null || m_Enter == null)
            {
                foreach (var h in m_Hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
                m_Hovered.Clear();
                m_Enter = null;
                if (enter == null) { data.pointerEnter = null; return; }
            }
            var common = Common(m_Enter, enter);
            if (m_Enter != null)
                for (var t = m_Enter.transform; t != null && t.gameObject != common; t = t.parent)
                { ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler); m_Hovered.Remove(t.gameObject); }
            m_Enter = enter; data.pointerEnter = enter;
            for (var t = enter.transform; t != null && t.gameObject != common; t = t.parent)
            { ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler); m_Hovered.Add(t.gameObject); }
        }
        static GameObject Common(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (var t = a.transform; t != null; t = t.parent) if (b.transform.IsChildOf(t)) return t.gameObject;
            return null;
        }

        /// <summary>
        /// clickCount is always 1 and no drag events are sent; Unity counts repeated clicks within
        /// a short interval and starts drags once the pointer moves past a threshold.
        /// </summary>
        void Press(EventSystem es, PointerEventData data, bool pressed, bool released, GameObject over, RaycastResult hit)
        {
            if (pressed)
            {
                data.eligibleForClick = true; data.pressPosition = data.position; data.pointerPressRaycast = hit; data.delta = Vector2.zero;
                if (data.button == PointerEventData.InputButton.Left && ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
                var press = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (press == null) press = click;
                data.clickCount = 1; data.clickTime = Time.unscaledTime;
                data.pointerPress = press; data.rawPointerPress = over; data.pointerClick = click;
            }
            if (released)
            {
                if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerClick != null && data.pointerClick == click && data.eligibleForClick) ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
                data.eligibleForClick = false; data.pointerPress = null; data.rawPointerPress = null; data.pointerClick = null;
            }
        }
    }
}
