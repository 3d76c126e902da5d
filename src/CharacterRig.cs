using UnityEngine;
using GarlaTo.Common;
using GarlaTo.Modding;

/// <summary>
/// Character rig.
/// </summary>
[RequireComponent(typeof(AnimatorEventReceiver))]
[RequireComponent(typeof(Animator))]
public sealed class CharacterRig : ModdingBase
{
	/// <summary>
	/// The _equipment rig prefab.
	/// </summary>
	public EquipmentRig _equipmentRigPrefab;

	/// <summary>
	/// The _equipment rig.
	/// </summary>
	private EquipmentRig _equipmentRig;

	/// <summary>
	/// The name of the character.
	/// </summary>
	public string characterName = string.Empty;

	public Transform cameraCenter;     // Offset point of camera.
	public Transform overridedHead;    // Override head Transform instead of bone.
	public Transform overridedChest;   // Override chest Transform instead of bone.
	public Transform overridedHips;    // Override hips Transform instead of bone.
	public Transform overridedHandL;   // Override hand_L Transform instead of bone.
	public Transform overridedHandR;   // Override hand_R Transform instead of bone.
	// Choose how the head facing is controled.
	public HeadControlMode headControlMode = HeadControlMode.AnimatorLayer;

	/// <summary>
	/// Gets the equipment rig.
	/// </summary>
	/// <value>The equipment rig.</value>
	public EquipmentRig equipmentRig {
		get {
			return _equipmentRig;
		}
	}
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake (){
		if (_equipmentRigPrefab) {
			// Instantiated as a child of this transform with a zeroed local pose, so the equipment
			// rig starts at the character root and is destroyed with it.
			_equipmentRig = Instantiate(_equipmentRigPrefab.gameObject, transform).GetComponent<EquipmentRig> ();
			_equipmentRig.transform.localPosition = Vector3.zero;
			_equipmentRig.transform.localRotation = Quaternion.identity;
			// This must come after instantiation: the EquipmentRig setter moves its chest and hips
			// points onto this animator's humanoid bones.
			_equipmentRig.characterAnimator = this.AnimatorComponent;
		}
	}

	/// <summary>
	/// Validate this instance.
	/// </summary>
	public void Validate (){
		// Override hands get the fixed names item_L and item_R, whatever they were called in the
		// prefab.
		if (overridedHandL) {
			overridedHandL.name = "item_L";
		}
		if (overridedHandR) {
			overridedHandR.name = "item_R";
		}
	}
}
