/*
 * Runs one inn session through the phases Title, Planning, Operating and Results. Start creates a
 * fresh save plus the HUD and world components. Each frame, Update reads keys, advances the
 * simulation while operating and unpaused, and on finishing applies the result and switches to
 * Results. Planning-only methods edit Save, ask World to rebuild and persist through SaveQuiet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

namespace MountainInn
{
    public sealed class InnGame : MonoBehaviour
    {
        public InnSave Save { get; private set; }
        public InnSimulation Simulation { get; private set; }
        public InnWorld World { get; private set; }
        public InnHud Hud { get; private set; }
        public TMP_FontAsset Font { get; private set; }
        public InnPhase Phase { get; private set; }
        public Facility Tool { get; private set; }
        public string Error { get; private set; }
        public int Selected { get; private set; } = -1;
        public bool Paused;
        public int Speed = 1;
        public string Message = "空き区画を選んで設備を配置。準備ができたら営業を始めましょう。";

        void Start()
        {
            Application.runInBackground = true; Application.targetFrameRate = 60;
            Font = Resources.Load<TMP_FontAsset>("InnFont");
            // Throwing here ends Start before Hud is assigned, which is why Update checks Hud.
            if (!Font) throw new System.Exception("InnFont is missing. Run InnSetup.Setup.");
            Save = InnSave.New(); Phase = InnPhase.Title;
            Hud = gameObject.AddComponent<InnHud>(); Hud.Create(this);
            World = gameObject.AddComponent<InnWorld>(); World.Create(this);
            Hud.Title();
        }
        void Update()
        {
            if (!Hud) return;
            if (Keyboard.current != null && Keyboard.current.added)
            {
                if (Keyboard.current.escapeKey.wasPressedThisFrame) Hud.ToggleMenu();
                if (Keyboard.current.spaceKey.wasPressedThisFrame && Phase == InnPhase.Operating && !Hud.BlocksWorld) Paused = !Paused;
            }
            if (Phase == InnPhase.Operating && !Paused && !Hud.BlocksWorld)
            {
                // Uses unscaled time so Time.timeScale has no effect; only Speed multiplies the
                // day's progress.
                Simulation.Tick(Time.unscaledDeltaTime * Speed);
                if (Simulation.finished)
                {
                    InnSimulation.Apply(Save, Simulation.result);
                    // Leaving Operating stops this block from applying the same result again on
                    // the next frame.
                    Phase = InnPhase.Results; SaveQuiet(); Hud.Refresh(true); Hud.Results(Simulation.result);
                }
            }
            Hud.Refresh(false);
        }

        public void NewGame()
        { Save = InnSave.New(); Selected = -1; Tool = Facility.Empty; Simulation = null; Paused = false; Speed = 1; Phase = InnPhase.Planning; World.Rebuild(); Hud.CloseOverlay(); Hud.SetTab(0); SaveQuiet(); Message = "まずはこの旅館で営業してみましょう。設備・方針は営業前に変更できます。"; }
        public void LoadGame()
        {
            try { InnSave loaded = InnStorage.Load(); Save = loaded; Phase = InnPhase.Planning; Simulation = null; Selected = -1; Tool = Facility.Empty; Paused = false; World.Rebuild(); Hud.CloseOverlay(); Message = "保存した旅館を読み込みました。次の営業の準備ができます。"; }
            catch (System.Exception ex) { Error = ex.Message; Hud.Help("読み込めませんでした\n" + ex.Message); }
        }
        /// <summary>
        /// Clicking an empty plot while a facility is armed places it at once.
        /// </summary>
        public void Pick(int i)
        { Selected = i; World.Highlight(i); if (Phase == InnPhase.Planning && Tool != Facility.Empty && Save.plots[i] == Facility.Empty) Place(Tool); }
        public void Choose(Facility f) { if (Phase != InnPhase.Planning) return; Tool = f; if (Selected >= 0 && Save.plots[Selected] == Facility.Empty) Place(f); else Message = InnRules.Names[(int)f] + "：空き区画をクリックして設置。"; }
        /// <summary>
        /// Message is always set to the rule's explanation, whether or not placement succeeds.
        /// Success disarms the tool so the next click only selects.
        /// </summary>
        void Place(Facility f) { string why; if (InnRules.Place(Save, Selected, f, out why)) { Tool = Facility.Empty; World.Rebuild(); SaveQuiet(); } Message = why; }
        public void Inspect() { Tool = Facility.Empty; Message = "区画をクリックして設備と周辺環境を確認できます。"; }
        public void Remove()
        { if (Phase != InnPhase.Planning || Selected < 0) return; if (InnRules.Remove(Save, Selected)) { World.Rebuild(); Message = "撤去しました。建設費の半額を回収しました。"; SaveQuiet(); } }
        /// <summary>
        /// which 0 steps the price by 2000 within 10000 to 24000, e.g. 22000 + 2 × 2000 is clamped
        /// to 24000. Meal ranges 0 to 2, and front and cooks 1 to 3. Values of 2 and up change
        /// staff counts, so actors are reset.
        /// </summary>
        public void Policy(int which, int delta)
        { if (Phase != InnPhase.Planning) return; if (which == 0) Save.price = Mathf.Clamp(Save.price + delta * 2000, 10000, 24000); if (which == 1) Save.meal = Mathf.Clamp(Save.meal + delta, 0, 2); if (which == 2) Save.front = Mathf.Clamp(Save.front + delta, 1, 3); if (which == 3) Save.cooks = Mathf.Clamp(Save.cooks + delta, 1, 3); if (which >= 2) World.ResetActors(); SaveQuiet(); }
        public bool StartDay()
        {
            if (Phase != InnPhase.Planning) return false;
            if (InnRules.Capacity(Save) == 0) { Message = "営業には客室が1室以上必要です。"; return false; }
            // The day is refused unless cash covers that day's wages plus maintenance.
            if (Save.cash < InnRules.Wages(Save) + InnRules.Maintenance(Save)) { Message = "当日の人件費と維持費を賄う資金がありません。設備を整理するか、メニューから再出発できます。"; return false; }
            Tool = Facility.Empty; Selected = -1; World.Highlight(-1); Paused = false; Speed = 1;
            Simulation = new InnSimulation(Save); World.Begin(Simulation); Phase = InnPhase.Operating;
            Message = "お客さんが到着します。混雑した設備を選ぶと、待っている人数を確認できます。"; return true;
        }
        public void NextDay()
        { if (Phase != InnPhase.Results) return; Simulation = null; Phase = InnPhase.Planning; Hud.CloseOverlay(); World.ResetActors(); Hud.SetTab(0); Message = Save.history[Save.history.Count - 1].Advice(); Hud.Refresh(true); }
        public void SaveQuiet()
        { try { InnStorage.Save(Save); Error = null; } catch (System.Exception e) { Error = "保存できません：" + e.Message; Message = Error; Debug.LogError(Error); } }
        public void ManualSave()
        { if (Phase != InnPhase.Planning) return; SaveQuiet(); if (Error == null) Message = "旅館の配置と方針を保存しました。"; }
        /// <summary>
        /// Neither saves nor replaces Save, so the inn stays loaded in memory.
        /// </summary>
        public void BackToTitle() { Simulation = null; Phase = InnPhase.Title; World.ResetActors(); Hud.Title(); }
    }
}
