/*
 * Runs an end-to-end launch check inside a built player, and only when the player is started with
 * --isolated-launch-check. Boot creates a timestamped report folder and an isolated save folder
 * before the first scene loads. It then spawns a persistent runner and hooks the Unity log so that
 * every error or exception becomes a failure entry. Start steps the Check coroutine, which waits
 * for the title screen, forces the final window size, then checks game state, audio output and a
 * screenshot, and optionally runs the demo flow checks. Finish writes launch-check.txt once and
 * quits with exit code 0 on a clean pass and 1 otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace DralaRo
{
    /// <summary>
    /// Data-free proof for a frozen player: every Unity platform failure queues
    /// a nonzero exit, and the render path remains alive instead of becoming an
    /// empty process, stale executable window, or black frame sender.
    /// </summary>
    public sealed class StudyLaunchCheck : MonoBehaviour
    {
        /// <summary>
        /// Failure messages collected from the checks and from the log hook; any entry turns the
        /// final result into FAIL.
        /// </summary>
        readonly List<string> errors = new List<string>();
        string output;
        /// <summary>
        /// Set by the first Finish call, so the report is written and the exit code chosen only
        /// once.
        /// </summary>
        bool finished;

        /// <summary>
        /// Boot and the isolation check both call this, so they agree on the folder. With
        /// --factory-reset-check and a company name starting with the literal prefix, saves go to a
        /// FactoryResetSaves folder beside the report folder; otherwise they go to a Saves folder
        /// inside it.
        /// </summary>
        static string ExpectedSaveFolder(string reportFolder)
        {
            return System.Environment.GetCommandLineArgs().Contains("--factory-reset-check") &&
                Application.companyName.StartsWith("QAFr", System.StringComparison.Ordinal)
                ? Path.Combine(Path.GetDirectoryName(reportFolder), "FactoryResetSaves")
                : Path.Combine(reportFolder, "Saves");
        }

        /// <summary>Bootstrap is compiled into the shipping player; evidence dormant.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot()
        {
            // In the editor, or without the flag, nothing is created and the player runs as
            // normal.
            if (Application.isEditor || !System.Environment.GetCommandLineArgs().Contains("--isolated-launch-check")) return;
            string folder = Path.GetFullPath(Path.Combine(Application.dataPath, "..", "QA", "Launch-" +
                System.DateTime.UtcNow.ToString("yyyyMMdd-HHmmssfff")));
            Directory.CreateDirectory(folder);
            // The save folder is assigned before the first scene loads, then compared with
            // StudyStorage.RootFolder during Check.
            StudyStorage.OverrideFolder = ExpectedSaveFolder(folder);
            Directory.CreateDirectory(StudyStorage.OverrideFolder);
            var runner = new GameObject("Isolated release launch check");
            // DontDestroyOnLoad keeps the runner and its coroutine alive across scene loads during
            // the check.
            DontDestroyOnLoad(runner);
            var check = runner.AddComponent<StudyLaunchCheck>();
            // Start runs later than this method, so the report folder is set before Check writes
            // into it.
            check.output = folder;
            // Hooked this early so that errors logged during the first scene load are also
            // counted; Finish and OnDestroy unhook it.
            Application.logMessageReceived += check.Log;
            // Keep the player running even when its window is not focused.
            Application.runInBackground = true;
        }

        void Log(string message, string trace, LogType type)
        {
            // Warnings, asserts and plain logs are ignored; only errors and exceptions are
            // recorded.
            if (type == LogType.Error || type == LogType.Exception) errors.Add(type + ": " + message);
        }

        /// <summary>
        /// Runs Check as a manual stack of enumerators, so an exception thrown at any depth is
        /// caught here, recorded, and turned into a FAIL exit instead of silently stopping the
        /// coroutine.
        /// </summary>
        IEnumerator Start()
        {
            var steps = new Stack<IEnumerator>();
            steps.Push(Check());
            while (steps.Count > 0)
            {
                object step = null;
                bool advanced;
                try
                {
                    advanced = steps.Peek().MoveNext();
                    if (advanced) step = steps.Peek().Current;
                }
                catch (System.Exception exception)
                {
                    errors.Add("Launch check failed: " + exception.GetType().Name + ": " + exception.Message);
                    Finish(false, Time.frameCount);
                    yield break;
                }
                if (!advanced) { steps.Pop(); continue; }
                // Nested IEnumerators are stepped inline on the stack. CustomYieldInstruction is
                // also an IEnumerator, but it is handed to Unity so it waits the way Unity
                // intends; anything else, such as null or WaitForSecondsRealtime, is yielded to
                // Unity.
                if (step is IEnumerator nested && !(step is CustomYieldInstruction)) { steps.Push(nested); continue; }
                yield return step;
            }
        }

        IEnumerator Check()
        {
            // Tolerate OS scheduling without waiting for graphics artwork on a
            // high-latency CI renderer.
            float deadline = Time.realtimeSinceStartup + 45;
            StudyGame game;
            while (true)
            {
                game = FindAnyObjectByType<StudyGame>();
                // The title counts as ready only when the game object exists, reports Ready, and
                // no loading overlay operation is running.
                if (game != null && game.Ready && !StudyLoading.Active) break;
                if (Time.realtimeSinceStartup >= deadline)
                {
                    errors.Add("Title did not become ready in 45 seconds.");
                    Finish(false, Time.frameCount);
                    yield break;
                }
                yield return null;
            }

            // Unity builds can create source vertices before their CLI size has
            // taken effect. Change the actual operating-system window and give
            // both uGUI and the backbuffer two full frames before measuring or
            // capturing; both must represent the final 1920x1080 presentation.
            Screen.SetResolution(Screen.width == 1280 ? 1440 : 1280, 720, FullScreenMode.Windowed);
            // Toggling between 1440 and 1280 wide guarantees that the first request differs from
            // the current width. For example, a 1280-wide window becomes 1440x720, so the later
            // 1920x1080 request is a real change.
            yield return null;
            yield return null;
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            // Frames are counted from here: the final check needs more than two frames past this
            // point, and Finish reports the difference.
            int firstFrame = Time.frameCount;
            // Six real-time seconds let the resize settle regardless of time scale.
            yield return new WaitForSecondsRealtime(6);
            Canvas canvas = game.Hud.Canvas;
            File.WriteAllText(Path.Combine(output, "render-state.txt"), string.Format(
                "SplashFinished={0}; Focused={1}; CanvasEnabled={2}; CanvasActive={3}; " +
                "RenderMode={4}; Loading={5}; Frame={6}; Screen={7}x{8}\n",
                SplashScreen.isFinished, Application.isFocused, canvas.enabled,
                canvas.gameObject.activeInHierarchy, canvas.renderMode,
                StudyLoading.Active, Time.frameCount, Screen.width, Screen.height));
            // Finish on the title sequence skips its intro so the title screen can be checked at
            // once; the two frames that follow let it apply.
            StudyTitleSequence sequence = canvas.GetComponentInChildren<StudyTitleSequence>();
            if (sequence == null) errors.Add("Title sequence is missing.");
            else
            {
                if (sequence.background.texture == null) errors.Add("Title artwork is missing.");
                sequence.Finish();
            }
            yield return null;
            yield return null;
            if (game.Phase != StudyPhase.Title) errors.Add("Expected normal title screen.");
            // Require continued progress, not an exact three-frame delta.
            if (Time.frameCount <= firstFrame + 2) errors.Add("Rendering frames did not advance.");
            // Isolation must still point at the exact folder chosen in Boot, compared
            // case-insensitively.
            if (!StudyStorage.IsIsolated ||
                !string.Equals(StudyStorage.RootFolder, ExpectedSaveFolder(output),
                    System.StringComparison.OrdinalIgnoreCase))
                errors.Add("Save isolation was lost.");
            Button[] buttons = canvas.GetComponentsInChildren<Button>();
            // The new-game button must be interactable and active in the hierarchy, while the
            // credits check below only requires it to be interactable.
            if (!buttons.Any(b => b.name == "NewGame" && b.interactable && b.gameObject.activeInHierarchy))
                errors.Add("New game control is not available.");
            StudyAudio audio = StudyAudio.Current;
            if (audio == null || !audio.Ready || audio.PlayingMusic != "Title") errors.Add("Title audio did not start.");
            if (!buttons.Any(b => b.name == "TitleCredits" && b.interactable)) errors.Add("Audio credits control missing.");
            // Buffer of 1024 samples from channel 0 of the listener output, overwritten on each
            // read.
            float[] samples = new float[1024];
            AudioListener.GetOutputData(samples, 0);
            yield return new WaitForSecondsRealtime(0.2f);
            float audioPeak = 0;
            float until = Time.realtimeSinceStartup + 1;
            // Takes the peak absolute sample over about one real-time second of frames, after a
            // 0.2 second settle.
            while (Time.realtimeSinceStartup < until)
            {
                AudioListener.GetOutputData(samples, 0);
                foreach (float sample in samples) audioPeak = Mathf.Max(audioPeak, Mathf.Abs(sample));
                yield return null;
            }
            File.WriteAllText(Path.Combine(output, "audio.txt"), string.Format(
                "Ready={0}; cue={1}; sources={2}; BGM={3}; effects={4}; mixerPeak={5}; not human listening",
                audio?.Ready, audio?.PlayingMusic, audio?.GetComponentsInChildren<AudioSource>().Length,
                StudyAudio.BgmVolume, StudyAudio.EffectsVolume, audioPeak));
            // Silence fails only when BGM volume is above zero; a peak of 1 or more counts as
            // clipping regardless of volume.
            if (StudyAudio.BgmVolume > 0 && audioPeak < 0.00001f) errors.Add("Audio mixer is silent with BGM enabled.");
            if (audioPeak >= 1f) errors.Add("Audio mixer clipped.");
            // Captures at end of frame so the screenshot holds the fully rendered title.
            yield return new WaitForEndOfFrame();
            string shot = Path.Combine(output, "title.png");
            ScreenCapture.CaptureScreenshot(shot);
            // The native encoder may finish one or more frames after Unity
            // reports successful submission. Wait until the file ends with the
            // PNG end chunk before decoding it.
            float captureDeadline = Time.realtimeSinceStartup + 5;
            // Polls for up to five seconds. An IOException from reading a file that is still being
            // written is kept as the message to report if the wait times out.
            byte[] captureBytes = null;
            string captureWaitError = "";
            while (Time.realtimeSinceStartup < captureDeadline)
            {
                try
                {
                    if (File.Exists(shot))
                    {
                        byte[] candidate = File.ReadAllBytes(shot);
                        int end = candidate.Length;
                        // A complete PNG ends with a zero-length IEND chunk: four type bytes
                        // followed by a four-byte CRC, so the type sits 8 to 5 bytes from the end.
                        // At least 24 bytes are required before indexing.
                        if (end >= 24 && candidate[end - 8] == (byte)'I' && candidate[end - 7] == (byte)'E' &&
                            candidate[end - 6] == (byte)'N' && candidate[end - 5] == (byte)'D') captureBytes = candidate;
                    }
                }
                catch (IOException exception) { captureWaitError = exception.Message; }
                if (captureBytes != null) break;
                yield return null;
            }
            try
            {
                // The texture starts at 2x2; LoadImage resizes it to the decoded image.
                Texture2D capture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                try
                {
                    if (captureBytes == null)
                        throw new IOException("Screenshot write did not finish: " + captureWaitError);
                    if (!capture.LoadImage(captureBytes))
                        throw new InvalidDataException("Screenshot could not be decoded.");
                    Color32[] pixels = capture.GetPixels32();
                    int nonBlack = 0;
                    int distinct = 0;
                    Color32 first = pixels[pixels.Length / 2];
                    // Every 127th pixel is sampled, which gives 16,328 samples for a 1920x1080
                    // capture. A sample counts as non-black if r+g+b exceeds 45, and as distinct
                    // if its summed channel difference from the centre pixel exceeds 45.
                    for (int i = 0; i < pixels.Length; i += 127)
                    {
                        Color32 p = pixels[i];
                        if (p.r + p.g + p.b > 45) nonBlack++;
                        if (Mathf.Abs(p.r - first.r) + Mathf.Abs(p.g - first.g) +
                            Mathf.Abs(p.b - first.b) > 45) distinct++;
                    }
                    // At least 100 of each are needed, which rejects black frames and
                    // single-colour fills.
                    if (nonBlack < 100 || distinct < 100)
                        errors.Add("Title screenshot is blank or a flat fill; rendering is not verified.");
                }
                finally
                {
                    // Destroyed in finally so the texture is released even when decoding throws.
                    Destroy(capture);
                }
            }
            catch (System.Exception exception) { errors.Add("Title capture failed: " + exception.Message); }
            if (System.Environment.GetCommandLineArgs().Contains("--demo-flow-check"))
                yield return StudyDemoPlayerChecks.Run(game, output, error => errors.Add(error));
            // Passes only when neither the checks nor the log hook recorded an entry.
            Finish(errors.Count == 0, Time.frameCount - firstFrame);
        }

        void Finish(bool pass, int frames)
        {
            // Later calls return immediately, so the first result is the one reported.
            if (finished) return;
            finished = true;
            File.WriteAllText(Path.Combine(output, "launch-check.txt"),
                (pass ? "PASS" : "FAIL") +
                " release player title/frames.\nDevelopment=" + Debug.isDebugBuild +
                "; Unity=" + Application.unityVersion + "; Screen=" + Screen.width + "x" +
                Screen.height + "; frames=" + frames + "\nSaveRoot=" + StudyStorage.RootFolder +
                "\nExplicit title-skip API for hidden/unfocused automation; not a natural intro or OS input/human play check. Normal user saves are not accessed or imported.\n" +
                string.Join("\n", errors));
            Application.logMessageReceived -= Log;
            // The exit code is 0 for PASS and 1 for FAIL, so a calling script can read the result.
            Application.Quit(pass ? 0 : 1);
        }

        void OnDestroy()
        {
            // Unhooks in case the runner is destroyed before Finish runs.
            Application.logMessageReceived -= Log;
        }
    }
}
