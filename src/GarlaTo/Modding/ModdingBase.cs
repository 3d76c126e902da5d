/*
 * Extends BSObjectBehaviour with one public GarlaToTag field, modTag.
 */
using UnityEngine;
using GarlaTo.Common;

namespace GarlaTo.Modding
{
	public class ModdingBase : BSObjectBehaviour {
		public GarlaToTag modTag;
	}
	
}
