/*
 * Plays a looping, non-spatial ambient sound while the scene's AudioListener is inside a box,
 * which is a unit cube in this object's local space and so follows its position, rotation and
 * scale. Each frame, Update converts the listener's world position into local coordinates and sets
 * up the box and the AudioSource; this runs in edit mode too. In play mode it then fades the
 * volume toward a target while the listener is inside, and toward zero while outside. A static
 * list of enabled areas lets EncapsulatedAreas return every area that currently contains the
 * listener.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(AudioSource))]
public class AmbienceArea : BSObjectBehaviour
{
	/// <summary>
	/// Shared by all areas; looked up in OnEnable and again in Update while it is still missing.
	/// </summary>
	protected static AudioListener mainListener;
	public AudioListener outListener;

	
	public bool debugMode;
	public bool debugTrigger;

	[Tooltip("Audio Fade Speed")]
	public float fadeSpeed = 1;
	[Tooltip("Color of the area (for visual designing only)")]
	public Color areaColor = Color.yellow;

	[Tooltip("Audio multiplier of the area")]
	[Range(0, 2)]
	public float audioMultiplier = 1;

	public AmbienceAreaManager.AmbientColor overridedAmbientColor = new AmbienceAreaManager.AmbientColor();
	protected AudioSource audioSource;
	protected Bounds areaBound = new Bounds();
	protected Vector3 listenerPos;

	
	static List<AmbienceArea> allActiveAreas = new List<AmbienceArea>();
	public static AmbienceArea[] EncapsulatedAreas()
	{
		// Each area tests the listener position stored by its own last Update.
		AmbienceArea[] areas = allActiveAreas.FindAll(item => item.IsTriggred).ToArray();

		return areas;
	}
	
	public bool IsTriggred
	{
		get
		{
			// listenerPos is in local space and areaBound is the unit cube at the origin, so this
			// tests the transformed box; with scale (10,4,10), local x 0.4 is 4 world units out
			// and counts as inside.
			return areaBound.Contains(listenerPos);
		}
	}

	void OnEnable()
	{
		if (!mainListener)
			mainListener = FindObjectOfType<AudioListener>();

		if (!audioSource)
		{
			audioSource = this.AcquireComponent<AudioSource>();
		}

		if (!allActiveAreas.Contains(this))
		{
			allActiveAreas.Add(this);
		}
	}

	void OnDrawGizmos()
	{
		if (debugMode)
		{
			Gizmos.color = Color.magenta;
		}
		Gizmos.color = areaColor;
		// With the object's matrix, the unit cube is drawn over the same box that IsTriggred
		// tests.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);

		if (debugMode)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(listenerPos, 0.1F);

			Gizmos.DrawWireCube(areaBound.center, areaBound.size);
		}
	}

	void Start()
	{
		// Starting silent lets Update fade the sound in.
		audioSource.volume = 0;
		audioSource.Play();
	}

	void Update()
	{
		debugTrigger = IsTriggred;
		outListener = mainListener;
		if (mainListener)
			listenerPos = transform.InverseTransformPoint(mainListener.transform.position);	

		audioSource.spatialBlend = 0;
		audioSource.loop = true;
		areaBound.center = Vector3.zero;
		areaBound.size = Vector3.one;
		// Half the scale's diagonal: lossyScale (4,4,2) halves to (2,2,1), whose magnitude is 3.
		audioSource.maxDistance = (transform.lossyScale / 2).magnitude;
		audioSource.minDistance = ((Mathf.Abs(transform.lossyScale.x) + Mathf.Abs(transform.lossyScale.y) + Mathf.Abs(transform.localScale.z)) / 3) / 2;
		if (!Application.isPlaying)
			return;
		
		if (!mainListener)
			mainListener = FindObjectOfType<AudioListener>();
		if (mainListener)
		{
			if (IsTriggred)
			{
				if (!audioSource.isPlaying)
					audioSource.Play();
				// Each frame closes a fraction of the gap equal to fadeSpeed × deltaTime, which is
				// 1/60 at fadeSpeed 1 and 60 fps; the target is the soundVolume setting, or 1
				// without GameSettings, times audioMultiplier.
				audioSource.volume = Mathf.Lerp(audioSource.volume, (GameSettings.Instance ? GameSettings.Instance.audioSettings.soundVolume : 1) * audioMultiplier, fadeSpeed * Time.deltaTime);
			}
			else
			{
				audioSource.volume = Mathf.Lerp(audioSource.volume, 0, fadeSpeed * Time.deltaTime);
			}
		}
	}


	void OnDisable()
	{
		// A predicate removal drops every copy of this area.
		allActiveAreas.RemoveAll(item => item == this);
	}

	void OnDestroy()
	{
		allActiveAreas.RemoveAll(item => item == this);
	}
}
