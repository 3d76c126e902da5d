using System;
using UnityEngine.UI;

namespace GarlaTo.UI
{
	/// <summary>
	/// The uGUI prefabs Utils.GenerateGUI instantiates: a Text per label and one control per kind
	/// of field.
	/// </summary>
	[Serializable]
	public class UIPrefabs
	{
		public Text textPrefab;
		public Toggle togglePrefab;
		public Dropdown dropdownPrefab;
		public Slider sliderPrefab;
		public InputField inputFieldPrefab;
	}
}
