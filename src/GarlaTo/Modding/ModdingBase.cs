using GarlaTo.Toolset;
using UnityEngine;
using GarlaTo.Common;
using GarlaTo.Gameplay;

namespace GarlaTo.Modding
{
	/// <summary>
	/// Shared base for mod behaviours, carrying their modTag.
	/// </summary>
	public class ModdingBase : BSObjectBehaviour {
		public GarlaToTag modTag;
	}
	
}
