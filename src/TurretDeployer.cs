/*
 * A Weapon subclass that adds nothing beyond an empty public constructor.
 */
using UnityEngine;

public class TurretDeployer : Weapon {

	public TurretDeployer() {
	}

}
