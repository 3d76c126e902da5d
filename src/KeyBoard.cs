using System;

/// <summary>
/// Key board.
/// </summary>
public class KeyBoard
{
	/// <summary>
	/// The key up.
	/// </summary>
	public float keyUp;

	/// <summary>
	/// The key down.
	/// </summary>
	public float keyDown;

	/// <summary>
	/// The key left.
	/// </summary>
	public float keyLeft;

	/// <summary>
	/// The key right.
	/// </summary>
	public float keyRight;

	/// <summary>
	/// The keyVertical.
	/// </summary>
	public float keyVertical;

	/// <summary>
	/// The keyHorizontal.
	/// </summary>
	public float keyHorizontal;


	/// <summary>
	/// The key jump.
	/// </summary>
	public float keyJump;

	/// <summary>
	/// The key use.
	/// </summary>
	public bool keyUse;

	/// <summary>
	/// The key crouch.
	/// </summary>
	public bool keyCrouch;

	/// <summary>
	/// The key reload.
	/// </summary>
	public bool keyReload;

	/// <summary>
	/// The mouse left.
	/// </summary>
	public bool mouseLeft;

	/// <summary>
	/// The mouse right.
	/// </summary>
	public bool mouseRight;

	/// <summary>
	/// The mouse middle.
	/// </summary>
	public bool mouseMiddle;

	/// <summary>
	/// The weapon mode.
	/// </summary>
	public int weaponMode;

	/// <summary>
	/// Outputs this instance.
	/// </summary>
	/// <returns>The output.</returns>
	public string[] OutPut()
	{
		// Slot 0 is an empty string. After joining with spaces the text starts with a space, and
		// splitting on ' ' puts the fields back at indices 1 to 12.
		string[] result = new string[13];

		result[0] = string.Empty;
		// In this layout slots 1 to 4 hold the four direction keys, and keyReload sits at 11,
		// after the mouse buttons.
		result[1] = keyUp.ToString();
		result[2] = keyDown.ToString();
		result[3] = keyLeft.ToString();
		result[4] = keyRight.ToString();
		result[5] = keyJump.ToString();
		result[6] = keyUse.ToString();
		result[7] = keyCrouch.ToString();
		result[8] = mouseLeft.ToString();
		result[9] = mouseRight.ToString();
		result[10] = mouseMiddle.ToString();
		result[11] = keyReload.ToString();
		result[12] = weaponMode.ToString();

		return result;
	}

	/// <summary>
	/// Outputs the horizontal vertical.
	/// </summary>
	/// <returns>The horizontal vertical.</returns>
	public string[] OutPutHV()
	{
		string[] result = new string[13];

		result[0] = string.Empty;
		// Two decimals are kept, so 0.456 becomes "0.46".
		result[1] = keyVertical.ToString("0.00");
		result[2] = keyHorizontal.ToString("0.00");
		// Slots 3 and 4 hold the literal text null, and the parser never reads them.
		result[3] = "null";
		result[4] = "null";
		result[5] = keyJump.ToString();
		result[6] = keyUse.ToString();
		result[7] = keyCrouch.ToString();
		result[8] = mouseLeft.ToString();
		result[9] = mouseRight.ToString();
		result[10] = mouseMiddle.ToString();
		result[11] = keyReload.ToString();
		result[12] = weaponMode.ToString();

		return result;
	}

	/// <summary>
	/// Inputs from string.
	/// </summary>
	/// <returns>The from string.</returns>
	/// <param name="input">Input.</param>
	public static KeyBoard InputFromString (string input){
		// The input needs at least 13 fields after the split, otherwise indexing throws. Each
		// doubled space adds an empty field and moves the later fields along.
		string[] split = input.Split (new char[]{ ' ' });
		return InputFromStringHV (split);
	}

	/// <summary>
	/// Inputs from string.
	/// </summary>
	/// <returns>The from string H.</returns>
	/// <param name="input">Input.</param>
	public static KeyBoard InputFromStringHV (string[] input){
		KeyBoard keyboard = new KeyBoard ();

		// A failed TryParse sets the field to 0 or false. bool.TryParse accepts the "True" and
		// "False" that ToString writes.
		if (input [1] != null) {
			float.TryParse (input [1], out keyboard.keyVertical);
		}
		if (input [2] != null) {
			float.TryParse (input [2], out keyboard.keyHorizontal);
		}
		if (input [5] != null) {
			float.TryParse (input [5], out keyboard.keyJump);
		}
		
		if (input [6] != null) {
			bool.TryParse (input [6], out keyboard.keyUse);
		}
		if (input [7] != null) {
			bool.TryParse (input [7], out keyboard.keyCrouch);
		}
		if (input [8] != null) {
			bool.TryParse (input [8], out keyboard.mouseLeft);
		}
		if (input [9] != null) {
			bool.TryParse (input [9], out keyboard.mouseRight);
		}
		if (input [10] != null) {
			bool.TryParse (input [10], out keyboard.mouseMiddle);
		}
		if (input [11] != null) {
			bool.TryParse (input [11], out keyboard.keyReload);
		}
		if (input [12] != null) {
			int.TryParse (input [12], out keyboard.weaponMode);
		}
		return keyboard;
	}

	/// <summary>
	/// Converts to string.
	/// </summary>
	/// <returns>The string.</returns>
	public override string ToString ()
	{
		// This serialises OutPutHV, so a round trip through InputFromString restores the axis
		// values but not keyUp to keyRight. The trailing space adds an extra empty field, which is
		// ignored.
		var result = string.Empty;
		var array = OutPutHV ();
		foreach (var item in array) {
			result += item + " ";
		}
		return result;
	}
}
