/*
 * Orbits this object around a target from mouse movement, keeps it facing the target with world
 * up, and pulls it closer when it is beyond maxDistance.
 */
using UnityEngine;

public class BasicCamera : MonoBehaviour {
	public Transform looktAtObject;
	public float maxDistance;
	public float sensitivityX;
	public float sensitivityY;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		Vector3 center;
		float offsetX = Input.GetAxis ("Mouse X");
		float offsetY = Input.GetAxis ("Mouse Y");

		center = looktAtObject.position;

		offsetX *= sensitivityX;
		offsetY *= sensitivityY;


		// Angles are in degrees: axis value times sensitivity times frame time; Y is negated
		// around the local right axis.
		transform.RotateAround (center, transform.up,    offsetX * Time.deltaTime);
		transform.RotateAround (center, transform.right, -offsetY * Time.deltaTime);


		Vector3 distance;
		Quaternion tempQuateRotate = transform.rotation;
		tempQuateRotate.Set (
			Mathf.Clamp (transform.rotation.x, -251.32742f,  251.32742f),
			Mathf.Clamp (transform.rotation.y, 0,  360),
			0,
			0
		);

		transform.LookAt (
			center,
			Vector3.up);

		distance = transform.position - center;
		if (distance.magnitude > maxDistance) {
			// After LookAt, local +z points at the target, so this closes in by distance times
			// frame time, e.g. 20 units away at 60 fps moves about 0.33 units.
			transform.Translate (new Vector3 (0, 0,  distance.magnitude * Time.deltaTime));
		}

	}
}
