using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Finding and joining a game: the LAN discovery NetStart broadcasts and looks up hosts with
		/// (NetStart.Start takes the NetDiscoveryBase on its own object as its netDiscovery); the server settings of a
		/// published game, whose hosted games register with the master server; the network prefabs' views observing
		/// their scripts, so the owner streams their state to the other peers.</summary>
		static void LevelJoin(LevelAssets a, List<GameObject> roots)
		{
			GameObject netStart = roots.Find(root => root.GetComponent<NetStart>());
			netStart.AddComponent<NetDiscoveryCustom>();
			netStart.GetComponent<NetStart>().localServerSettings.isPublicServer = true;
			foreach (NetworkView view in a.holder.GetComponentsInChildren<NetworkView>(true))
			{
				MonoBehaviour script = view.GetComponent<BasicCharacterBase>();
				view.observed = script ? script : view.GetComponent<NetPlayerViewer>();
			}
		}

		/// <summary>DummyNetStart's test window alone: Server, Connect and the host field.</summary>
		[Scene("dummynet")]
		static void DummyNet()
		{
			new GameObject("DummyNetStart").AddComponent<DummyStuffs.DummyNetStart>();
		}
	}
}
