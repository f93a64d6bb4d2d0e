// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Only a single required type can be given here, unlike Unity, whose RequireComponent also
        /// has constructors taking two or three types that fill m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public sealed partial class GameObject : Object
    {
        internal static readonly Dictionary<int, GameObject> s_live = new();
        [ThreadStatic] internal static GameObject s_constructing;
        internal readonly List<Component> m_components = new();
        internal bool m_activeSelf = true, m_dontDestroy, m_isAsset, m_dying;
        internal string m_tag = "Untagged";
        /// <summary>
        /// Any int is stored as the layer, unlike Unity, which logs an error and keeps the old
        /// layer when the value is outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform), true) { }
        public GameObject(string name, params Type[] components) : this(name, typeof(Transform), true)
        {
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        GameObject(string name, Type transformType, bool register)
        {
            m_name = name ?? "";
            m_components.Add(CreateComponent(transformType));
            s_live[m_id] = this;
        }
        internal static GameObject Quiet(string name, Type transformType) => new GameObject(name, transformType, true);

        public Transform transform => m_components.Count > 0 ? m_components[0] as Transform : null;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var g = this; g != null; g = g.transform?.m_parent?.m_gameObject) if (!g.m_activeSelf || g.m_destroyed) return false;
                return !m_isAsset;
            }
        }
        /// <summary>
        /// Any string is accepted as a tag and null becomes "Untagged", unlike Unity, which throws
        /// when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Activate(); else if (was && !now) Deactivate();
        }

        // Runs Awake/OnEnable down the tree when this object has just become active in the hierarchy.
        internal void Activate()
        {
            foreach (var c in m_components.ToArray())
            {
                if (!activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.m_destroyed) mb.Wake();
            }
            foreach (var child in transform.m_children.ToArray())
                if (activeInHierarchy && child.m_gameObject.m_activeSelf && !child.m_destroyed) child.m_gameObject.Activate();
        }
        internal void Deactivate()
        {
            foreach (var c in m_components.ToArray()) if (c is MonoBehaviour mb && !mb.m_destroyed) mb.Sleep();
            foreach (var child in transform.m_children.ToArray()) if (child.m_gameObject.m_activeSelf) child.m_gameObject.Deactivate();
        }

        internal Component CreateComponent(Type type)
        {
            var prev = s_constructing; s_constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); throw; }
            finally { s_constructing = prev; }
            c.m_gameObject = this;
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            { Debug.LogError("AddComponent: '" + componentType + "' is not a component type."); return null; }
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            var c = AddComponentQuiet(componentType);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponentQuiet(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            var c = CreateComponent(type);
            m_components.Add(c);
            if (c is MonoBehaviour mb) StandIn.Runtime.Register(mb);
            return c;
        }

        Transform ReplaceTransform(Type type)
        {
            var old = transform;
            if (type.IsInstanceOfType(old)) return old;
            var nw = (Transform)CreateComponent(type);
            nw.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = nw;
            nw.m_children.AddRange(old.m_children);
            foreach (var ch in nw.m_children) ch.m_parent = nw;
            old.m_children.Clear();
            nw.m_localPosition = old.m_localPosition; nw.m_localRotation = old.m_localRotation; nw.m_localScale = old.m_localScale;
            m_components[0] = nw;
            old.m_destroyed = true;
            return nw;
        }

        internal void RemoveComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb) { mb.Sleep(); if (mb.m_awoken) StandIn.Runtime.Send(mb, "OnDestroy"); }
            m_components.Remove(c);
            c.m_destroyed = true;
            Safe(c.Destroyed);
        }

        internal void DestroyTree()
        {
            if (m_destroyed || m_dying) return;
            if (activeInHierarchy) Deactivate();
            var all = new List<GameObject>();
            Collect(all);
            foreach (var g in all) g.m_dying = true;
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); if (mb.m_awoken && !mb.m_destroyed) StandIn.Runtime.Send(mb, "OnDestroy"); }
            transform.m_parent?.m_children.Remove(transform);
            foreach (var g in all)
            {
                foreach (var c in g.m_components.ToArray()) { if (c.m_destroyed) continue; c.m_destroyed = true; Safe(c.Destroyed); }
                g.m_destroyed = true; s_live.Remove(g.m_id); Safe(g.Destroyed);
            }
        }
        void Collect(List<GameObject> all)
        {
            all.Add(this);
            foreach (var ch in transform.m_children.ToArray()) ch.m_gameObject.Collect(all);
        }

        // ---- component queries
        public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T GetComponent<T>() { foreach (var c in m_components) if (c is T t) return t; return default; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Gather(l, includeInactive, null, true); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { var l = new List<Component>(); Gather(l, includeInactive, null, true, type); return l.FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Gather(l, includeInactive, null, false); return l.ToArray(); }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var g = this; g != null; g = g.transform.m_parent?.m_gameObject)
                if (includeInactive || g.activeInHierarchy) foreach (var c in g.m_components) if (c is T t) return t;
            return default;
        }
        // Unity searches the object it is asked on whatever its own and its parents' state; only inactive objects below it are left out.
        bool Gather<T>(List<T> into, bool includeInactive, bool? parentActive, bool first, Type type = null)
        {
            bool active = parentActive == null || parentActive.Value && m_activeSelf && !m_isAsset;
            if (!includeInactive && !active) return false;
            foreach (var c in m_components)
                if (type == null ? c is T : type.IsInstanceOfType(c)) { into.Add((T)(object)c); if (first) return true; }
            foreach (var ch in transform.m_children)
                if (ch.m_gameObject.Gather(into, includeInactive, active, first, type) && first) return true;
            return false;
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (var g in s_live.Values.OrderBy(g => g.m_id))
            {
                if (g.m_destroyed || !g.activeInHierarchy) continue;
                var t = g.transform; bool ok = true;
                for (int i = parts.Length - 1; i >= (rooted ? 1 : 0); i--)
                {
                    if (t == null || t.m_gameObject.m_name != parts[i]) { ok = false; break; }
                    t = t.m_parent;
                }
                if (ok && (!rooted || t == null)) return g;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            var mesh = Mesh.Primitive(type);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>();
            // Cube, Plane and Quad get a BoxCollider and Sphere, Capsule and Cylinder get a
            // MeshCollider here, unlike Unity, which gives Sphere a SphereCollider, Capsule and
            // Cylinder a CapsuleCollider, and Plane and Quad a MeshCollider.
            if (type == PrimitiveType.Cube || type == PrimitiveType.Plane || type == PrimitiveType.Quad)
            {
                var box = g.AddComponent<BoxCollider>();
                if (mesh != null) { var b = mesh.bounds; box.center = b.center; box.size = b.size; }
            }
            else g.AddComponent<MeshCollider>().sharedMesh = mesh;
            return g;
        }

        internal static new void ResetStatics() { s_live.Clear(); }
    }
}
