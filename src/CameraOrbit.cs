using UnityEngine;

/// <summary>
/// Orbit camera rig: keeps this transform camdistanceProper behind its target, shifted by the
/// shoulder offsets, and turns it with the mouse unless locked. The angles are x (pitch, kept
/// within 80 degrees of level) and y (yaw).
/// </summary>
public class CameraOrbit : MonoBehaviour
{
	public static CameraOrbit Instance { get; private set; }

	public Transform target;
	public bool locked;
	public float camOffsetX;
	public float camOffsetY;
	public float camdistanceProper = 5;

	private float x;
	private float y;

	void Awake()
	{
		Instance = this;
		x = transform.eulerAngles.x;
		y = transform.eulerAngles.y;
	}

	public Vector2 GetXY()
	{
		return new Vector2(x, y);
	}

	public void ManualXY(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	void LateUpdate()
	{
		if (!locked)
		{
			// Degrees per unit of mouse axis, from the gameplay settings.
			float sensitivity = GameSettings.Instance ? GameSettings.Instance.gameplaySettings.mouseSensitivity : 1;
			y += Input.GetAxis("Mouse X") * sensitivity;
			x -= Input.GetAxis("Mouse Y") * sensitivity;
		}
		x = Mathf.Clamp(x > 180 ? x - 360 : x, -80, 80);

		Quaternion rotation = Quaternion.Euler(x, y, 0);
		transform.rotation = rotation;
		if (target)
		{
			transform.position = target.position + rotation * new Vector3(camOffsetX, camOffsetY, -camdistanceProper);
		}
	}
}
