/*
 * A Weapon whose lifecycle, fire and reload methods all defer to the base class, with the targeted
 * overloads collapsed into their parameterless forms.
 */
using UnityEngine;

public class PoleDeployer : Weapon {

	public PoleDeployer() {
	}

	protected override void Awake () {
		base.Awake ();
	}

	protected override void Start () {
		base.Start ();
	}
		
	protected override void Update () {
		base.Update ();
	}

	public override bool fire () {
		return base.fire ();
	}

	public override bool fire (Vector3 pos)
	{
		// Position arguments are dropped; both targeted overloads go through the parameterless
		// fire.
		return fire ();
	}

	public override bool fire (Vector3 pos, Vector3 overridedFirePos)
	{
		return fire ();
	}

	public override void reload () {
		base.reload ();
	}

	public override void reload (Transform otherHand) {
		// otherHand is discarded and the parameterless reload runs instead.
		reload ();
	}
}
