/*
 * Defines polled asset-bundle load operations that double as enumerators. MoveNext reports whether
 * IsDone is still false, so a coroutine that yields one keeps waiting until it finishes.
 * Subclasses supply Update and IsDone. The simulation variant hands back a preassigned object at
 * once, and the manifest variant stores its loaded manifest on AssetBundleManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    //abstract class of AssetBundleLoadOperation
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        #region Abstract
        public abstract bool Update();

        public abstract bool IsDone();
        #endregion

        #region IEnumerator
        public object Current
        {
            get
            {
                // Current is always null; the enumerator signals completion only through MoveNext
                // and yields no values.
                return null;
            }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        /// <summary>
        /// Reset does nothing, so an operation cannot be restarted through the enumerator
        /// interface.
        /// </summary>
        public void Reset()
        {
        }

        #endregion
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    //Load from editor
    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
    {
        Object m_SimulatedObject;

        public AssetBundleLoadAssetOperationSimulation(Object simulatedObject)
        {
            m_SimulatedObject = simulatedObject;
        }

        public override T GetAsset<T>()
        {
            // The as cast gives null, rather than throwing, when the simulated object is not a T.
            return m_SimulatedObject as T;
        }

        //These Overrides do not need since the asset is given by the simulation mode.
        public override bool Update()
        {
            return false;
        }

        //These Overrides do not need since the asset is given by the simulation mode.
        public override bool IsDone()
        {
            return true;
        }
    }

	public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
	{
		public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type)
			: base(bundleName, assetName, type)
		{
		}

		public override bool Update()
		{
			base.Update();

			// After the base Update runs, once its request exists and reports isDone the manifest
			// is stored and false is returned; otherwise true.
			if (m_Request != null && m_Request.isDone)
			{
				AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
				return false;
			}
			else
				return true;
		}
	}
}
