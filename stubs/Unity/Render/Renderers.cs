// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public sealed partial class MeshFilter : Component
    {
        Mesh shared; bool owned;
        public Mesh sharedMesh { get => shared; set { shared = value; owned = false; } }
        // Unity: reading `mesh` gives this filter its own copy of the shared mesh, once.
        public Mesh mesh
        {
            get { if (shared != null && !owned) { shared = shared.Copy(); owned = true; } return shared; }
            set { shared = value; owned = true; }
        }
    }

    public partial class Renderer : Component
    {
        Material[] shared = new Material[0];
        readonly HashSet<Material> instances = new HashSet<Material>();
        readonly Dictionary<int, Dictionary<int, object>> blocks = new Dictionary<int, Dictionary<int, object>>();

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public bool isPartOfStaticBatch { get; internal set; }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; else shared = (Material[])shared.Clone(); shared[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        public Material material { get => Instance(0); set => sharedMaterial = value; }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Instance(i); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        Material Instance(int i)
        {
            if (i >= shared.Length || shared[i] == null) return null;
            if (!instances.Contains(shared[i]))
            {
                var copy = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                shared = (Material[])shared.Clone(); shared[i] = copy; instances.Add(copy);
            }
            return shared[i];
        }

        public bool HasPropertyBlock() => blocks.Count > 0;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null || properties.isEmpty) blocks.Remove(materialIndex); else blocks[materialIndex] = properties.props.Clone();
        }
        public void GetPropertyBlock(MaterialPropertyBlock properties) => GetPropertyBlock(properties, -1);
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.Clear();
            if (blocks.TryGetValue(materialIndex, out var b)) foreach (var p in b) properties.props[p.Key] = p.Value;
        }

        internal virtual Mesh ShapeMesh()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }

        public Bounds localBounds
        {
            get { var m = ShapeMesh(); return m != null ? m.bounds : default; }
        }

        // World-space box around the mesh's bounds carried through the transform.
        public Bounds bounds
        {
            get
            {
                var m = ShapeMesh();
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                return RenderMath.Transform(m.bounds, transform.localToWorldMatrix);
            }
        }

        // Drawn by some enabled camera: enabled, active, in a camera's culling mask and inside its frustum.
        public bool isVisible
        {
            get
            {
                if (!enabled || forceRenderingOff || !gameObject.activeInHierarchy) return false;
                var b = bounds; int layer = gameObject.layer;
                foreach (var cam in Camera.allCameras) if ((cam.cullingMask & (1 << layer)) != 0 && cam.Sees(b)) return true;
                return false;
            }
        }
    }

    public partial class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public static partial class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }

    public sealed partial class ParticleSystem : Component
    {
        bool playing = true, paused;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing;
        public bool isEmitting => playing && !paused;
        public int particleCount => 0;
        public float time { get; set; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; paused = false; }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { if (playing) paused = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; paused = false; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
    }

    internal static class RenderMath
    {
        internal static Bounds Transform(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents, r = Vector3.zero;
            for (int i = 0; i < 3; i++)
                r[i] = Mathf.Abs(m[i, 0]) * e.x + Mathf.Abs(m[i, 1]) * e.y + Mathf.Abs(m[i, 2]) * e.z;
            return new Bounds(c, r * 2f);
        }
    }
}
