// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public partial class Object
    {
        static int s_nextId;
        internal int m_id = ++s_nextId;
        internal string m_name = "";
        internal bool m_destroyed;
        public HideFlags hideFlags { get; set; }

        public string name
        {
            get => this is Component c && c.m_gameObject is not null ? c.m_gameObject.m_name : m_name;
            set { if (this is Component c && c.m_gameObject is not null) c.m_gameObject.m_name = value ?? ""; else m_name = value ?? ""; }
        }
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && m_destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        // Hook for other areas: called once when the object is really destroyed.
        internal virtual void Destroyed() { }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = x is null || x.m_destroyed, yn = y is null || y.m_destroyed;
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => exists != null;

        // ---- destruction
        internal static readonly List<(Object obj, float at)> s_pendingDestroy = new();
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj.m_destroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            s_pendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
        }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, so anything, assets included, is
        /// destroyed at once. Unity instead refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => DestroyNow(obj);
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            switch (obj)
            {
                case GameObject g: g.DestroyTree(); break;
                case Transform: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: c.m_gameObject?.RemoveComponent(c); break;
                default: obj.m_destroyed = true; Safe(obj.Destroyed); break;
            }
        }
        internal static void ProcessPendingDestroy(bool all)
        {
            for (int guard = 0; guard < 100 && s_pendingDestroy.Count > 0; guard++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_pendingDestroy.Count; i++)
                    if (all || s_pendingDestroy[i].at <= Time.time) { due.Add(s_pendingDestroy[i].obj); s_pendingDestroy.RemoveAt(i--); }
                if (due.Count == 0) break;
                foreach (var o in due) DestroyNow(o);
            }
        }
        internal static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g is null) return;
            g.transform.root.gameObject.m_dontDestroy = true;
        }

        // ---- finding
        public static T FindAnyObjectByType<T>() where T : Object => Find(typeof(T), false).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>() where T : Object => Find(typeof(T), false).OfType<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Sorted(Find(typeof(T), false).OfType<T>(), sortMode);
        public static Object FindAnyObjectByType(Type type) => Find(type, false).FirstOrDefault();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => Sorted(Find(type, false), sortMode);
        static T[] Sorted<T>(IEnumerable<T> items, FindObjectsSortMode mode) where T : Object => mode == FindObjectsSortMode.InstanceID ? items.OrderBy(o => o.m_id).ToArray() : items.ToArray();
        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var g in GameObject.s_live.Values)
            {
                if (g.m_destroyed || (g.hideFlags & HideFlags.DontSave) == HideFlags.DontSave || !(includeInactive || g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (var c in g.m_components.ToArray()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- instantiation
        public static Object Instantiate(Object original) => Clone(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Placed(Clone(original, null, false), position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Placed(Clone(original, parent, true), position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Placed(Clone(original, null, false), position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Placed(Clone(original, parent, true), position, rotation);

        static Object Placed(Object o, Vector3 position, Quaternion rotation)
        {
            var t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            t?.SetPositionAndRotation(position, rotation);
            return o;
        }

        /// <summary>
        /// When the original is neither a GameObject nor a Component, this stub makes a memberwise
        /// copy. It then gives each top-level array, List, Dictionary or HashSet field a new
        /// collection holding the same elements, so nested objects stay shared and non-serialized
        /// fields are copied too. Unity copies such objects through serialization instead.
        /// </summary>
        static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original is null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.m_id = ++s_nextId; copy.m_destroyed = false; copy.m_name = original.m_name + "(Clone)";
                for (var t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.FieldType.IsValueType && f.GetValue(copy) is object v && CopyCollection(v, x => x) is object c) f.SetValue(copy, c);
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Build(src, map);
            foreach (var pair in map) if (pair.Key is Component a && pair.Value is Component b) CopyFields(a, b, map);
            root.m_name = src.m_name + "(Clone)";
            var rt = root.transform; var st = src.transform;
            rt.m_localScale = st.m_localScale;
            if (parent != null) { rt.SetParentQuiet(parent); if (worldStays) { rt.position = st.position; rt.rotation = st.rotation; } else { rt.m_localPosition = st.m_localPosition; rt.m_localRotation = st.m_localRotation; } }
            else { rt.m_localPosition = st.position; rt.m_localRotation = st.rotation; }
            root.m_isAsset = false;
            if (root.activeInHierarchy) root.Activate();
            return map[original];
        }

        static GameObject Build(GameObject s, Dictionary<Object, Object> map)
        {
            var d = GameObject.Quiet(s.m_name, s.transform.GetType());
            d.m_activeSelf = s.m_activeSelf; d.layer = s.layer; d.m_tag = s.m_tag; d.hideFlags = s.hideFlags;
            map[s] = d; map[s.transform] = d.transform;
            var dt = d.transform; var st = s.transform;
            dt.m_localPosition = st.m_localPosition; dt.m_localRotation = st.m_localRotation; dt.m_localScale = st.m_localScale;
            foreach (var c in s.m_components.Skip(1).ToArray()) if (!c.m_destroyed) map[c] = d.AddComponentQuiet(c.GetType());
            foreach (var child in st.m_children.ToArray())
            {
                var dc = Build(child.gameObject, map);
                dc.transform.SetParentQuiet(dt);
            }
            return d;
        }

        static readonly Type[] s_baseTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static void CopyFields(Component a, Component b, Dictionary<Object, Object> map)
        {
            if (a is Behaviour ba && b is Behaviour bb) bb.m_enabled = ba.m_enabled;
            for (var t = a.GetType(); t != null && Array.IndexOf(s_baseTypes, t) < 0; t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !(JsonUtility.Serialized(f) && JsonUtility.Supported(f.FieldType, true))) continue;
                    object v = f.GetValue(a);
                    if (CopyValue(v, map, engine, 0, out object r)) f.SetValue(b, r);
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out var r) ? r : v;

        static bool CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth, out object r)
        {
            r = null;
            if (v is null || v is string || v.GetType().IsValueType) { r = v; return true; }
            if (v is Object) { r = Remap(v, map); return true; }
            var coll = CopyCollection(v, x => CopyValue(x, map, engine, depth + 1, out var y) ? y : engine ? x : null);
            if (coll != null) { r = coll; return true; }
            if (engine || depth > 10 || !JsonUtility.IsSerializableType(v.GetType())) return false;
            var copy = JsonUtility.NewInstance(v.GetType());
            foreach (var f in JsonUtility.SerializedFields(v.GetType()))
                if (CopyValue(f.GetValue(v), map, false, depth + 1, out var fv)) f.SetValue(copy, fv);
            r = copy; return true;
        }

        internal static object CopyCollection(object v, Func<object, object> element)
        {
            var type = v.GetType();
            if (v is Array arr && type.GetArrayRank() == 1)
            {
                var a = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) a.SetValue(element(arr.GetValue(i)), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v; var l = (IList)Activator.CreateInstance(type, src.Count);
                foreach (var x in src) l.Add(element(x));
                return l;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return Activator.CreateInstance(type, v);
            return null;
        }

        internal static Object NewPlaceholder(Type type, string name)
        {
            Object o;
            if (type == typeof(GameObject)) { var g = GameObject.Quiet(name, typeof(Transform)); g.m_isAsset = true; GameObject.s_live.Remove(g.m_id); return g; }
            try { o = (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(type); o.m_id = ++s_nextId; o.m_name = ""; }
            o.name = name;
            return o;
        }

        internal static void ResetStatics() { s_pendingDestroy.Clear(); }
    }
}
