/*
 * Named ends of the 0–2 quality and shadow levels; the middle level 1 has no constant.
 */
namespace DralaRo
{
    // StudyPreferences.GraphicsQuality / Shadows の段階（0〜2）。
    public static class GraphicsQuality { public const int Low = 0, High = 2; }
    public static class ShadowQuality { public const int Off = 0, Wide = 2; }
}
