using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Finding and joining a game: the LAN discovery NetStart broadcasts and looks up hosts with
		/// (NetStart.Start takes the NetDiscoveryBase on its own object as its netDiscovery).</summary>
		static void LevelJoin(LevelAssets a, List<GameObject> roots)
		{
			roots.Find(root => root.GetComponent<NetStart>()).AddComponent<NetDiscoveryCustom>();
		}

		/// <summary>DummyNetStart's test window alone: Server, Connect and the host field.</summary>
		[Scene("dummynet")]
		static void DummyNet()
		{
			new GameObject("DummyNetStart").AddComponent<DummyStuffs.DummyNetStart>();
		}
	}
}
