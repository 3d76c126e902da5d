/*
 * Groups footstep, run, jump and touch clips with a volume into a serializable set. ReplaceSounds
 * overlays an override set onto a default set list by list, and Validate cleans both sets first.
 * GetRandomClipFromList picks a clip from one list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarlaTo
{
	[System.Serializable]
	public class EnvironmentSounds
	{
		public float overridedVolume = 1;

		public List<AudioClip> walkSounds = new List<AudioClip>();
		public List<AudioClip> runSounds = new List<AudioClip>();
		public List<AudioClip> jumpUpSounds = new List<AudioClip>();
		public List<AudioClip> touchSounds = new List<AudioClip>();


		public static EnvironmentSounds ReplaceSounds(EnvironmentSounds inputSounds, EnvironmentSounds defaultSounds)
		{
			// If either set is null, the other is returned as it is, with no cleanup.
			if (inputSounds == null && defaultSounds == null)
				return null;
			if (inputSounds == null)
				return defaultSounds;
			if (defaultSounds == null)
				return inputSounds;

			
			// Both inputs are changed in place: null clips are removed, null lists are replaced
			// and volume is clamped to at least zero.
			inputSounds.Validate();
			defaultSounds.Validate();
			// Volume always comes from the input. Each list is the input's own list if it still
			// has clips after cleanup, otherwise the default's list, so the result shares list
			// objects with its sources.
			return new EnvironmentSounds()
			{
				overridedVolume = inputSounds.overridedVolume,
				walkSounds = ReplaceList(inputSounds.walkSounds, defaultSounds.walkSounds),
				runSounds = ReplaceList(inputSounds.runSounds, defaultSounds.runSounds),
				jumpUpSounds = ReplaceList(inputSounds.jumpUpSounds, defaultSounds.jumpUpSounds),
				touchSounds = ReplaceList(inputSounds.touchSounds, defaultSounds.touchSounds),
			};
		}

		static List<AudioClip> ReplaceList(List<AudioClip> inputs, List<AudioClip> defaults)
		{
			return inputs.Count > 0 ? inputs : defaults;
		}

		public void Validate()
		{
			if (walkSounds == null)
				walkSounds = new List<AudioClip>();
			else
				walkSounds.RemoveAll(item => item == null);
			if (runSounds == null)
				runSounds = new List<AudioClip>();
			else
				runSounds.RemoveAll(item => item == null);
			if (jumpUpSounds == null)
				jumpUpSounds = new List<AudioClip>();
			else
				jumpUpSounds.RemoveAll(item => item == null);
			if (touchSounds == null)
				touchSounds = new List<AudioClip>();
			else
				touchSounds.RemoveAll(item => item == null);

			overridedVolume = Mathf.Clamp(overridedVolume, 0, Mathf.Infinity);
		}

		public static AudioClip GetRandomClipFromList(List<AudioClip> input)
		{
			if (input == null)
				return null;
			if (input.Count <= 0)
				return null;

			// The integer Random.Range excludes its maximum, so the index stays within 0 to
			// Count-1.
			return input[Random.Range(0, input.Count)];
		}
	}
}
