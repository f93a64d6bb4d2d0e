/*
 * Samples unscaled frame times from the running StudyGame, grouped by phase, interior or exterior
 * world, modal or world HUD state and screen size, along with peak actor and building counts,
 * allocated memory and gen-0 collection count. Update fills the groups, and Write turns every
 * group collected so far into a percentile summary that overwrites one timestamped file.
 */
namespace DralaRo {
    using System.Collections.Generic; using System.IO; using System.Linq; using System.Text;
    using UnityEngine; using UnityEngine.Profiling; using System.Globalization;
/// Optional finite-run measurements. Enabled by a command-line switch or an already-existing diagnostic flag file;
/// it records natural player frames and writes the report on each phase change and before shutdown.
    public sealed class StudyDiagnostics : MonoBehaviour {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void OptionalStart() {
            if (Application.isEditor) return;
            bool requested = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "--performance-report") >= 0;
            if (!requested && !File.Exists(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Logs", "measure-performance.flag"))) return;
            new GameObject("Optional passive frame report").AddComponent<StudyDiagnostics>();
        }
        private sealed class Samples { public readonly List<float> milliseconds = new List<float>(); public int actors, buildings, collections; public long memory; }
        private readonly Dictionary<string, Samples> groups = new Dictionary<string, Samples>(); private StudyGame game; private string output; private float began; private int startingCollections; private StudyPhase? previousPhase;
        /// <summary>
        /// The three-second warm-up in Update is measured from here, and the collection baseline
        /// makes reported counts relative to this start.
        /// </summary>
        private void Awake() { output = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Logs", "performance-" + System.DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + ".txt"); began = Time.realtimeSinceStartup; startingCollections = System.GC.CollectionCount(0); }
        private void Update() {
            // The game is looked up each frame until it is found, and the frame that finds it
            // records nothing.
            if (game == null) game = FindAnyObjectByType<StudyGame>();
            else if (game.Hud == null || Time.realtimeSinceStartup - began < 3f) return;
            else {
                // A phase change rewrites the report and drops that frame, so each group holds
                // only frames of a settled phase.
                if (previousPhase.HasValue && previousPhase != game.Phase) { Write(); previousPhase = game.Phase; return; } previousPhase = game.Phase;
                // Example key: "<phase> / interior / modal / 1920x1080". A resize or an open
                // dialog starts a new group.
                string key = game.Phase + " / " + (game.World.Interior ? "interior" : "exterior") + " / " + (game.Hud.ModalOpen ? "modal" : "world") + " / " + Screen.width + "x" + Screen.height;
                if (!groups.TryGetValue(key, out Samples sample)) groups[key] = sample = new Samples();
                // Each group keeps at most 60000 frames, but later frames still raise the counts
                // below.
                if (sample.milliseconds.Count < 60000) sample.milliseconds.Add(Time.unscaledDeltaTime * 1000);
                sample.actors = Mathf.Max(sample.actors, game.World.ActorCount); sample.buildings = Mathf.Max(sample.buildings, game.Save.buildings.Count);
                // Memory is polled only on every 60th frame, so its peak can miss short spikes.
                // Collections are counted from the Awake baseline.
                if ((Time.frameCount % 60) == 0) { sample.memory = System.Math.Max(sample.memory, Profiler.GetTotalAllocatedMemoryLong()); sample.collections = System.GC.CollectionCount(0) - startingCollections; }
            }
        }
        private void Write() { try {
            var report = new StringBuilder(); report.AppendLine("Passive Windows Player frame observations. Normal inputs; not a human playtest. No GPU timer captured.");
            report.AppendLine($"Unity={Application.unityVersion}; CPU={SystemInfo.processorType}; GPU={SystemInfo.graphicsDeviceName}; RAM={SystemInfo.systemMemorySize}MB; quality={QualitySettings.names[QualitySettings.GetQualityLevel()]}; targetFPS={Application.targetFrameRate}; vsync={QualitySettings.vSyncCount}; graphics={SystemInfo.graphicsDeviceType}");
            // Percentiles read sorted index ceil((n-1)*h). With 100 frames, p95 reads index 95 and
            // p99 reads index 99, which is the maximum. Groups with no frames are skipped before P
            // is called.
            foreach (var row in groups) { Samples s = row.Value; float[] values = s.milliseconds.OrderBy(v => v).ToArray(); float P(float h) => values[Mathf.Clamp(Mathf.CeilToInt((values.Length - 1) * h), 0, values.Length - 1)]; if (values.Length == 0) continue; float mean = values.Average(); report.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: frames={1}, meanMs={2:F3}, meanFPS={3:F2}, p95Ms={4:F3}, p99Ms={5:F3}, maxMs={6:F3}, actors<={7}, facilities={8}, UnityAllocatedPeakMB={9:F1}, processGen0CollectionsSinceStart={10}", row.Key, values.Length, mean, 1000 / Mathf.Max(0.001f, mean), P(.95f), P(.99f), values[values.Length - 1], s.actors, s.buildings, s.memory / 1048576f, s.collections)); }
            // The Logs folder may not exist yet, so it is created before writing, and each call
            // replaces the whole file.
            Directory.CreateDirectory(Path.GetDirectoryName(output)); File.WriteAllText(output, report.ToString()); }
            catch (System.Exception error) { Debug.LogWarning("Optional performance report could not be written: " + error.Message); }
        }
        /// <summary>
        /// The final write keeps the frames of the last phase.
        /// </summary>
        private void OnApplicationQuit() { Write(); }
    }
}
