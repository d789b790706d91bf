// Stands in for Unity's engine (UnityEngine.SceneManagement): scenes — a load runs the builder the host registered, else gives an empty scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    sealed class SceneData
    {
        static int s_NextHandle;
        internal readonly string Name;
        internal readonly int BuildIndex, Handle = ++s_NextHandle;
        internal SceneData(string name, int buildIndex) { Name = name; BuildIndex = buildIndex; }
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public string name => m_Data?.Name;
        public int handle => m_Data?.Handle ?? 0;
        public bool Equals(Scene other) => m_Data == other.m_Data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        sealed class Pending { internal string Name; internal LoadSceneMode Mode; internal AsyncOperation Op; }
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<string> s_BuildOrder = new List<string>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad", -1);
        internal static SceneData ActiveSceneData { get; private set; } = Initial();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        static SceneData Initial() { var s = new SceneData("", -1); s_Loaded.Add(s); return s; }

        /// <summary>Stand-in own: the code that builds the scene's objects when it is loaded (its build index is the order of registration).</summary>
        public static void RegisterSceneBuilder(string sceneName, Action build)
        {
            s_Builders[sceneName] = build;
            if (!s_BuildOrder.Contains(sceneName)) s_BuildOrder.Add(sceneName);
        }

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);

        /// <summary>Like Unity, the load happens at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // progress reads 0.9 from the moment of the call, whereas Unity's rises toward it
            // while loading. The scene itself is built only when ProcessPending reaches it.
            var op = new AsyncOperation { progress = 0.9f };
            s_Pending.Add(new Pending { Name = sceneName.Split('/').Last(), Mode = mode, Op = op });
            return op;
        }

        static void Unload(SceneData data)
        {
            foreach (var go in GameObject.SceneObjects().Where(g => g.transform.parent == null && g.m_Scene == data).ToList()) Object.DestroyNow(go);
            s_Loaded.Remove(data);
            if (ActiveSceneData == data) ActiveSceneData = s_Loaded.FirstOrDefault() ?? Initial();
            sceneUnloaded?.Invoke(new Scene(data));
        }

        /// <summary>Called by the Player at the start of a frame: performs the loads whose activation is allowed, in order.</summary>
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0 && s_Pending[0].Op.allowSceneActivation)
            {
                var p = s_Pending[0];
                s_Pending.RemoveAt(0);
                if (p.Mode == LoadSceneMode.Single)
                    foreach (var old in s_Loaded.ToList()) Unload(old);
                var data = new SceneData(p.Name, s_BuildOrder.IndexOf(p.Name));
                s_Loaded.Add(data);
                if (p.Mode == LoadSceneMode.Single || ActiveSceneData == null) ActiveSceneData = data;
                var previous = ActiveSceneData;
                ActiveSceneData = data;
                if (s_Builders.TryGetValue(p.Name, out var build))
                    try { build(); } catch (Exception e) { Debug.LogException(e); }
                else Debug.Log("SceneManager: scene '" + p.Name + "' has no builder; it is empty.");
                ActiveSceneData = p.Mode == LoadSceneMode.Single ? data : previous;
                if (p.Mode == LoadSceneMode.Single) Time.LevelLoaded();
                sceneLoaded?.Invoke(new Scene(data), p.Mode);
                if (p.Mode == LoadSceneMode.Single)
                    foreach (var mb in Player.s_Behaviours.ToArray())
                        if (Object.IsAlive(mb) && mb.isActiveAndEnabled) Messages.Call(mb, "OnLevelWasLoaded", data.BuildIndex);
                p.Op.Finish();
            }
        }

        internal static void Reset()
        {
            s_Builders.Clear(); s_BuildOrder.Clear(); s_Loaded.Clear(); s_Pending.Clear();
            ActiveSceneData = Initial();
        }
    }
}
