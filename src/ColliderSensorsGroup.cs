using UnityEngine;

/// <summary>
/// Collider sensors group.
/// </summary>
public class ColliderSensorsGroup : MonoBehaviour {
	/// <summary>
	/// The upper fwd sensor.
	/// </summary>
	public ColliderSensor upperFwdSensor;
	/// <summary>
	/// The forward sensor.
	/// </summary>
	public ColliderSensor forwardSensor;
	/// <summary>
	/// The lower fwd sensor.
	/// </summary>
	public ColliderSensor lowerFwdSensor;
	/// <summary>
	/// The ground sensor.
	/// </summary>
	public ColliderSensor groundSensor;
}
