using UnityEngine;
using System.Collections.Generic;
using GarlaTo.Modding;

/// <summary>
/// Collider sensor.
/// </summary>
public class ColliderSensor : MonoBehaviour {
	/// <summary>
	/// The detect trigger.
	/// </summary>
	public bool detectTrigger;

	/// <summary>
	/// The dump to log.
	/// </summary>
	public bool dumpToLog;

	/// <summary>
	/// The collided.
	/// </summary>
	private int collided;

	/// <summary>
	/// The other collider.
	/// </summary>
	private Collider otherCollider;

	/// <summary>
	/// The collided colliders.
	/// </summary>
	private List<Collider> collidedColliders = new List<Collider> ();

	/// <summary>
	/// The contact normal.
	/// </summary>
	private Vector3 contactNormal = Vector3.zero;

	/// <summary>
	/// Gets a value indicating whether this instance is trigger.
	/// </summary>
	/// <value><c>true</c> if this instance is trigger; otherwise, <c>false</c>.</value>
	public bool IsTrigger {
		get {
			// Reading IsTrigger has a side effect: while a collider is still held, a zero count is
			// raised back to 1.
			if (OtherCollider && collided <= 0) {
				collided = 1;
			} 
			return collided > 0;
		}
	}
	/// <summary>
	/// Gets the other collider.
	/// </summary>
	/// <value>The other collider.</value>
	public Collider OtherCollider {
		get {
			// If the held collider is null or destroyed, the oldest tracked collider takes over.
			if (!otherCollider && collidedColliders.Count > 0) {
				otherCollider = collidedColliders[0];
			}
			return otherCollider;
		}
		private set {
			otherCollider = value;
		}
	}
	/// <summary>
	/// Ons the trigger.
	/// </summary>
	/// <returns><c>true</c>, if trigger was oned, <c>false</c> otherwise.</returns>
	/// <param name="other">Other.</param>
	protected virtual bool OnTrigger(Collider other){
		bool ret = true;
		// Trigger colliders are ignored unless detectTrigger is set. Only accepted colliders
		// become OtherCollider and get counted.
		if (!detectTrigger && other.isTrigger) {
			ret = false;
		}
		if (ret) {
			OtherCollider = other;
		}
		return ret;
	}
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="other">Other.</param>
	protected virtual void OnTriggerEnter (Collider other){
		if (OnTrigger (other)) {
			collided++;
			// A collider that enters twice is listed twice, and each exit removes one entry.
			collidedColliders.Add (other);
			if (dumpToLog) {
				Debug.Log (this.name + ": triggered enter with " + other.name);
			}
		}
	}
	/// <summary>
	/// Raises the trigger exit event.
	/// </summary>
	/// <param name="other">Other.</param>
	protected virtual void OnTriggerExit (Collider other){
		// Only colliders accepted on enter are in the list, so only they lower the count.
		if (collidedColliders.Remove (other)) {
			collided--;
		}

		// The count never stays below zero, and once it reaches zero the list is emptied.
		if (collided <= 0) {
			collided = 0;
			collidedColliders.Clear();
		}

		// When the current collider leaves, the next tracked one replaces it.
		if (OtherCollider == other) {
			OtherCollider = null;
			if (collidedColliders.Count > 0) {
				OtherCollider = collidedColliders [0];
			} else {
				collided = 0;
			}
		}
		if (dumpToLog) {
			Debug.Log(this.name + ": trigger exit with " + other.name);
		}
	}
}
