// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;
        public Component() { m_gameObject = GameObject.s_constructing; }
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; EnabledChanged(); }
        }
        public bool isActiveAndEnabled => m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy;
        // Hook for subclasses of any area: called after `enabled` changed.
        internal virtual void EnabledChanged() { }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_live, m_startQueued;

        internal override void EnabledChanged()
        {
            if (!m_awoken || m_destroyed || !m_gameObject.activeInHierarchy) return;
            if (m_enabled) Wake();
            else if (m_live) { m_live = false; StandIn.Runtime.Send(this, "OnDisable"); }
        }
        // Awake (once), then OnEnable when enabled; queues Start.
        internal void Wake()
        {
            if (!m_awoken) { m_awoken = true; StandIn.Runtime.Send(this, "Awake"); }
            if (m_enabled && !m_live && !m_destroyed && m_gameObject.activeInHierarchy)
            {
                m_live = true;
                StandIn.Runtime.Send(this, "OnEnable");
                if (!m_started) StandIn.Runtime.QueueStart(this);
            }
        }
        internal void Sleep()
        {
            StopAllCoroutines();
            if (m_live) { m_live = false; StandIn.Runtime.Send(this, "OnDisable"); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            StandIn.Runtime.s_coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopAllCoroutines()
        {
            foreach (var c in StandIn.Runtime.s_coroutines.ToArray()) if (c.m_owner == this) c.Stop();
        }
    }

    public partial class YieldInstruction { }
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // Measured on Time.realtimeSinceStartup, which here advances 1/60 second per
                // frame, so the wait ends after a fixed number of frames, unlike Unity's
                // wall-clock wait.
                if (m_until < 0) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1; return false;
            }
        }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, EndOfFrame, Async, Routine }
        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_frame;
        object m_on;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }
        internal void Stop() { m_done = true; m_stack.Clear(); }

        internal void Step()
        {
            while (!m_done)
            {
                var top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Stop(); Debug.LogException(e); return; }
                if (m_done) return;
                if (!more) { m_stack.Pop(); if (m_stack.Count == 0) { m_done = true; return; } continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_frame = Time.frameCount + 1; m_on = y;
                switch (y)
                {
                    case WaitForEndOfFrame: m_wait = Wait.EndOfFrame; m_frame = StandIn.Runtime.s_inEndOfFrame ? Time.frameCount + 1 : Time.frameCount; break;
                    case AsyncOperation: m_wait = Wait.Async; break;
                    case Coroutine: m_wait = Wait.Routine; break;
                    default: m_wait = Wait.Frame; break;
                }
                return;
            }
        }

        internal bool Ready(bool endOfFrame)
        {
            if (m_done) return false;
            if (m_owner.m_destroyed) { Stop(); return false; }
            if (endOfFrame != (m_wait == Wait.EndOfFrame) || Time.frameCount < m_frame) return false;
            switch (m_wait)
            {
                case Wait.Async: return ((AsyncOperation)m_on).isDone;
                case Wait.Routine: return ((Coroutine)m_on).m_done;
                default: return true;
            }
        }
    }
}
