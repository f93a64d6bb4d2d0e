// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// Always true in this stub, unlike Unity, where it follows whether the player window has
        /// focus.
        /// </summary>
        public static bool isFocused => true;
        /// <summary>
        /// Fixed to LinuxPlayer whatever the host system is, unlike Unity, which reports the
        /// platform it actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string unityVersion => "6000.0.58f2";
        /// <summary>
        /// Only stored here: frames advance by a fixed 1/60 step per Runtime.Frame call, unlike
        /// Unity, where this setting caps the real frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        static string s_company, s_product;
        public static string companyName { get { Settings(); return s_company; } }
        public static string productName { get { Settings(); return s_product; } }
        static void Settings()
        {
            if (s_company != null) return;
            s_company = "DefaultCompany"; s_product = "DralaRo";
            var repo = Repo;
            var file = repo == null ? null : Path.Combine(repo, "standin.json");
            if (file == null || !File.Exists(file)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                if (doc.RootElement.TryGetProperty("companyName", out var c) && c.ValueKind == JsonValueKind.String) s_company = c.GetString();
                if (doc.RootElement.TryGetProperty("productName", out var p) && p.ValueKind == JsonValueKind.String) s_product = p.GetString();
            }
            catch (Exception e) { Console.Error.WriteLine("standin.json: " + e.Message); }
        }

        static string s_repo;
        // The folder that holds src/DralaRo.csproj, found from the binaries' folder, the current folder or (binaries built
        // elsewhere, e.g. --artifacts-path) the folder this file was compiled from.
        internal static string Repo
        {
            get
            {
                if (s_repo != null) return s_repo;
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), SourceFolder() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (File.Exists(Path.Combine(d.FullName, "src", "DralaRo.csproj"))) return s_repo = d.FullName;
                return null;
            }
        }
        static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file) ?? "";
        public static string dataPath => Path.Combine(Repo ?? Directory.GetCurrentDirectory(), "src", "Assets").Replace('\\', '/');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath
        {
            get
            {
                // When STANDIN_DATA is set and non-empty, it replaces the whole path; Unity has no
                // such override.
                var env = Environment.GetEnvironmentVariable("STANDIN_DATA");
                if (!string.IsNullOrEmpty(env)) return env;
                var home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".config", "unity3d", companyName, productName);
            }
        }

        public static void Quit() => Quit(0);
        /// <summary>
        /// Sets a flag and, outside a frame, sends OnApplicationQuit at once; unlike Unity, the
        /// process keeps running afterwards.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Runtime.Quit = true; Runtime.ExitCode = exitCode;
            if (!Runtime.s_inFrame) Runtime.SendQuit();
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h == null) return;
            foreach (LogCallback cb in h.GetInvocationList())
                try { cb(condition, stackTrace, type); } catch (Exception e) { Console.Error.WriteLine("logMessageReceived handler failed: " + e); }
        }
        internal static void ResetStatics() { logMessageReceived = null; targetFrameRate = -1; runInBackground = false; s_company = s_product = null; }
    }

    public static partial class Debug
    {
        /// <summary>
        /// Fixed false, unlike Unity, where development builds return true.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            var condition = exception.GetType().Name + ": " + exception.Message;
            var trace = exception.StackTrace ?? "";
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException) trace += "\nRethrow as " + inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace;
            Console.Error.WriteLine("[Exception] " + condition + "\n" + trace);
            Application.Log(condition, trace, LogType.Exception);
        }
        static void Write(LogType type, object message)
        {
            var text = message is null ? "Null" : message is Object o && o == null ? "null" : message.ToString();
            Console.Error.WriteLine("[" + type + "] " + text);
            Application.Log(text, Environment.StackTrace, type);
        }
    }

    public static partial class Time
    {
        internal const float Step60 = 1f / 60f;
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// Only stored: no FixedUpdate is ever sent in this stub, unlike Unity.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
        static double s_time, s_unscaled;
        internal static void Step()
        {
            frameCount++;
            // Each step adds exactly 1/60 second, whatever time really passed, unlike Unity, which
            // measures frame time; realtimeSinceStartup follows this simulated clock too.
            unscaledDeltaTime = Step60; deltaTime = Step60 * timeScale;
            s_unscaled += Step60; s_time += deltaTime;
            unscaledTime = (float)s_unscaled; time = (float)s_time;
        }
        internal static void ResetStatics()
        {
            frameCount = 0; time = unscaledTime = deltaTime = unscaledDeltaTime = 0; timeScale = 1; s_time = s_unscaled = 0; fixedDeltaTime = 0.02f;
        }
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1440;
        public static int height { get; private set; } = 900;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        /// <summary>
        /// Always 1920 x 1080, with a fixed list of three resolutions below, unlike Unity, which
        /// asks the display.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1440, height = 900 }, new Resolution { width = 1920, height = 1080 } };
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { Set(width, height); fullScreenMode = fullscreenMode; }
        public static void SetResolution(int width, int height, bool fullscreen) { Set(width, height); Screen.fullScreen = fullscreen; }
        internal static void Set(int w, int h) { width = Math.Max(1, w); height = Math.Max(1, h); }
        internal static void ResetStatics() { width = 1440; height = 900; fullScreenMode = FullScreenMode.Windowed; }
    }

    public static partial class SystemInfo
    {
        public static string graphicsDeviceName => "Null Device";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string processorType
        {
            get
            {
                try
                {
                    var line = File.Exists("/proc/cpuinfo") ? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name")) : null;
                    if (line != null) return line.Substring(line.IndexOf(':') + 1).Trim();
                }
                catch { }
                return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
    }

    public static partial class QualitySettings
    {
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_level = 5;
        public static int GetQualityLevel() => s_level;
        public static int vSyncCount { get; set; } = 1;
        public static Rendering.RenderPipelineAsset renderPipeline { get; set; }
        internal static void ResetStatics() { s_level = 5; vSyncCount = 1; renderPipeline = null; }
    }
}

namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
        /// <summary>
        /// Counts only the managed heap, unlike Unity, which reports memory allocated by the
        /// engine.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.Rendering
{
    // The game never names this enum; it only reads a value back through SystemInfo.graphicsDeviceType.
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
