// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    // No sound is made: clips are placeholders of a given length; sources keep their state and play "silently" in time.
    public sealed partial class AudioClip : Object
    {
        public AudioClip() { }
        public int frequency { get; private set; } = 44100;
        public int samples { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;
    }

    public sealed partial class AudioSource : Behaviour
    {
        AudioClip current; bool playing; double start, end = double.PositiveInfinity, oneShotEnd = double.NegativeInfinity;
        float pending;

        public AudioClip clip { get => current; set { current = value; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }

        /// <summary>
        /// The clock here advances only when the frame loop steps unscaled time. Unity's dspTime
        /// counts the samples the audio system has processed, so it runs apart from frames.
        /// </summary>
        static double Now => AudioSettings.dspTime;
        float Speed => Mathf.Max(1e-4f, Mathf.Abs(pitch));
        double ClipSeconds => current != null ? current.length : 0;

        // Position in the clip, in seconds.
        public float time
        {
            get
            {
                if (!playing || current == null) return pending;
                double t = Math.Max(0, Now - start) * Speed;
                return (float)(loop && ClipSeconds > 0 ? t % ClipSeconds : Math.Min(t, ClipSeconds > 0 ? ClipSeconds : t));
            }
            set { if (!playing) pending = value; else start = Now - value / Speed; }
        }
        public int timeSamples
        {
            get => current != null ? (int)(time * current.frequency) : 0;
            set { if (current != null) time = Mathf.Max(0, value) / (float)current.frequency; }
        }

        public bool isPlaying
        {
            get
            {
                double now = Now;
                if (now < oneShotEnd) return true;
                if (!playing) return false;
                if (now >= end) { playing = false; return false; }
                if (!loop && ClipSeconds > 0 && (now - start) * Speed >= ClipSeconds) { playing = false; return false; }
                return true;
            }
        }

        public void Play() { PlayAt(Now, 0f); }
        public void Play(ulong delay) { PlayAt(Now + delay / 44100.0, 0f); }
        public void PlayScheduled(double time) { PlayAt(Math.Max(time, Now), time > Now ? 0f : (float)(Now - time)); }
        void PlayAt(double at, float offset)
        {
            playing = true; end = double.PositiveInfinity;
            start = at - (offset + pending) / Speed; pending = 0;
        }
        public void SetScheduledEndTime(double time) { if (playing) end = time; }
        public void Stop() { playing = false; pending = 0; oneShotEnd = double.NegativeInfinity; end = double.PositiveInfinity; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            // volumeScale is ignored because nothing is heard. Unity scales the one-shot's
            // loudness by it.
            oneShotEnd = Math.Max(oneShotEnd, Now + clip.length / Speed);
        }
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        // Nothing is mixed: the output is silence.
        public static void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples); }
        internal static void ResetAll() { volume = 1f; pause = false; }
    }

    public sealed partial class AudioSettings
    {
        // The audio clock follows the player's unscaled time, which the frame loop steps.
        public static double dspTime => Time.unscaledTime;
    }
}
