/*
 * Plays the town sim's music, ambience and interface sounds from one component registered as
 * Current. Start loads the twelve clips from Resources in order, then builds the music loops and
 * the pooled sources. Until Start sets Ready, Update, ApplyVolumes and PlayEffect do nothing. Each
 * frame Update picks one music track from the game phase, fades the loops and the creek and bird
 * ambience, and reapplies the volumes saved in PlayerPrefs. The static helpers do nothing while no
 * instance exists.
 */
using System;
using System.Collections;
using UnityEngine;

namespace DralaRo
{
    /// <summary>
    /// App-scoped audio for the town sim. Gameplay only reports stable semantic events; clips,
    /// mixer defaults and transport details stay here.
    /// </summary>
    public sealed class StudyAudio : MonoBehaviour
    {
        public const string BgmKey = "OnsenInn.Settings.BgmVolume";
        public const string EffectsKey = "OnsenInn.Settings.EffectsVolume";
        public const float DefaultBgm = 0.55f, DefaultEffects = 0.65f;
        /// <summary>
        /// Load order of clips: the first three feed the music loops, Creek and Birds feed the
        /// ambience, and PlayEffect maps sounds onto the rest by index.
        /// </summary>
        static readonly string[] Names = { "Title", "Town", "Conversation", "Select", "Confirm", "Back",
            "BuildStructure", "Error", "Creek", "Birds", "PlaceSmall", "Demolish" };
        public static StudyAudio Current { get; private set; }
        public static float BgmVolume => Mathf.Clamp01(PlayerPrefs.GetFloat(BgmKey, DefaultBgm));
        public static float EffectsVolume => Mathf.Clamp01(PlayerPrefs.GetFloat(EffectsKey, DefaultEffects));
        public bool Ready { get; private set; }
        public int SoundCount { get; private set; }
        public StudySound LastSound { get; private set; }
        public string PlayingMusic { get; private set; } = "";
        readonly AudioClip[] clips = new AudioClip[12];
        readonly AudioSource[] effects = new AudioSource[6];
        /// <summary>
        /// Last play time per sound value; starting at -10 lets the first play of each sound pass
        /// the repeat throttle.
        /// </summary>
        readonly float[] lastSound = { -10, -10, -10, -10, -10, -10, -10, -10, -10 };
        StudyGame game; MusicLoop[] music; AudioSource creek, birds;
        float ambientGain, birdDelay; int voice, lastEffectFrame = -1, lastPriority = -1;

        public static void SetVolume(bool bgm, float value)
        {
            // NaN is stored as 0; the value is saved at once and pushed to the live sources.
            PlayerPrefs.SetFloat(bgm ? BgmKey : EffectsKey, float.IsNaN(value)?0f:Mathf.Clamp01(value));
            PlayerPrefs.Save();
            if (Current != null) Current.ApplyVolumes();
        }
        public static void ResetVolumes() { SetVolume(true, DefaultBgm); SetVolume(false, DefaultEffects); }
        public static void Play(StudySound sound) { if (Current != null) Current.PlayEffect(sound); }
        public void Sfx(int sound) { PlayEffect((StudySound)sound); }
        /// <summary>
        /// Footprints whose w*h is above 1 get the heavier Build sound unless they are linear
        /// constructions or landscape. A 2x2 definition gives Build and a 1x1 gives PlaceSmall.
        /// </summary>
        public static StudySound PlacementSound(BuildingKind kind)
        {
            var def = StudyRules.Def(kind);
            return !LinearConstructionPlan.Supports(kind)&&!TownAmenities.IsLandscape(kind)&&def.w*def.h>1
                ? StudySound.Build : StudySound.PlaceSmall;
        }
        public static void Placement(BuildingKind kind) { Play(PlacementSound(kind)); }
        /// <summary>
        /// ConfirmDemolition and UndoConstruction play nothing here. Names containing Close, Cancel
        /// or Back, in any case, play Back; every other name plays Confirm.
        /// </summary>
        public static void Button(string name)
        {
            if (name=="ConfirmDemolition"||name=="UndoConstruction") return;
            Play(name.IndexOf("Close",StringComparison.OrdinalIgnoreCase)>=0
                    ||name.IndexOf("Cancel",StringComparison.OrdinalIgnoreCase)>=0
                    ||name.IndexOf("Back",StringComparison.OrdinalIgnoreCase)>=0
                ? StudySound.Back : StudySound.Confirm);
        }

        /// <summary>
        /// A duplicate removes only its own component, not the game object.
        /// </summary>
        void Awake() { if (Current!=null && Current!=this) { Destroy(this); return; } Current=this; game=GetComponent<StudyGame>(); }
        IEnumerator Start()
        {
            for (int i = 0; i < Names.Length; i++)
            {
                var request = Resources.LoadAsync<AudioClip>("Audio/" + Names[i]); yield return request;
                clips[i] = request.asset as AudioClip; if (clips[i]==null) Debug.LogError("Missing audio: "+Names[i]);
            }
            music = new MusicLoop[] {
                new MusicLoop(this,"Title",clips[0],262340,7406720,0.65f),
                new MusicLoop(this,"Town",clips[1],0,0,0.75f),
                new MusicLoop(this,"Conversation",clips[2],0,3661056,0.65f)
            };
            for (int i = 0; i < effects.Length; i++) effects[i]=Source("UI "+i);
            creek=Source("Creek"); creek.clip=clips[8]; creek.loop=true;
            birds=Source("Birds"); birds.clip=clips[9]; birdDelay=3f;
            if (FindObjectsByType<AudioListener>(FindObjectsSortMode.None).Length==0) gameObject.AddComponent<AudioListener>();
            Ready=true; ApplyVolumes();
        }
        /// <summary>
        /// Builds a non-spatial child source that starts muted; UI voices get priority 64, so Unity
        /// keeps them ahead of the 128 used for music and ambience.
        /// </summary>
        AudioSource Source(string label)
        {
            var source=new GameObject(label).AddComponent<AudioSource>();
            source.transform.SetParent(transform,false); source.playOnAwake=false; source.spatialBlend=0; source.volume=0;
            source.priority = label.StartsWith("UI") ? 64 : 128; return source;
        }
        void Update()
        {
            if (!Ready || game==null) return;
            bool loading=StudyLoading.Active;
            // -1 means no music until the game is ready; the prologue, Results and Ending use
            // Conversation, the title phase uses Title, and anything else uses Town. Loading ducks
            // music to 35%.
            int wanted=!game.Ready?-1:StudyPrologue.Active?2:game.Phase==StudyPhase.Title?0
                :game.Phase==StudyPhase.Results||game.Phase==StudyPhase.Ending?2:1;
            PlayingMusic = wanted < 0 ? "" : Names[wanted];
            for (int i=0;i<music.Length;i++) music[i].Tick(wanted==i,loading?.35f:1);
            bool ambient=game.Ready&&!loading&&!StudyPrologue.Active
                &&(game.Phase==StudyPhase.Planning || game.Phase==StudyPhase.Operating);
            ambientGain=Mathf.MoveTowards(ambientGain,ambient?1:0,Time.unscaledDeltaTime);
            if (ambient&&EffectsVolume>0f&&!creek.isPlaying) creek.Play();
            // Sources stop only once the one-second fade reaches zero, or at once when effects are
            // muted.
            if (ambientGain==0||EffectsVolume==0) { creek.Stop(); birds.Stop(); }
            birdDelay-=Time.unscaledDeltaTime;
            // Birds first play 3 s after Start, then again after their clip length plus 25 s, or
            // 45 s when there is no clip.
            if (ambient&&EffectsVolume>0f&&birdDelay<=0&&!birds.isPlaying)
            { birds.Play(); birdDelay=(clips[9]!=null?clips[9].length:20f)+25f; }
            ApplyVolumes();
        }
        void ApplyVolumes()
        {
            if (!Ready) return;
            foreach(var loop in music) loop.Apply();
            foreach(var source in effects) source.volume=EffectsVolume;
            creek.volume=EffectsVolume*.065f*ambientGain; birds.volume=EffectsVolume*.045f*ambientGain;
        }
        void PlayEffect(StudySound sound)
        {
            if (!Ready || EffectsVolume<=0||StudyLoading.Active) return;
            int index=(int)sound;
            int priority=sound==StudySound.Select?0:(sound==StudySound.Confirm||sound==StudySound.Back||sound==StudySound.Rotate)?1:2;
            // The same sound is dropped if it repeats within 0.12 s (Select) or 0.06 s (others).
            // Within one frame a later sound plays only if its priority number is higher, so
            // Select then Build both play, but Build then Confirm drops Confirm.
            if (Time.unscaledTime-lastSound[index]<(sound==StudySound.Select?.12f:.06f)) return;
            if (lastEffectFrame==Time.frameCount && priority<=lastPriority) return;
            lastSound[index]=Time.unscaledTime; lastEffectFrame=Time.frameCount; lastPriority=priority;
            var source=effects[voice++%effects.Length]; source.Stop();
            // Rotate reuses the Select clip and Undo reuses the Back clip; other sounds take the
            // clip three past their value, which skips the music clips.
            source.clip=clips[sound==StudySound.PlaceSmall?10:sound==StudySound.Demolish?11:sound==StudySound.Rotate?3:sound==StudySound.Undo?5:index+3];
            source.volume=EffectsVolume; source.pitch=sound==StudySound.Undo?.85f:1f;
            float gain=sound==StudySound.Select?.16f:sound==StudySound.Rotate?.28f:sound==StudySound.Error?.3f
                :sound==StudySound.Build?.65f:sound==StudySound.PlaceSmall?.6f:sound==StudySound.Demolish?.45f:.5f;
            source.PlayOneShot(source.clip,gain); LastSound=sound; SoundCount++;
        }
        void OnDestroy() { if (Current==this) Current=null; }

        /// <summary>
        /// Loops one clip gaplessly by alternating two sources on the DSP clock. The first pass
        /// starts at sample 0; later passes restart at the loop start and are cut at the loop end.
        /// </summary>
        sealed class MusicLoop
        {
            readonly AudioSource[] sources; readonly AudioClip clip; readonly double begin, end; readonly float trim;
            double next; int scheduled; bool running; float gain, duck=1;
            public MusicLoop(StudyAudio owner,string name,AudioClip clip,int loopStart,int loopEnd,float trim)
            {
                this.clip=clip; this.trim=trim; sources=new[]{owner.Source(name+" A"),owner.Source(name+" B")};
                // Loop points are given in samples and kept in seconds; a loopEnd of 0 means the
                // clip's full length.
                if (clip==null) return; begin=loopStart/(double)clip.frequency;
                end=loopEnd>0?Math.Min(loopEnd/(double)clip.frequency,clip.length):clip.length;
                foreach(var source in sources) source.clip=clip;
            }
            public void Tick(bool wanted,float duck)
            {
                this.duck=duck;
                if (clip==null) return;
                if (wanted&&!running){ running=true;scheduled=0;next=AudioSettings.dspTime+.08;Schedule(0,0,next);next+=end; }
                gain=Mathf.MoveTowards(gain,wanted?1:0,Time.unscaledDeltaTime/1.2f);
                if (!wanted&&gain==0&&running){foreach(var source in sources) source.Stop();running=false;}
                // Within 0.35 s of the boundary the idle source is queued from the loop start,
                // placed 0.03 s ahead if the boundary has already passed, and next moves on by end
                // - begin.
                if (running&&AudioSettings.dspTime>=next-.35){scheduled=1-scheduled;double at=Math.Max(next,AudioSettings.dspTime+.03);Schedule(scheduled,begin,at);next=at+end-begin;}
                Apply();
            }
            void Schedule(int index,double offset,double at)
            {
                var source=sources[index];source.Stop();source.timeSamples=Mathf.Clamp((int)Math.Round(offset*clip.frequency),0,clip.samples-1);
                source.PlayScheduled(at);source.SetScheduledEndTime(at+end-offset);
            }
            public void Apply(){foreach(var source in sources) source.volume=gain*duck*trim*BgmVolume;}
        }
    }
}
