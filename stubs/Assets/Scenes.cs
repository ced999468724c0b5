// Stand-in for UnityEngine.SceneManagement: scenes are registered by the host as code that builds their objects.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static partial class Host
    {
        static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        static readonly List<(string name, AsyncOperation op)> sSceneLoads = new List<(string, AsyncOperation)>();
        static readonly bool sScenesHooked = HookScenes();

        static bool HookScenes()
        {
            AddHook(HostStage.EarlyUpdate, AdvanceSceneLoads);
            onReset += () => { sScenes.Clear(); sSceneLoads.Clear(); SceneManager.sActive = default; ClearAssets(); };
            return true;
        }

        /// <summary>Registers a scene by name as code that builds its objects.</summary>
        public static void RegisterScene(string name, Action build)
        {
            sScenes[name] = build;
        }

        /// <summary>Switches to a registered scene at once, as the first scene of a run.</summary>
        public static void LoadScene(string name) => SwitchScene(name);

        internal static bool HasScene(string name) => sScenes.ContainsKey(name);

        internal static void BeginSceneLoad(string name, AsyncOperation op) => sSceneLoads.Add((name, op));

        static void AdvanceSceneLoads()
        {
            foreach (var load in sSceneLoads.ToArray())
            {
                // Loading takes two frames; the scene then waits at 0.9 until activation is allowed.
                load.op.progress = Mathf.Min(0.9f, load.op.progress + 0.45f);
                if (load.op.progress < 0.9f || !load.op.allowSceneActivation) continue;
                sSceneLoads.Remove(load);
                SwitchScene(load.name);
                load.op.progress = 1f;
                load.op.isDone = true;
            }
        }

        static void SwitchScene(string name)
        {
            DestroySceneObjects();
            SceneManager.sActive = new Scene(name);
            sScenes[name]();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static partial class SceneManager
    {
        internal static Scene sActive;

        /// <summary>
        /// Before any scene is switched to, this gives a default Scene with a null name; Unity
        /// always has an active scene.
        /// </summary>
        public static Scene GetActiveScene() => sActive;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Host.HasScene(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            Host.BeginSceneLoad(sceneName, op);
            return op;
        }
    }
}
