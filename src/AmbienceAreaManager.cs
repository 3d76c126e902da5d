using System;
using UnityEngine;

/// <summary>
/// Fades the scene's ambient light to the override of the ambience area that holds the audio
/// listener, and back to the scene's own ambient light outside every overriding area.
/// </summary>
public class AmbienceAreaManager : MonoBehaviour
{
	/// <summary>
	/// An area's ambient light, used only when overrideAmbient is set.
	/// </summary>
	[Serializable]
	public class AmbientColor
	{
		public bool overrideAmbient;
		public Color ambientLight = Color.gray;
	}

	public float fadeSpeed = 1;
	private Color sceneAmbientLight;

	void Start()
	{
		sceneAmbientLight = RenderSettings.ambientLight;
	}

	void Update()
	{
		Color targetColor = sceneAmbientLight;
		foreach (AmbienceArea area in AmbienceArea.EncapsulatedAreas())
		{
			if (area.overridedAmbientColor.overrideAmbient)
			{
				targetColor = area.overridedAmbientColor.ambientLight;
			}
		}
		RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, targetColor, fadeSpeed * Time.deltaTime);
	}
}
