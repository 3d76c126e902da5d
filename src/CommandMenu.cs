/*
 * Holds nine optional UI button slots laid out as a three-by-three grid, and lets a caller clear
 * every slot and then fill chosen slots with a label and a click handler. Callers such as the
 * radio command menu reset all slots first and then assign only the ones they need, so unused
 * slots stay disabled and blank.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public struct CommandMenu
{
	public Button UpLeftButton;
	public Button UpButton;
	public Button UpRightButton;
	public Button LeftButton;
	public Button CenterButton;
	public Button RightButton;
	public Button DownLeftButton;
	public Button DownButton;
	public Button DownRightButton;

	/// <summary>
	/// Removing listeners keeps handlers from an earlier assignment from firing again, disabling
	/// the Button component stops clicks, and blanking the child Text clears the label. Slots that
	/// are unassigned or destroyed test false under Unity's object check and are skipped.
	/// </summary>
	public void ResetAllButtons()
	{
		if (UpLeftButton)
		{
			UpLeftButton.onClick.RemoveAllListeners();
			UpLeftButton.enabled = false;
			UpLeftButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (UpButton)
		{
			UpButton.onClick.RemoveAllListeners();
			UpButton.enabled = false;
			UpButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (UpRightButton)
		{
			UpRightButton.onClick.RemoveAllListeners();
			UpRightButton.enabled = false;
			UpRightButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (LeftButton)
		{
			LeftButton.onClick.RemoveAllListeners();
			LeftButton.enabled = false;
			LeftButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (CenterButton)
		{
			CenterButton.onClick.RemoveAllListeners();
			CenterButton.enabled = false;
			CenterButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (RightButton)
		{
			RightButton.onClick.RemoveAllListeners();
			RightButton.enabled = false;
			RightButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (DownLeftButton)
		{
			DownLeftButton.onClick.RemoveAllListeners();
			DownLeftButton.enabled = false;
			DownLeftButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (DownButton)
		{
			DownButton.onClick.RemoveAllListeners();
			DownButton.enabled = false;
			DownButton.GetComponentInChildren<Text>().text = string.Empty;
		}
		if (DownRightButton)
		{
			DownRightButton.onClick.RemoveAllListeners();
			DownRightButton.enabled = false;
			DownRightButton.GetComponentInChildren<Text>().text = string.Empty;
		}
	}

	/// <summary>
	/// This adds a listener rather than replacing one, so call ResetAllButtons first. A missing
	/// button is ignored, and the button needs a Text on itself or a child.
	/// </summary>
	public void AssignButton(Button button, string text, UnityEngine.Events.UnityAction onClickAction)
	{
		if (button)
		{
			button.GetComponentInChildren<Text>().text = text;
			button.onClick.AddListener(onClickAction);
			button.enabled = true;
		}
	}
}
