// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes whose contents the host names.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int handle;
        readonly string sceneName;
        internal Scene(int handle, string name) { this.handle = handle; sceneName = name; }

        public string name { get { return sceneName; } }
        public bool Equals(Scene other) { return handle == other.handle; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
    }

    public static class SceneManager
    {
        static int nextHandle;
        static Scene active;

        /// <summary>
        /// Before any scene has opened, this returns a default Scene with handle 0 and a null name,
        /// while Unity always has an active scene.
        /// </summary>
        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            new AsyncOperation(op => { Engine.LoadSceneNow(sceneName, mode); return true; });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return new AsyncOperation(op =>
            {
                if (!op.allowSceneActivation) { op.progress = 0.9f; return false; }
                Engine.LoadSceneNow(sceneName, mode);
                return true;
            });
        }

        internal static Scene Open(string name, LoadSceneMode mode)
        {
            Scene s = new Scene(++nextHandle, name);
            if (mode == LoadSceneMode.Single) active = s;
            return s;
        }
    }
}
