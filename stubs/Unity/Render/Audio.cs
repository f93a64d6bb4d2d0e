// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    // No sound is made: clips are placeholders of a given length; sources keep their state and play "silently" in time.
    public sealed partial class AudioClip : Object
    {
        public AudioClip() { }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 2;
        public int samples { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        public bool GetData(float[] data, int offsetSamples) { if (data != null) Array.Clear(data); return true; }
        public bool SetData(float[] data, int offsetSamples) => true;
    }

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed partial class AudioSource : Behaviour
    {
        AudioClip current; bool playing, paused; double start, end = double.PositiveInfinity, oneShotEnd = double.NegativeInfinity;
        float pausedAt, pending;

        public AudioClip clip { get => current; set { current = value; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        static double Now => AudioSettings.dspTime;
        float Speed => Mathf.Max(1e-4f, Mathf.Abs(pitch));
        double ClipSeconds => current != null ? current.length : 0;

        // Position in the clip, in seconds.
        public float time
        {
            get
            {
                if (!playing || current == null) return pending;
                if (paused) return pausedAt;
                double t = Math.Max(0, Now - start) * Speed;
                return (float)(loop && ClipSeconds > 0 ? t % ClipSeconds : Math.Min(t, ClipSeconds > 0 ? ClipSeconds : t));
            }
            set { if (!playing) pending = value; else if (paused) pausedAt = value; else start = Now - value / Speed; }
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
                if (paused) return false;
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
        public void PlayDelayed(float delay) { PlayAt(Now + delay, 0f); }
        public void PlayScheduled(double time) { PlayAt(Math.Max(time, Now), time > Now ? 0f : (float)(Now - time)); }
        void PlayAt(double at, float offset)
        {
            playing = true; paused = false; end = double.PositiveInfinity;
            start = at - (offset + pending) / Speed; pending = 0;
        }
        public void SetScheduledStartTime(double time) { if (playing) start = time; }
        public void SetScheduledEndTime(double time) { if (playing) end = time; }
        public void Stop() { playing = false; pending = 0; paused = false; oneShotEnd = double.NegativeInfinity; end = double.PositiveInfinity; }
        public void Pause() { if (playing && !paused) { pausedAt = time; paused = true; } }
        public void UnPause() { if (paused) { paused = false; start = Now - pausedAt / Speed; } }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotEnd = Math.Max(oneShotEnd, Now + clip.length / Speed);
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        public void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples); }
    }

    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        // Nothing is mixed: the output is silence.
        public static void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples); }
        internal static void ResetAll() { volume = 1f; pause = false; }
    }

    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public sealed partial class AudioSettings
    {
        // The audio clock follows the player's unscaled time, which the frame loop steps.
        public static double dspTime => Time.unscaledTime;
        public static int outputSampleRate => 48000;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode speakerMode => AudioSpeakerMode.Stereo;
    }
}
