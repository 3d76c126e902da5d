using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the blend shapes of the SkinnedMeshRenderer beside it: each MorphTarget names a blend
/// shape and holds its weight as a fraction, percent 1 being the full shape.
/// </summary>
[RequireComponent(typeof(SkinnedMeshRenderer))]
public class MorphMaster : MonoBehaviour
{
	public List<MorphTarget> morphs = new List<MorphTarget>();
	/// <summary>
	/// Passed to the renderer's updateWhenOffscreen, so the morphed mesh also updates off screen.
	/// </summary>
	public bool updateWhenOffScreen;

	/// <summary>
	/// Sets every named blend shape to its morph's percent; names the mesh lacks are skipped.
	/// </summary>
	public void ApplyMorphs()
	{
		SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
		skin.updateWhenOffscreen = updateWhenOffScreen;
		foreach (MorphTarget morph in morphs)
		{
			int index = skin.sharedMesh.GetBlendShapeIndex(morph.morphName);
			if (index >= 0)
			{
				skin.SetBlendShapeWeight(index, morph.percent * 100f);
			}
		}
	}
}

/// <summary>
/// One blend shape of a MorphMaster, with its weight and the range FacialDriver keeps it in.
/// </summary>
[Serializable]
public class MorphTarget
{
	public string morphName = string.Empty;
	public float percent;
	public float min = 0;
	public float max = 1;
}
