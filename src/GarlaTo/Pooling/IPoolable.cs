using UnityEngine;

namespace GarlaTo.Pooling
{
	/// <summary>
	/// An object that remembers the prefab GenericPooling made it from, so it can be pushed back
	/// onto that prefab's pool.
	/// </summary>
	public interface IPoolable
	{
		GameObject Origin { get; set; }
	}
}
