// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // Hooks render's per-frame work and static state into the player's frame loop.
    internal static class RenderRuntime
    {
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook()
        {
            Runtime.Reset += ResetAll;
            Runtime.EarlyUpdate += Video.VideoPlayer.Tick;
        }

        static void ResetAll()
        {
            Camera.ResetAll(); Collider.ResetAll(); Video.VideoPlayer.ResetAll(); RenderTexture.ResetAll();
            RenderSettings.ResetAll(); ScreenPixels.ResetAll(); AudioListener.ResetAll();
            Rendering.GraphicsSettings.defaultRenderPipeline = null;
        }
    }
}
