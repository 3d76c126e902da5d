using UnityEngine;

/// <summary>
/// Texts about the object it sits on, e.g. a play-mode button: [0] its name, [1] its description.
/// </summary>
public class ObjectDescriptions : MonoBehaviour
{
	[TextArea]
	public string[] descriptions = new string[2];
}
