using UnityEngine;
using UnityEngine.SceneManagement;

namespace MountainInn
{
    // The start of 山あいの宿: what its scene holds, made when the scene "MountainInn" loads (a camera tagged MainCamera and the game).
    public static class InnEntry
    {
        public const string Scene = "MountainInn";

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot() { SceneManager.sceneLoaded -= Loaded; SceneManager.sceneLoaded += Loaded; }

        static void Loaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != Scene) return;
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("山あいの宿").AddComponent<InnGame>();
        }
    }
}
