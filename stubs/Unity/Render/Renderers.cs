// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public sealed partial class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get => shared; set => shared = value; }
    }

    public partial class Renderer : Component
    {
        Material[] shared = new Material[0];
        readonly Dictionary<int, Dictionary<int, object>> blocks = new Dictionary<int, Dictionary<int, object>>();

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; else shared = (Material[])shared.Clone(); shared[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = value == null ? new Material[0] : (Material[])value.Clone(); }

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
            // Worked out from the current cameras on every read, unlike Unity, which reports the
            // result of its last culling pass and also counts a renderer that is drawn only for
            // shadows.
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
    }

    public static partial class StaticBatchingUtility
    {
        /// <summary>
        /// Empty in this stub, so no mesh is merged or changed; Unity combines the meshes under the
        /// root into static batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }

    public sealed partial class ParticleSystem : Component
    {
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
