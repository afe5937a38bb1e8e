// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager and Scene; the host registers what each scene holds. Not Unity's code; written from what src calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(int index) { buildIndex = index; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        internal static readonly List<(int index, LoadSceneMode mode)> pending = new List<(int, LoadSceneMode)>();
        internal static Scene active = new Scene(0);

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Unity carries out the load at the next frame on its own; here the request only waits in
        /// pending until the host calls ProcessPending.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!scenes.ContainsKey(sceneBuildIndex)) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded"); return; }
            pending.Add((sceneBuildIndex, mode));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Only a registered scene name matches, compared exactly; Unity's LoadScene(string)
            // also accepts a scene path.
            var s = scenes.Where(p => p.Value.name == sceneName).Select(p => (int?)p.Key).FirstOrDefault();
            if (s == null) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded"); return; }
            pending.Add((s.Value, mode));
        }

        internal static void ProcessPending()
        {
            var loads = pending.ToArray();
            pending.Clear();
            foreach (var (index, mode) in loads)
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var g in GameObject.all.ToArray())
                        if (!g.destroyed && g.transform.parent == null && !g.dontDestroy) g.DestroyTree(true);
                    active = new Scene(index);
                }
                scenes[index].build();
            }
        }
    }
}
