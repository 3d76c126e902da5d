// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are names; loading one unloads what is not DontDestroyOnLoad and the host fills the new, empty scene.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    // The delegate type of SceneManager.sceneLoaded.
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>A loaded scene, known by its name. A Scene that names no loaded scene is invalid.</summary>
    public struct Scene
    {
        readonly string m_Name;

        internal Scene(string name)
        {
            m_Name = name;
        }

        public string name { get { return m_Name; } }
        public string path { get { return m_Name == null ? "" : SceneManager.PathOf(m_Name); } }

        /// <summary>The scene's top-level objects, inactive ones too; DontDestroyOnLoad objects belong to no loaded scene.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            if (m_Name == null) return roots.ToArray();
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || go.m_DontDestroyOnLoad || go.transform.parent != null) continue;
                if (go.m_Scene == m_Name) roots.Add(go);
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        // Loaded scenes in load order: name -> path. The active scene is Engine.ActiveSceneName.
        static readonly List<KeyValuePair<string, string>> s_Loaded = new List<KeyValuePair<string, string>>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static void EnsureActiveListed()
        {
            string active = Engine.ActiveSceneName ?? "";
            if (s_Loaded.FindIndex(p => p.Key == active) < 0) s_Loaded.Insert(0, new KeyValuePair<string, string>(active, PathFor(active)));
        }

        /// <summary>"Beach" is the scene Assets/Scenes/Beach.unity (the game's scene folder); a path names itself.</summary>
        static string PathFor(string nameOrPath)
        {
            if (string.IsNullOrEmpty(nameOrPath)) return "";
            if (nameOrPath.Contains("/") || nameOrPath.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) return nameOrPath;
            return "Assets/Scenes/" + nameOrPath + ".unity";
        }

        static string NameFor(string nameOrPath)
        {
            if (string.IsNullOrEmpty(nameOrPath)) return "";
            return nameOrPath.Contains("/") || nameOrPath.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(nameOrPath) : nameOrPath;
        }

        internal static string PathOf(string name)
        {
            EnsureActiveListed();
            int i = s_Loaded.FindIndex(p => p.Key == name);
            return i >= 0 ? s_Loaded[i].Value : "";
        }

        public static Scene GetActiveScene()
        {
            EnsureActiveListed();
            return new Scene(Engine.ActiveSceneName ?? "");
        }

        public static Scene GetSceneByName(string name)
        {
            EnsureActiveListed();
            int i = s_Loaded.FindIndex(p => p.Key == name);
            return i >= 0 ? new Scene(s_Loaded[i].Key) : default(Scene);
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            EnsureActiveListed();
            int i = s_Loaded.FindIndex(p => string.Equals(p.Value, scenePath, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? new Scene(s_Loaded[i].Key) : default(Scene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        /// <summary>Single: destroys everything not kept with DontDestroyOnLoad and makes a new, empty active scene.
        /// Additive: adds an empty scene next to the loaded ones. A scene of a loaded bundle gets the bundle's objects; then sceneLoaded is raised and the host fills the scene.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            EnsureActiveListed();
            string name = NameFor(sceneName);
            var entry = new KeyValuePair<string, string>(name, PathFor(sceneName));
            if (mode == LoadSceneMode.Single)
            {
                Engine.UnloadScene();
                s_Loaded.Clear();
                s_Loaded.Add(entry);
                Engine.ActiveSceneName = name;
                Time.LevelLoaded();
            }
            else
            {
                s_Loaded.RemoveAll(p => p.Key == name);
                s_Loaded.Add(entry);
            }
            AssetBundle.BuildScene(sceneName, name);
            RaiseSceneLoaded(new Scene(name), mode);
        }

        static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    ((UnityAction<Scene, LoadSceneMode>)d)(scene, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Destroys the named scene's objects and forgets it. The last loaded scene cannot be unloaded.</summary>
        public static bool UnloadScene(string sceneName)
        {
            EnsureActiveListed();
            string name = NameFor(sceneName);
            int i = s_Loaded.FindIndex(p => p.Key == name);
            if (i < 0 || s_Loaded.Count == 1) return false;
            foreach (GameObject root in new Scene(name).GetRootGameObjects()) Object.DestroyImmediate(root);
            s_Loaded.RemoveAt(i);
            if (Engine.ActiveSceneName == name) Engine.ActiveSceneName = s_Loaded[0].Key;
            return true;
        }
    }
}
