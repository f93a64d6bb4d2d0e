/*
 * Applies the stored graphics choices by cloning the active Universal Render Pipeline asset once,
 * installing the clone as the quality pipeline and writing render scale, MSAA, shadow distance and
 * shadow map resolution into it, then turning vsync off and setting a target frame rate. OnDestroy
 * puts back the pipeline, frame rate and vsync count recorded by the first Apply and destroys the
 * clone.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace DralaRo
{
    public sealed class StudyGraphicsPreferences : MonoBehaviour
    {
        private RenderPipelineAsset previousPipeline;
        private UniversalRenderPipelineAsset runtimePipeline;
        private int previousFps, previousVsync;
        private bool captured;

        public UniversalRenderPipelineAsset RuntimePipeline => runtimePipeline;

        public void Apply()
        {
            // Only the first call captures; later calls just rewrite the clone, so Apply can run
            // again whenever preferences change.
            if (!captured)
            {
                captured = true;
                previousPipeline = QualitySettings.renderPipeline;
                previousFps = Application.targetFrameRate;
                previousVsync = QualitySettings.vSyncCount;
                // Without a URP asset no clone is made and only the frame-rate settings below take
                // effect.
                var source = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
                if (source != null)
                {
                    runtimePipeline = Instantiate(source);
                    runtimePipeline.name = "Onsen runtime graphics preferences";
                    runtimePipeline.hideFlags = HideFlags.DontSave;
                    QualitySettings.renderPipeline = runtimePipeline;
                }
            }
            if (runtimePipeline != null)
            {
                runtimePipeline.renderScale = StudyPreferences.GraphicsQuality == GraphicsQuality.Low ? .8f : 1f;
                runtimePipeline.msaaSampleCount = StudyPreferences.GraphicsQuality == GraphicsQuality.High ? 4 : 1;
                runtimePipeline.shadowDistance = StudyPreferences.Shadows == ShadowQuality.Off ? 0 : StudyPreferences.Shadows == ShadowQuality.Wide ? 80 : 50;
                runtimePipeline.mainLightShadowmapResolution = StudyPreferences.Shadows == ShadowQuality.Wide ? 4096 : 2048;
            }
            QualitySettings.vSyncCount = 0;
            // Fps picks 30, 60 or -1 (platform default); values outside 0..2 throw.
            Application.targetFrameRate = new[] { 30, 60, -1 }[StudyPreferences.Fps];
        }
        private void OnDestroy()
        {
            if (!captured) return;
            // Skipped if another pipeline has replaced the clone since Apply installed it.
            if (QualitySettings.renderPipeline == runtimePipeline) QualitySettings.renderPipeline = previousPipeline;
            Application.targetFrameRate = previousFps;
            QualitySettings.vSyncCount = previousVsync;
            if (runtimePipeline != null) Destroy(runtimePipeline);
        }
    }
}
