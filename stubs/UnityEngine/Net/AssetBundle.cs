// Stand-in for Unity's AssetBundle, AssetBundleManifest, AsyncOperation, AssetBundleCreateRequest and AssetBundleRequest: bundle files are read from disk as the plain container of AssetBundleContent.cs (Unity's packed format is not decoded); other typed loads give blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }

        internal override bool KeepWaiting() { return !m_IsDone; }

        internal void Complete()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_AssetBundle;

        public AssetBundle assetBundle { get { return m_AssetBundle; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    public class AssetBundleManifest : Object
    {
    }

    /// <summary>A bundle file that has been read. It lists the assets and scenes of its plain container (AssetBundleContent.cs);
    /// a prefab asset loads as its GameObject, an untyped load of anything else finds nothing, and a typed load gives a blank object of that type.</summary>
    public partial class AssetBundle : Object
    {
        static readonly HashSet<string> s_LoadedPaths = new HashSet<string>(StringComparer.Ordinal);

        string m_Path;
        byte[] m_Data;
        readonly List<Object> m_LoadedAssets = new List<Object>();

        public bool isStreamedSceneAssetBundle { get { return m_Scenes.Count > 0; } }

        public static AssetBundle LoadFromFile(string path)
        {
            string full;
            try
            {
                full = Path.GetFullPath(path);
            }
            catch (Exception)
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (!File.Exists(full))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (s_LoadedPaths.Contains(full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            byte[] data;
            try
            {
                data = File.ReadAllBytes(full);
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to read archive file: " + path + " (" + e.Message + ")");
                return null;
            }
            s_LoadedPaths.Add(full);
            var bundle = new AssetBundle { m_Path = full, m_Data = data };
            bundle.name = Path.GetFileName(full);
            bundle.ReadContent(data);
            s_Live.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            request.m_AssetBundle = LoadFromFile(path);
            request.Complete();
            return request;
        }

        public string[] GetAllAssetNames()
        {
            return m_Assets.Keys.Select(k => k.ToLowerInvariant()).ToArray();
        }

        public string[] GetAllScenePaths()
        {
            return m_Scenes.Keys.ToArray();
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest();
            request.m_Asset = LoadAsset(name, type);
            request.Complete();
            return request;
        }

        Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed)
            {
                Debug.LogError("The AssetBundle has been unloaded.");
                return null;
            }
            GameObject prefab = Prefab(name ?? "");
            if (prefab != null) return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : type.IsInstanceOfType(prefab) ? prefab : null;
            Object blank = Blank(type);
            if (blank == null) return null;
            blank.name = Path.GetFileNameWithoutExtension(name ?? "");
            m_LoadedAssets.Add(blank);
            return blank;
        }

        /// <summary>An empty object of the asked type, where one can exist outside a scene (no GameObject or component).</summary>
        static Object Blank(Type type)
        {
            if (type == null || type == typeof(Object) || type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            try
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }

        /// <summary>Releases the bundle (the object is destroyed); with true, what was loaded from it is destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Destroyed) return;
            s_LoadedPaths.Remove(m_Path);
            s_Live.Remove(this);
            m_Data = null;
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_LoadedAssets) DestroyImmediate(asset);
            }
            m_LoadedAssets.Clear();
            DestroyImmediate(this);
        }
    }
}
