using UnityEngine;

/// <summary>
/// Sits on a character's skin, beside its Animator, and passes the animation clips' events on to
/// the character the skin belongs to. Without a receiver the events are dropped.
/// </summary>
public class AnimatorEventReceiver : MonoBehaviour
{
	public BasicCharacterBase receiver;

	void PlayWalkSound(float volumeScale)
	{
		Forward("PlayWalkSound", volumeScale);
	}

	void PlayRunSound(float volumeScale)
	{
		Forward("PlayRunSound", volumeScale);
	}

	void PlayWeaponSoundBolt()
	{
		Forward("PlayWeaponSoundBolt", null);
	}

	void PlayWeaponSoundBoltBack()
	{
		Forward("PlayWeaponSoundBoltBack", null);
	}

	void PlayWeaponSoundReload()
	{
		Forward("PlayWeaponSoundReload", null);
	}

	private void Forward(string eventName, object parameter)
	{
		if (receiver)
		{
			receiver.SendMessage(eventName, parameter, SendMessageOptions.DontRequireReceiver);
		}
	}
}
