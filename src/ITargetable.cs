using UnityEngine;

/// <summary>
/// Something the AI can aim at.
/// </summary>
public interface ITargetable
{
	bool IsTargetableBy(int team);

	/// <summary>
	/// The component implementing this interface.
	/// </summary>
	Component ImplementedComponent { get; }

	Vector3 nextPossiblePos();

	/// <summary>
	/// Where the target will be after a bullet's flight time.
	/// </summary>
	Vector3 nextPossiblePos(float bulletTime);
}
