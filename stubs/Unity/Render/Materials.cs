// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        // Shaders the project has: Unity's built-in and URP ones, and the game's own shader files.
        static readonly string[] ownShaders = { "EntranceGuideOverlay", "ConstructionGhost", "RopewayGlass", "Office/OfficePaintProjection" };
        static readonly string[] families = { "Universal Render Pipeline/", "Hidden/", "Unlit/", "Sprites/", "UI/", "TextMeshPro/", "Legacy Shaders/", "Particles/", "Skybox/", "Mobile/", "Standard", "Shader Graphs/" };

        public Shader() { }
        internal Shader(string shaderName) { name = shaderName; }

        /// <summary>
        /// Always true here; Unity reports whether the shader can run on the current graphics
        /// hardware.
        /// </summary>
        public bool isSupported => true;
        /// <summary>
        /// The queue is guessed from the name here, whereas Unity takes it from the shader's own
        /// Queue tag.
        /// </summary>
        public int renderQueue => name != null && (name.Contains("Transparent") || name.Contains("Overlay") || name.Contains("Glass") || name.Contains("Ghost")) ? 3000 : 2000;

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (found.TryGetValue(name, out var s) && s != null) return s;
            // Unknown names under these prefixes still give a shader here; Unity returns null for
            // shaders it cannot find.
            if (!ownShaders.Contains(name) && !families.Any(f => name.StartsWith(f, StringComparison.Ordinal))) return null;
            return found[name] = new Shader(name);
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name ?? "", out int id)) ids[name ?? ""] = id = ids.Count + 1;
                return id;
            }
        }

        internal static string NameOf(int id) { lock (ids) return ids.FirstOrDefault(p => p.Value == id).Key; }

        // Properties a shader declares, for HasProperty (by the shader's family; the game's own shaders list theirs).
        internal bool Declares(int id)
        {
            string p = NameOf(id);
            if (p == null) return false;
            string n = name ?? "";
            // Fixed lists for each family stand in for the properties the real shader declares.
            string[] list =
                n.StartsWith("Universal Render Pipeline/") ? new[] { "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_Cutoff", "_Smoothness", "_Metallic", "_MetallicGlossMap", "_SpecColor", "_BumpMap", "_BumpScale", "_EmissionColor", "_EmissionMap", "_OcclusionMap", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite", "_Cull", "_AlphaClip", "_ReceiveShadows", "_QueueOffset" }
                : n.StartsWith("TextMeshPro/") ? new[] { "_FaceColor", "_FaceDilate", "_OutlineColor", "_OutlineWidth", "_OutlineSoftness", "_UnderlayColor", "_MainTex", "_GradientScale", "_ScaleRatioA", "_ScaleRatioB", "_ScaleRatioC", "_TextureWidth", "_TextureHeight", "_WeightNormal", "_WeightBold", "_ZTestMode", "_StencilComp", "_Stencil", "_Color", "_ClipRect", "_CullMode" }
                : n == "ConstructionGhost" ? new[] { "_BaseColor", "_Overlay", "_ZWrite", "_ZTest", "_ColorMask", "_SrcBlend", "_DstBlend" }
                : n == "EntranceGuideOverlay" ? new[] { "_BaseColor", "_MainTex", "_ZTest" }
                : n == "RopewayGlass" ? new[] { "_BaseColor", "_Color", "_Smoothness" }
                : n == "Office/OfficePaintProjection" ? new[] { "_BaseMap", "_ProjectorVP", "_BaseColor" }
                : new[] { "_Color", "_MainTex" };
            return Array.IndexOf(list, p) >= 0;
        }
    }

    // Values of shader properties by id (colours, floats, ints, vectors, matrices, textures, texture scale/offset),
    // kept in plain dictionaries so that copies of materials get copies of them.
    internal static class ShaderValues
    {
        public static Dictionary<int, object> Clone(this Dictionary<int, object> d) => new Dictionary<int, object>(d);
        public static void Set(this Dictionary<int, object> d, int id, object v) => d[id] = v;
        public static bool Has(this Dictionary<int, object> d, int id) => d.ContainsKey(id);
    }

    public partial class Material : Object
    {
        internal Dictionary<int, object> props = new Dictionary<int, object>();
        int queue = -1;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader; props = source.props.Clone(); queue = source.queue;
            name = source.name; enableInstancing = source.enableInstancing; globalIlluminationFlags = source.globalIlluminationFlags;
        }

        public Shader shader { get; set; }
        public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// A value set on the material also counts here; Unity's HasProperty asks only the shader.
        /// </summary>
        public bool HasProperty(int nameID) => props.Has(nameID) || (shader != null && shader.Declares(nameID));

        public void SetColor(string name, Color value) => props.Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => props.Set(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        /// <summary>
        /// A declared property that was never set reads as white here, where Unity returns the
        /// shader's default value.
        /// </summary>
        public Color GetColor(int nameID) => props.TryGetValue(nameID, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : Color.clear : HasProperty(nameID) ? Color.white : Color.clear;
        public void SetFloat(string name, float value) => props.Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => props.Set(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => props.Set(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => props.Set(nameID, value);
        public void SetTexture(string name, Texture value) => props.Set(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => props.Set(nameID, value);
        public void SetTextureScale(string name, Vector2 value) => props.Set(Shader.PropertyToID(name + "_ST.scale"), value);

        /// <summary>
        /// Does nothing here; Unity records the keyword on the material.
        /// </summary>
        public void EnableKeyword(string keyword) { }
    }

    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed partial class MaterialPropertyBlock
    {
        internal Dictionary<int, object> props = new Dictionary<int, object>();
        public MaterialPropertyBlock() { }
        public bool isEmpty => props.Count == 0;
        public void Clear() => props.Clear();
        public void SetColor(string name, Color value) => props.Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => props.Set(nameID, value);
    }
}
