// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public partial class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; private set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}

namespace UnityEngine.StandIn
{
    public static partial class Runtime
    {
        public static event Action EarlyUpdate;
        public static event Action BeforeRender;
        public static event Action Reset;
        public static bool Quit;
        public static int ExitCode;

        internal static readonly List<Coroutine> s_coroutines = new();
        internal static bool s_inEndOfFrame, s_inFrame, s_starting;
        static readonly List<MonoBehaviour> s_startQueue = new(), s_updaters = new(), s_lateUpdaters = new(), s_all = new();
        static bool s_quitSent;

        // ---- messages
        sealed partial class Messages { public readonly Dictionary<string, MethodInfo> ByName = new(); }
        static readonly Dictionary<Type, Messages> s_messages = new();
        /// <summary>
        /// Only these eight messages are ever sent, unlike Unity, which also calls FixedUpdate,
        /// OnApplicationFocus, OnApplicationPause and others.
        /// </summary>
        static readonly string[] s_names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit" };
        static Messages For(Type type)
        {
            if (s_messages.TryGetValue(type, out var m)) return m;
            m = new Messages();
            foreach (var n in s_names)
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var mi = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(x => x.Name == n && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                    if (mi != null) { m.ByName[n] = mi; break; }
                }
            return s_messages[type] = m;
        }
        internal static bool Has(MonoBehaviour mb, string name) => For(mb.GetType()).ByName.ContainsKey(name);
        internal static void Send(MonoBehaviour mb, string name)
        {
            if (!For(mb.GetType()).ByName.TryGetValue(name, out var mi)) return;
            try
            {
                var r = mi.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any of these messages that returns an IEnumerator is run as a coroutine, unlike
                // Unity, where Start is the only one of them that may be a coroutine.
                if (r is IEnumerator e && !mb.m_destroyed) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e, mb); }
        }

        internal static void Register(MonoBehaviour mb)
        {
            s_all.Add(mb);
            if (Has(mb, "Update")) s_updaters.Add(mb);
            if (Has(mb, "LateUpdate")) s_lateUpdaters.Add(mb);
        }
        internal static void QueueStart(MonoBehaviour mb) { if (!mb.m_startQueued) { mb.m_startQueued = true; s_startQueue.Add(mb); } }

        // ---- start
        public static void Start(string scene)
        {
            if (s_inFrame) throw new InvalidOperationException("Runtime.Start inside a frame");
            s_starting = true;
            try
            {
                PlayerPrefs.Flush();
                foreach (var g in GameObject.s_live.Values.Where(g => g.transform.m_parent == null).OrderBy(g => g.m_id).ToList()) Object.DestroyNow(g);
                Object.ProcessPendingDestroy(true);
                GameObject.ResetStatics(); Object.ResetStatics();
                s_coroutines.Clear(); s_startQueue.Clear(); s_updaters.Clear(); s_lateUpdaters.Clear(); s_all.Clear();
                Quit = false; ExitCode = 0; s_quitSent = false;
                Time.ResetStatics(); Screen.ResetStatics(); Application.ResetStatics(); PlayerPrefs.ResetStatics();
                QualitySettings.ResetStatics(); SceneManagement.SceneManager.ResetStatics(); Resources.ResetStatics();
                Raise(Reset);

                var methods = InitializeMethods();
                foreach (var type in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                    Run(methods, type);
                SceneManagement.SceneManager.LoadScene(scene);
                Run(methods, RuntimeInitializeLoadType.AfterSceneLoad);
            }
            finally { s_starting = false; }
            Frame();
        }

        static void Run(List<(MethodInfo m, RuntimeInitializeLoadType t)> methods, RuntimeInitializeLoadType type)
        {
            foreach (var (m, t) in methods)
                if (t == type)
                    try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                    catch (Exception e) { Debug.LogException(e); }
        }

        static List<(MethodInfo, RuntimeInitializeLoadType)> InitializeMethods()
        {
            if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "Assembly-CSharp"))
            {
                try { Assembly.Load(new AssemblyName("Assembly-CSharp")); }
                catch
                {
                    var path = Path.Combine(AppContext.BaseDirectory, "Assembly-CSharp.dll");
                    if (File.Exists(path)) try { Assembly.LoadFrom(path); } catch { }
                }
            }
            var me = typeof(Object).Assembly.GetName().Name;
            var list = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || (a != typeof(Object).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == me))) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var at = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (at != null && m.GetParameters().Length == 0) list.Add((m, at.loadType));
                    }
                }
            }
            return list;
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList()) try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- frame
        public static void Frame()
        {
            if (s_inFrame) throw new InvalidOperationException("Runtime.Frame inside a frame");
            s_inFrame = true;
            try
            {
                Time.Step();
                SceneManagement.SceneManager.LoadPending();
                Raise(EarlyUpdate);
                RunStarts();
                for (int i = 0, n = s_updaters.Count; i < n; i++) { var mb = s_updaters[i]; if (mb.m_live && mb.m_started && !mb.m_destroyed) Send(mb, "Update"); }
                foreach (var c in s_coroutines.ToArray()) if (c.Ready(false)) c.Step();
                for (int i = 0, n = s_lateUpdaters.Count; i < n; i++) { var mb = s_lateUpdaters[i]; if (mb.m_live && mb.m_started && !mb.m_destroyed) Send(mb, "LateUpdate"); }
                Raise(BeforeRender);
                s_inEndOfFrame = true;
                try { foreach (var c in s_coroutines.ToArray()) if (c.Ready(true)) c.Step(); }
                finally { s_inEndOfFrame = false; }
                Object.ProcessPendingDestroy(false);
                s_coroutines.RemoveAll(c => c.m_done);
                s_updaters.RemoveAll(m => m.m_destroyed); s_lateUpdaters.RemoveAll(m => m.m_destroyed); s_all.RemoveAll(m => m.m_destroyed);
                if (Quit) SendQuit();
            }
            finally { s_inFrame = false; }
        }

        static void RunStarts()
        {
            var queue = s_startQueue.ToArray();
            s_startQueue.Clear();
            foreach (var mb in queue)
            {
                mb.m_startQueued = false;
                if (mb.m_started || mb.m_destroyed || !mb.m_live) continue;
                mb.m_started = true;
                Send(mb, "Start");
            }
        }

        internal static void SendQuit()
        {
            if (s_quitSent) return;
            s_quitSent = true;
            // Sends only OnApplicationQuit; unlike Unity, objects are not then disabled or
            // destroyed, so OnDisable and OnDestroy do not follow.
            foreach (var mb in s_all.ToArray()) if (!mb.m_destroyed && mb.m_awoken) Send(mb, "OnApplicationQuit");
            PlayerPrefs.Flush();
        }
    }
}
