// Stand-in for the engine's scene loading (not the engine): a load empties the scene at the end of
// the frame and the host's Loader builds it again.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static string pending;

        /// <summary>Host: builds the named scene.</summary>
        public static Action<string> Loader;

        public static Scene GetActiveScene() { return new Scene { name = "Main" }; }

        public static void LoadScene(string sceneName) { pending = sceneName; }

        internal static void LoadPending()
        {
            if (pending == null) return;
            var name = pending;
            pending = null;
            Engine.ClearScene();
            if (Loader != null) Loader(name);
        }
    }
}
