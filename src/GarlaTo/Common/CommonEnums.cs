namespace GarlaTo.Common
{
	/// <summary>
	/// What a character, weapon or item is: the playable characters, the weapons' items, and Other
	/// for anything else. none (0) marks an untagged weapon.
	/// </summary>
	public enum GarlaToTag
	{
		none,
		Other,
		Temiko,
		Trianga,
		Quadra,
		Pentaga,
		Pole,
		Turret,
		DiskDryer,
		DigitalShield
	}

	/// <summary>
	/// Difficulty of the AI players, from the weakest up.
	/// </summary>
	public enum AI_Level
	{
		Weak,
		Regular,
		Hard,
		Expert
	}

	/// <summary>
	/// The attach points of an EquipmentRig.
	/// </summary>
	public enum EquipmentPosition
	{
		Chest,
		Hips,
		LongWeapon,
		Sword,
		ArmShield,
		LeftGun,
		RightGun,
		Grenade,
		Magazine
	}

	/// <summary>
	/// How a character turns its head: by its own code, by an animator layer, or by the animator's
	/// look-at.
	/// </summary>
	public enum HeadControlMode
	{
		SelfImplement,
		AnimatorLayer,
		AnimatorLookAt
	}

	/// <summary>
	/// Network.Instantiate groups. Characters, player viewers and balloons use groups 0, 1 and 2
	/// (NetStart holds back 0 and 2 while a client loads); the game rule's RPC manager has its own.
	/// </summary>
	public enum BSDataGroup
	{
		GameRule = 3
	}
}
