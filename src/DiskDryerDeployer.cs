/*
 * A Weapon that mirrors isHeated into the Animator's "Active" flag each frame and, on either
 * reload overload, sets dropMag before the base reload runs.
 */
using UnityEngine;

public class DiskDryerDeployer : Weapon {

	public DiskDryerDeployer() {
	}

	protected override void Awake () {
		base.Awake ();
	}

	protected override void Update () {
		base.Update ();
		if (AnimatorComponent) {
			AnimatorComponent.SetBool ("Active", isHeated ());
		}
	}

	public override void reload () {
		// An empty magazine (0) sets dropMag false; any other count sets it true.
		if (ammoCount == 0) {
			dropMag = false;
		} else {
			dropMag = true;
		}
		base.reload ();
	}

	public override void reload (Transform otherHand) {
		if (ammoCount == 0) {
			dropMag = false;
		} else {
			dropMag = true;
		}
		base.reload (otherHand);
	}

}
