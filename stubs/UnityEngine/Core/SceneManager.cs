// Stand-in for UnityEngine.SceneManagement: scenes are plain JSON views (Scenes/<name>.json beside the game,
// from src/Assets/Scenes; the setting UNITY_SCENES may point elsewhere). LoadScene takes effect at the next frame,
// LoadSceneAsync honours allowSceneActivation, UnloadSceneAsync, sceneLoaded/sceneUnloaded, DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>
    /// Unlike Unity's Scene, this one offers no buildIndex, path, rootCount or GetRootGameObjects.
    /// </summary>
    public struct Scene
    {
        readonly SceneRegistry.SceneData m_Data;
        internal Scene(SceneRegistry.SceneData data) { m_Data = data; }

        public string name { get { return m_Data?.name; } }
        public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }
        public bool IsValid() { return m_Data != null; }
        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
        public override bool Equals(object o) { return o is Scene s && s.m_Data == m_Data; }
        public override int GetHashCode() { return m_Data?.handle ?? 0; }
        internal SceneRegistry.SceneData Data { get { return m_Data; } }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static int sceneCount { get { return SceneRegistry.Loaded.Count(s => s != SceneRegistry.DontDestroy); } }
        public static Scene GetActiveScene() { return new Scene(SceneRegistry.Active); }
        public static Scene GetSceneAt(int index) { return new Scene(SceneRegistry.Loaded.Where(s => s != SceneRegistry.DontDestroy).ElementAt(index)); }
        public static Scene GetSceneByName(string name)
        {
            return new Scene(SceneRegistry.Loaded.FirstOrDefault(s => s != SceneRegistry.DontDestroy && s.name == name));
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { SceneRegistry.Queue(sceneName, mode, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            // When the scene file is missing, Queue only logs an error and this still returns an
            // operation that never completes, whereas Unity returns null from LoadSceneAsync.
            SceneRegistry.Queue(sceneName, mode, op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) return null;
            var op = new AsyncOperation();
            SceneRegistry.QueueUnload(scene.Data, op);
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A null object, an unloaded scene or a non-root object is ignored without a message
            // here, while Unity throws an ArgumentException in these cases.
            if (go == null || !scene.isLoaded || go.transform.parent != null) return;
            go.MoveToScene(scene.Data);
        }

        internal static void RaiseLoaded(SceneRegistry.SceneData s, LoadSceneMode mode) { sceneLoaded?.Invoke(new Scene(s), mode); }
        internal static void RaiseUnloaded(SceneRegistry.SceneData s) { sceneUnloaded?.Invoke(new Scene(s)); }
    }

    /// <summary>The engine's list of loaded scenes. The Player calls LoadFirstScene; the rest is driven by the frame loop.</summary>
    public static class SceneRegistry
    {
        internal sealed class SceneData
        {
            internal string name;
            internal int handle;
            internal bool loaded;
            internal readonly List<GameObject> roots = new List<GameObject>();
        }

        sealed class Request { internal string name; internal LoadSceneMode mode; internal AsyncOperation op; internal SceneData unload; }

        static int s_Handles;
        static readonly List<Request> s_Requests = new List<Request>();
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static readonly SceneData DontDestroy = new SceneData { name = "DontDestroyOnLoad", handle = -1, loaded = true };
        static SceneRegistry() { Loaded.Add(DontDestroy); }
        static SceneData s_Active;

        internal static SceneData Active
        {
            get
            {
                if (s_Active == null) { s_Active = new SceneData { name = "", handle = ++s_Handles, loaded = true }; Loaded.Add(s_Active); }
                return s_Active;
            }
            set { s_Active = value; }
        }

        public static string ScenesFolder
        {
            get
            {
                var r = Environment.GetEnvironmentVariable("UNITY_SCENES");
                return string.IsNullOrEmpty(r) ? Path.Combine(AppContext.BaseDirectory, "Scenes") : r;
            }
        }

        /// <summary>Makes the first scene the active one (before BeforeSceneLoad methods run) without building it yet.</summary>
        public static void BeginFirstScene(string name)
        {
            var first = Active;
            first.name = name;
        }

        /// <summary>Builds the first scene's objects, runs their Awake/OnEnable and raises sceneLoaded.</summary>
        public static void LoadFirstScene()
        {
            Populate(Active, LoadSceneMode.Single);
        }

        /// <summary>For the Player: the root objects of every loaded scene, DontDestroyOnLoad included.</summary>
        public static GameObject[] AllRootObjects() { return AllRoots().ToArray(); }

        internal static IEnumerable<GameObject> AllRoots()
        {
            return Loaded.SelectMany(s => s.roots.ToArray()).Where(Object.IsAlive);
        }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (var r in AllRoots().ToArray())
                foreach (var go in Walk(r)) yield return go;
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.m_Children.ToArray())
                foreach (var g in Walk(c.gameObject)) yield return g;
        }

        internal static void Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (!File.Exists(Path.Combine(ScenesFolder, name + ".json")))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_Requests.Add(new Request { name = name, mode = mode, op = op });
        }
        internal static void QueueUnload(SceneData s, AsyncOperation op) { s_Requests.Add(new Request { unload = s, op = op }); }

        /// <summary>Frame start: the synchronous loads asked for during the last frame.</summary>
        internal static void ProcessPending()
        {
            foreach (var r in s_Requests.Where(r => r.op == null).ToArray())
            {
                s_Requests.Remove(r);
                Load(r.name, r.mode);
            }
        }

        /// <summary>Each frame: async loads (one step of progress, then activation when allowed) and unloads.</summary>
        internal static void ProcessAsync()
        {
            foreach (var r in s_Requests.Where(r => r.op != null).ToArray())
            {
                if (r.unload != null)
                {
                    s_Requests.Remove(r);
                    Unload(r.unload);
                    r.op.Complete();
                    continue;
                }
                // Progress jumps to 0.9 after a single frame here, while in Unity it rises
                // gradually as the scene loads in the background before stopping at 0.9 without
                // activation.
                if (r.op.m_Progress < 0.9f) { r.op.m_Progress = 0.9f; continue; }
                if (!r.op.allowSceneActivation) continue;
                s_Requests.Remove(r);
                Load(r.name, r.mode);
                r.op.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in Loaded.Where(s => s != DontDestroy).ToArray()) Unload(s);
            var data = new SceneData { name = name, handle = ++s_Handles };
            Loaded.Add(data);
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Active.loaded) s_Active = data;
            Populate(data, mode);
        }

        static void Populate(SceneData data, LoadSceneMode mode)
        {
            var roots = ViewLoader.LoadScene(Path.Combine(ScenesFolder, data.name + ".json"), data);
            data.loaded = true;
            foreach (var r in roots) if (Object.IsAlive(r)) Lifecycle.Activate(r);
            SceneManager.RaiseLoaded(data, mode);
        }

        static void Unload(SceneData s)
        {
            foreach (var r in s.roots.ToArray()) if (Object.IsAlive(r)) r.DestroyNow();
            s.loaded = false;
            Loaded.Remove(s);
            if (s_Active == s) s_Active = Loaded.FirstOrDefault(x => x != DontDestroy);
            SceneManager.RaiseUnloaded(s);
        }
    }
}
