// Stand-in for UnityEngine.SceneManagement (Unity engine): one scene, rebuilt on LoadScene by the builder the start registered.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex => 0;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene();

        public static void LoadScene(int sceneBuildIndex) => Reload();

        /// <summary>As in Unity, the load happens at the end of the frame: what is not DontDestroyOnLoad goes, then the scene is built again.</summary>
        static void Reload()
        {
            EngineLoop.Post(() =>
            {
                World.Clear(true);
                EngineLoop.BuildScene();
                sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
            });
        }
    }
}
