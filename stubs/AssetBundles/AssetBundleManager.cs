// Stand-in for the pieces of Unity's AssetBundleManager sample that src/AssetBundles builds on: AssetBundleManager (the manifest slot and the bundles it has read) and AssetBundleLoadAssetOperationFull (loads one asset from a bundle file under ./AssetBundles).
// The sample's operation base classes live in src/AssetBundles, which this assembly cannot see, so the operation here is its own IEnumerator: a coroutine that yields it waits until IsDone, as with the game's operations.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    public static class AssetBundleManager
    {
        /// <summary>Folder, relative to the working directory, that bundles are read from.</summary>
        internal const string BundleFolder = "AssetBundles";

        private static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();

        public static AssetBundleManifest AssetBundleManifestObject { get; set; }

        /// <summary>The bundle of that name, read from its file the first time it is asked for; null with an error when it cannot be read.</summary>
        internal static AssetBundle GetLoadedAssetBundle(string bundleName, out string error)
        {
            error = null;
            AssetBundle bundle;
            if (loaded.TryGetValue(bundleName, out bundle) && bundle != null)
            {
                return bundle;
            }
            string path = System.IO.Path.Combine(BundleFolder, bundleName);
            bundle = System.IO.File.Exists(path) ? AssetBundle.LoadFromFile(path) : null;
            if (bundle == null)
            {
                error = "Failed to load asset bundle " + bundleName + " from " + path;
                return null;
            }
            loaded[bundleName] = bundle;
            return bundle;
        }
    }

    public class AssetBundleLoadAssetOperationFull : IEnumerator
    {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected System.Type m_Type;
        protected string m_DownloadingError;
        protected AssetBundleRequest m_Request;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, System.Type type)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        /// <summary>Starts the asset request once the bundle is available; true while there is still work to do.</summary>
        public virtual bool Update()
        {
            if (m_Request != null || m_DownloadingError != null)
            {
                return false;
            }
            AssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle == null)
            {
                Debug.LogError(m_DownloadingError);
                return false;
            }
            m_Request = bundle.LoadAssetAsync(m_AssetName, m_Type);
            return false;
        }

        /// <summary>Done when the request finished, or when the bundle could not be read.</summary>
        public virtual bool IsDone()
        {
            if (m_Request == null && m_DownloadingError != null)
            {
                return true;
            }
            return m_Request != null && m_Request.isDone;
        }

        public virtual T GetAsset<T>() where T : Object
        {
            if (m_Request != null && m_Request.isDone)
            {
                return m_Request.asset as T;
            }
            return null;
        }

        public object Current
        {
            get { return null; }
        }

        /// <summary>Each step of a coroutine drives the operation (there is no manager loop to do it), then keeps waiting until it is done.</summary>
        public bool MoveNext()
        {
            Update();
            return !IsDone();
        }

        public void Reset()
        {
        }
    }
}
