// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoTimeUpdateMode { DSPTime = 0, GameTime = 1, UnscaledGameTime = 2 }

    public sealed partial class VideoClip : Object
    {
        public VideoClip() { }
        public double length => frameRate > 0 ? frameCount / frameRate : 0;
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; } = 30;
    }

    // No decoding: Prepare completes on the next frame, playing advances `time` with the game clock,
    // and the end of a clip with a length raises loopPointReached.
    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted, loopPointReached, started;
        public event ErrorEventHandler errorReceived;

        static readonly List<VideoPlayer> players = new List<VideoPlayer>();
        bool preparing, prepared, playing, paused, wantsPlay;
        double clock, last;

        public VideoPlayer() { players.Add(this); }
        internal static void ResetAll() => players.Clear();

        public VideoSource source { get; set; }
        public VideoClip clip { get => clipValue; set { clipValue = value; Unprepare(); } }
        VideoClip clipValue;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
        public RenderTexture targetTexture { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;
        public VideoTimeUpdateMode timeUpdateMode { get; set; } = VideoTimeUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;

        public bool isPrepared => prepared;
        public bool isPlaying => playing && !paused;
        public double length => source == VideoSource.VideoClip && clipValue != null ? clipValue.length : 0;
        public double frameRate => source == VideoSource.VideoClip && clipValue != null ? (float)clipValue.frameRate : 0f;
        public double time { get => clock; set => clock = System.Math.Max(0, value); }
        public long frame { get => prepared ? (long)(clock * (frameRate > 0 ? frameRate : 30)) : -1; set => clock = frameRate > 0 ? value / frameRate : 0; }

        void Unprepare() { preparing = prepared = playing = paused = wantsPlay = false; clock = 0; }
        /// <summary>
        /// A URL source never counts as a source here, so preparing it raises errorReceived; Unity
        /// plays from the player's url.
        /// </summary>
        bool HasSource => source == VideoSource.VideoClip && clipValue != null;

        public void Prepare() { if (!prepared) preparing = true; }
        public void Play()
        {
            if (!prepared) { preparing = true; wantsPlay = true; return; }
            if (!playing) started?.Invoke(this);
            playing = true; paused = false; last = Now;
        }
        public void Pause() { if (!prepared) { Prepare(); wantsPlay = false; return; } playing = true; paused = true; }
        public void Stop() { playing = paused = preparing = prepared = wantsPlay = false; clock = 0; }

        /// <summary>
        /// DSPTime falls back to unscaled game time in this stub; Unity follows the audio system's
        /// DSP clock.
        /// </summary>
        double Now => timeUpdateMode == VideoTimeUpdateMode.GameTime ? Time.time : Time.unscaledTime;

        // Called once a frame by the runtime.
        internal static void Tick()
        {
            players.RemoveAll(p => p == null);
            foreach (var p in players.ToArray()) if (p != null && p.isActiveAndEnabled) p.Step();
        }

        void Step()
        {
            if (preparing)
            {
                preparing = false;
                if (!HasSource) { errorReceived?.Invoke(this, "VideoPlayer cannot play: no source is set."); return; }
                prepared = true;
                prepareCompleted?.Invoke(this);
                if (wantsPlay && prepared) { wantsPlay = false; Play(); }
                return;
            }
            if (!playing || paused) return;
            double now = Now; clock += (now - last) * playbackSpeed; last = now;
            double len = length;
            if (len > 0 && clock >= len)
            {
                loopPointReached?.Invoke(this);
                if (isLooping) clock %= len; else { clock = len; playing = false; }
            }
        }
    }
}
