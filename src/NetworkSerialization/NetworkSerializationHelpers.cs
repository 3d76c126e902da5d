using System.Reflection;
using UnityEngine;

namespace NetworkSerialization
{
	/// <summary>
	/// Converts NetworkPlayer and NetworkViewID to and from their serializable forms. The engine
	/// keeps their numbers in internal fields (a player's index; a view ID's a, b and c), which are
	/// read and written here by reflection.
	/// </summary>
	public static class NetworkSerializationHelpers
	{
		private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;
		private static readonly FieldInfo playerIndex = typeof(NetworkPlayer).GetField("index", Internal);
		private static readonly FieldInfo viewA = typeof(NetworkViewID).GetField("a", Internal);
		private static readonly FieldInfo viewB = typeof(NetworkViewID).GetField("b", Internal);
		private static readonly FieldInfo viewC = typeof(NetworkViewID).GetField("c", Internal);

		public static SerializableNetworkPlayer ToSerializableNetworkPlayer(NetworkPlayer player)
		{
			return new SerializableNetworkPlayer((int)playerIndex.GetValue(player));
		}

		public static NetworkPlayer ToNetworkPlayer(SerializableNetworkPlayer player)
		{
			object boxed = new NetworkPlayer();
			playerIndex.SetValue(boxed, player.index);
			return (NetworkPlayer)boxed;
		}

		public static SerializableNetworkViewID ToSerializableNetworkViewID(NetworkViewID viewID)
		{
			return new SerializableNetworkViewID((int)viewA.GetValue(viewID), (int)viewB.GetValue(viewID), (int)viewC.GetValue(viewID));
		}

		public static NetworkViewID ToViewID(SerializableNetworkViewID viewID)
		{
			object boxed = new NetworkViewID();
			viewA.SetValue(boxed, viewID.a);
			viewB.SetValue(boxed, viewID.b);
			viewC.SetValue(boxed, viewID.c);
			return (NetworkViewID)boxed;
		}
	}
}
