// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        public bool isDone => m_done;
        internal void Complete() { m_done = true; }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset => m_asset;
    }

    public partial class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes ?? Array.Empty<byte>(); }
        public string text
        {
            get
            {
                var b = m_bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public static partial class Resources
    {
        static readonly string[] s_text = { ".txt", ".json", ".bytes", ".csv", ".xml", ".yaml", ".html", ".htm", ".fnt", ".md" };
        static readonly string[] s_image = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".exr", ".tif", ".tiff", ".bmp" };

        // The Resources folders under src/, found once: walking all of src/ for every load is slow.
        static string[] s_roots;
        static IEnumerable<string> Roots()
        {
            if (s_roots != null) return s_roots;
            var src = Path.GetDirectoryName(Application.dataPath);
            if (!Directory.Exists(src)) return s_roots = Array.Empty<string>();
            return s_roots = Directory.EnumerateDirectories(src, "Resources", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal).ToArray();
        }

        static IEnumerable<string> Candidates(string path)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            if (path.Length == 0) yield break;
            var dir = Path.GetDirectoryName(path) ?? ""; var file = Path.GetFileName(path);
            foreach (var root in Roots())
            {
                var folder = Path.Combine(root, dir);
                if (!Directory.Exists(folder)) continue;
                foreach (var f in Directory.EnumerateFiles(folder, file + ".*").OrderBy(f => f, StringComparer.Ordinal))
                    if (Path.GetFileNameWithoutExtension(f) == file && !f.EndsWith(".meta")) yield return f;
            }
        }

        static bool Fits(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (type == typeof(TextAsset)) return s_text.Contains(ext);
            if (typeof(Texture).IsAssignableFrom(type)) return s_image.Contains(ext);
            if (type == typeof(Object)) return true;
            return !s_text.Contains(ext) && !s_image.Contains(ext);
        }

        static Object LoadFile(string file, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            var ext = Path.GetExtension(file).ToLowerInvariant();
            // Only text and image extensions are ever read from disk.
            if (s_text.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (s_image.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D)))
            {
                var tex = new Texture2D(2, 2);
                ImageConversion.LoadImage(tex, File.ReadAllBytes(file));
                tex.name = name;
                return tex;
            }
            // Other files are never read. A concrete type gets a new empty instance named after
            // the file, and Object or an abstract type gets null. Unity instead returns the
            // imported asset.
            if (type == typeof(Object) || type.IsAbstract) return null;
            return Object.NewPlaceholder(type, name);
        }

        // Unity hands out one object per asset: loading it again gives the same object until it is destroyed.
        static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();
        static Object Loaded(string file, Type type) => s_loaded.TryGetValue((file, type), out var o) && o != null ? o : s_loaded[(file, type)] = LoadFile(file, type);
        internal static void ResetStatics() => s_loaded.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            var file = Candidates(path).FirstOrDefault(f => Fits(f, type));
            return file == null ? null : Loaded(file, type);
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// In this stub the asset is loaded synchronously and the request is already done when
        /// returned. Unity's request completes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_asset = Load(path, type) };
            r.Complete();
            return r;
        }
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        /// <summary>
        /// This stub never checks whether the path names a built-in resource. It returns a new
        /// empty object of the type on every call, while Unity errors on unknown names.
        /// </summary>
        public static Object GetBuiltinResource(Type type, string path) => Object.NewPlaceholder(type, Path.GetFileNameWithoutExtension(path));
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public partial struct Scene
    {
        internal string m_name;
        public string name => m_name;
        public override string ToString() => m_name;
    }

    public static partial class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        static string s_pending;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored here: every load destroys the current roots as Single does, and
        /// sceneLoaded always reports Single. Unity's Additive keeps the loaded scenes.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Runtime.s_starting) Load(sceneName);
            else s_pending = sceneName;
        }

        internal static void LoadPending()
        {
            if (s_pending == null) return;
            var name = s_pending;
            s_pending = null;
            Load(name);
        }

        static void Load(string name)
        {
            foreach (var g in GameObject.s_live.Values.Where(g => g.transform.m_parent == null && !g.m_dontDestroy && (g.hideFlags & HideFlags.DontSave) != HideFlags.DontSave).OrderBy(g => g.m_id).ToList())
                Object.DestroyNow(g);
            var h = sceneLoaded;
            if (h != null)
                foreach (Action<Scene, LoadSceneMode> cb in h.GetInvocationList())
                    try { cb(new Scene { m_name = name }, LoadSceneMode.Single); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetStatics() { sceneLoaded = null; s_pending = null; }
    }
}
