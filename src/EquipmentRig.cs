/*
 * Holds mount points for a character's equipment and maps an EquipmentPosition to one of them.
 * Setting characterAnimator reparents the chest and hips mounts onto the animator's humanoid bones
 * so they follow the skeleton, and clearing it detaches them again.
 */
using UnityEngine;
using GarlaTo.Common;
using GarlaTo.Modding;

/// <summary>
/// Equipment rig.
/// </summary>
public class EquipmentRig : MonoBehaviour {
	public Transform chest;
	public Transform hips;
	public Transform weapon;
	public Transform sword;
	public Transform armShield;
	public Transform rightGun;
	public Transform leftGun;
	public Transform grenade;
	public Transform mag;
	private Animator _characterAnimator;
	public Animator characterAnimator {
		get {
			return _characterAnimator;
		}
		set {
			_characterAnimator = value;
			if (value) {
				var t = value.GetBoneTransform (HumanBodyBones.Chest);
				// worldPositionStays true keeps each mount's world pose, and a mount is left alone
				// when it or its bone is missing.
				if (chest && t) {
					chest.SetParent (t, true);
				}
				t = value.GetBoneTransform (HumanBodyBones.Hips);
				if (hips && t) {
					hips.SetParent (t, true);
				}
			} else {
				// A null animator sends both mounts to the scene root.
				if (hips) {
					hips.SetParent (null);
				}
				if (chest) {
					chest.SetParent (null);
				}
			}
		}
	}
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake (){
		// includeInactive true also hides renderers on inactive children, so they stay hidden once
		// activated.
		var renders = GetComponentsInChildren<Renderer> (true);
		for (int i = 0; i < renders.Length; i++) {
			renders [i].enabled = false;
		}
	}
	/// <summary>
	/// Gets the equipment transform.
	/// </summary>
	/// <returns>The equipment transform.</returns>
	/// <param name="position">Position.</param>
	public Transform GetEquipmentTransform (EquipmentPosition position){
		switch (position) {
		case EquipmentPosition.Chest:   return chest;
		case EquipmentPosition.Hips:    return hips;
		case EquipmentPosition.LongWeapon:  return weapon;
		case EquipmentPosition.Sword:   return sword;
        case EquipmentPosition.ArmShield: return armShield;
        case EquipmentPosition.LeftGun:  return leftGun;
		case EquipmentPosition.RightGun: return rightGun;
        case EquipmentPosition.Grenade: return grenade;
		case EquipmentPosition.Magazine: return mag;
		}
		// Unlisted positions yield null, so callers must check the result.
		return null;
	}
}
