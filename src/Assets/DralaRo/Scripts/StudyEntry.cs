using UnityEngine;
using UnityEngine.SceneManagement;

namespace DralaRo
{
    // The start of 湯けむりリスタート: what its scene holds, made when the scene "Title" loads (a camera tagged MainCamera, the sun and the game).
    public static class StudyEntry
    {
        public const string TitleScene = "Title";

        /// <summary>
        /// Removing the handler before adding it keeps Loaded attached once, even if Boot runs a
        /// second time in the same session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot() { SceneManager.sceneLoaded -= Loaded; SceneManager.sceneLoaded += Loaded; }

        static void Loaded(Scene scene, LoadSceneMode mode)
        {
            // Other scenes get none of these objects.
            if (scene.name != TitleScene) return;
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            var sun = new GameObject("Directional Light").AddComponent<Light>();
            sun.type = LightType.Directional; sun.transform.rotation = Quaternion.Euler(50, -30, 0);
            new GameObject("温泉街").AddComponent<StudyGame>();
        }
    }
}
