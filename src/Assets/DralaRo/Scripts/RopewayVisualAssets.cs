/*
 * Keeps one shared set of ropeway rendering resources in a single hidden component, and drives
 * each station's cable head, supports and lift shaft from its cable height and heading.
 * RopewayVisualAssets creates its holder object on first access. It caches meshes by a
 * caller-chosen key and builds one transparent glass material on demand. In play mode the holder
 * survives scene loads, and in edit mode it is hidden and not saved; when it is destroyed, it
 * destroys everything it cached. RopewayStationVisual must receive SetCable before it can run,
 * because running needs a linked cable, and its wheel turns only while the game is operating,
 * unpaused and free of modal dialogs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRo
{
    // Shared model resources live in one well-known Component.
    public sealed class RopewayVisualAssets : MonoBehaviour
    {
        /// <summary>
        /// Meshes are looked up by a caller-chosen key. An entry whose mesh has since been
        /// destroyed compares equal to null and is rebuilt by Geometry.
        /// </summary>
        readonly Dictionary<string, Mesh> geometry = new Dictionary<string, Mesh>();
        Material glass;

        static RopewayVisualAssets owner;
        /// <summary>
        /// Unity's overloaded equality makes a destroyed holder read as null, so a lost owner is
        /// replaced transparently on the next access.
        /// </summary>
        static RopewayVisualAssets Owner
        {
            get
            {
                if(owner == null)
                {
                    var holder = new GameObject("索道モデルの共有リソース");
                    owner = holder.AddComponent<RopewayVisualAssets>();
                    // Play mode protects the holder from scene unloads. Edit mode instead hides it
                    // and keeps it out of saved scenes, because DontDestroyOnLoad is only meant
                    // for play mode.
                    if(Application.isPlaying) DontDestroyOnLoad(holder);
                    else holder.hideFlags = HideFlags.HideAndDontSave;
                }
                return owner;
            }
        }

        public static int MeshCount
        {
            get { return Owner.geometry.Count; }
        }

        /// <summary>
        /// The factory runs only when the key is absent or its mesh was destroyed. If create
        /// returns null, that null is stored and the factory runs again on the next call.
        /// </summary>
        public static Mesh Geometry(string key, Func<Mesh> create)
        {
            var asset = Owner;
            if(!asset.geometry.TryGetValue(key, out var mesh) || mesh == null)
                asset.geometry[key] = mesh = create();
            return mesh;
        }

        /// <summary>
        /// The material is built once per owner from a shader loaded through Resources. If the
        /// shader cannot be found, the getter throws instead of returning null, and every later
        /// access tries the load again.
        /// </summary>
        public static Material Glass
        {
            get
            {
                var asset = Owner;
                if(asset.glass == null)
                {
                    var source = Resources.Load<Shader>("RopewayGlass");
                    if(source == null) throw new InvalidOperationException("RopewayGlass shader is missing");
                    asset.glass = new Material(source) { name = "索道の透過ガラス", renderQueue = 3000 };
                    asset.glass.SetColor("_BaseColor", new Color(0.30f, 0.64f, 0.73f, 0.27f));
                }
                return asset.glass;
            }
        }

        /// <summary>
        /// Destroy is deferred and meant for play mode, so edit mode uses DestroyImmediate. The
        /// static is cleared only if it still points here, so a newer owner is left in place.
        /// </summary>
        void OnDestroy()
        {
            foreach(var mesh in geometry.Values)
                if(mesh != null)
                {
                    if(Application.isPlaying) Destroy(mesh);
                    else DestroyImmediate(mesh);
                }

            if(glass != null)
            {
                if(Application.isPlaying) Destroy(glass);
                else DestroyImmediate(glass);
            }
            if(owner == this) owner = null;
        }
    }

    // Station shape plus its moving parts.
    public sealed class RopewayStationVisual : MonoBehaviour
    {
        StudyGame game;
        public Transform head, supports, wheel, parked;
        public Transform shaft, liftWindow, liftLight;
        public Transform platformSupport;
        public Transform[] legs, beams;
        public bool Linked { get; private set; }
        public bool Running { get; private set; }
        public int WheelFrames { get; private set; }
        /// <summary>
        /// This is a world-space point 0.26 above the origin of the shaft's parent. SetCable places
        /// that parent 1.1 ahead along the heading.
        /// </summary>
        public Vector3 LiftEntrance
        {
            get { return shaft.parent.TransformPoint(Vector3.up * 0.26f); }
        }
        /// <summary>
        /// Horizontally it matches LiftEntrance, but its height is taken from the head's current
        /// world height minus the suspension height.
        /// </summary>
        public Vector3 LiftPlatform
        {
            get { return new Vector3(LiftEntrance.x, head.position.y - GuestFacilityArt.RopewaySuspensionHeight, LiftEntrance.z); }
        }

        /// <summary>
        /// Heights below the minimum cable height are raised to it. Example: at localHeight 4, the
        /// deck is at 5.08 and the beams at 4.98; each leg is centred at 2.67 with a Y scale of
        /// 4.82, spanning the 0.26 footing to the deck. The platform sits at 4 minus the suspension
        /// height, and the shaft spans from 0.26 to that platform.
        /// </summary>
        public void SetCable(float localHeight, Quaternion localHeading, bool linked)
        {
            localHeight = Mathf.Max(GuestFacilityArt.RopewayMinimumCableHeight, localHeight);
            Linked = linked;
            head.localPosition = Vector3.up * localHeight + localHeading * (Vector3.forward * 0.48f);
            head.localRotation = localHeading;
            supports.localRotation = localHeading;
            const float footingY = 0.26f;
            float deckY = localHeight + 1.08f;
            foreach(var beam in beams)
            {
                var p = beam.localPosition;
                p.y = localHeight + 0.98f;
                beam.localPosition = p;
            }
            foreach(var leg in legs)
            {
                var p = leg.localPosition;
                p.y = (footingY + deckY) * 0.5f;
                leg.localPosition = p;
                var s = leg.localScale;
                s.y = deckY - footingY;
                leg.localScale = s;
            }
            float platformY = localHeight - GuestFacilityArt.RopewaySuspensionHeight;
            platformSupport.localPosition = Vector3.up * (platformY - 0.1f);
            shaft.parent.localPosition = localHeading * (Vector3.forward * 1.1f);
            shaft.parent.localRotation = localHeading;
            shaft.localPosition = new Vector3(0f, (platformY + 0.26f) * 0.5f, 0f);
            shaft.localScale = new Vector3(0.83f, platformY - 0.26f, 0.87f);
            liftWindow.localPosition = new Vector3(0f, (platformY + 0.26f) * 0.5f, -0.46f);
            // The window's height never drops below 0.25, even when the platform is almost level
            // with the footing.
            liftWindow.localScale = new Vector3(0.53f, Mathf.Max(0.25f, platformY - 0.4f), 0.035f);
            liftLight.localPosition = new Vector3(0f, platformY - 0.09f, -0.46f);
            // Passing the current Running value back stops a station whose cable is no longer
            // linked. It can never switch a stopped station on.
            SetOperating(Running);
        }

        public void SetOperating(bool operating)
        {
            // A station can run only while linked. The parked object, if any, is shown exactly
            // when the station is not running.
            Running = operating && Linked;
            if(parked != null) parked.gameObject.SetActive(!Running);
        }

        /// <summary>
        /// Whole subtrees count under head, supports and shaft, but only the window and light
        /// objects themselves count, not their children.
        /// </summary>
        public bool Animated(Transform part)
        {
            return part == head || part.IsChildOf(head) ||
                   part == supports || part.IsChildOf(supports) ||
                   part == shaft || part.IsChildOf(shaft) ||
                   part == liftWindow || part == liftLight;
        }

        void Update()
        {
            if(!Running || wheel == null) return;
            // The game object is found lazily and cached, and the search is retried each frame
            // until one exists.
            if(game == null) game = FindAnyObjectByType<StudyGame>();
            if(game == null || game.Phase != StudyPhase.Operating || game.Paused || game.Hud.ModalOpen) return;
            // Unscaled time times game speed gives 35 degrees per second at speed 1, independent
            // of Time.timeScale. WheelFrames counts only the frames that actually rotated.
            wheel.Rotate(Vector3.up, -35f * Time.unscaledDeltaTime * game.Speed, Space.Self);
            WheelFrames++;
        }
    }
}
