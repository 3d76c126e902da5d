/*
 * Aims at a target and fires a WaterBalloon on a repeating timer. Each frame, Update asks
 * Utils.AITargetPosition for the aim point from the barrels to the target, moves a collider-free
 * sphere marker there and turns to face it. When fireNow is set, Update starts Fire, which waits
 * timeout seconds, re-arms fireNow and spawns a bullet at the barrels aimed at the latest aim
 * point.
 */
using UnityEngine;
using System.Collections;

public class TestingFireAngle : MonoBehaviour {
	public WaterBalloon wb;
	public Transform target;
	public Transform barrels;
	private GameObject targetMarker;
	public float timeout = 1.0f;
	private bool fireNow = true;
	private Vector3 firePos = new Vector3 ();

	IEnumerator Fire(float delay)
	{
		yield return new WaitForSeconds (timeout);
		fireNow = true;
		
		WaterBalloon newBullet = WaterBalloon.NewBullet(wb, barrels.position, this.transform.rotation);
		newBullet.transform.position = barrels.position;
		newBullet.setTargetPosition (firePos);
		newBullet.transform.parent = gameObject.transform;
		newBullet.gameObject.SetActive(true);
		newBullet.ResetMe ();
	}
	
	// Use this for initialization
	void Start () {
		targetMarker = GameObject.CreatePrimitive (PrimitiveType.Sphere);
		if (targetMarker.GetComponent<Collider> ())
		{
			targetMarker.GetComponent<Collider>().enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		firePos = Utils.AITargetPosition (barrels.position, target.position, wb);
		targetMarker.transform.position = firePos;
		
		this.transform.LookAt (firePos);
		if (fireNow)
		{
			StartCoroutine(Fire(timeout));
			// Clearing the flag keeps one Fire coroutine pending at a time, giving one shot every
			// timeout seconds.
			fireNow = false;
		}
	}
}
