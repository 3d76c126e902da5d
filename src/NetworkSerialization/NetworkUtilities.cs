using UnityEngine;
using System;

namespace NetworkSerialization
{
	// Networking Serialization Stuff
	// We can't send NetworkPlayer and NetworkViewID as parameters in RPC call,
	// because both are defined natively and handled internally in engine.

	// Workaround: Serialized version of NetworkPlayer
	[Serializable]
	public struct SerializableNetworkPlayer
	{
		public int index;

		public SerializableNetworkPlayer(int aIndexA)
		{
			index = aIndexA;
		}

		/// <summary>
		/// Goes through the helpers so both conversion paths give the same index.
		/// </summary>
		public SerializableNetworkPlayer(NetworkPlayer aPlayer)
		{
			SerializableNetworkPlayer snp = NetworkSerializationHelpers.ToSerializableNetworkPlayer(aPlayer);
			index = snp.index;
		}

		public static implicit operator NetworkPlayer( SerializableNetworkPlayer aPlayer )
		{
			return NetworkSerializationHelpers.ToNetworkPlayer(aPlayer);
		}
		
		public static implicit operator SerializableNetworkPlayer( NetworkPlayer aPlayer )
		{
			return NetworkSerializationHelpers.ToSerializableNetworkPlayer(aPlayer);
		}
	};

	// Workaround: Serialized version of NetworkViewID
	[Serializable]
	public struct SerializableNetworkViewID
	{
		public int a;
		public int b;
		public int c;
		
		public SerializableNetworkViewID(int aA, int aB, int aC)
		{
			a = aA;
			b = aB;
			c = aC;
		}
	
		/// <summary>
		/// The three fields are filled only by the helper conversion, so they round-trip through
		/// ToViewID.
		/// </summary>
		public SerializableNetworkViewID(NetworkViewID aViewID)
		{
			SerializableNetworkViewID snvid = NetworkSerializationHelpers.ToSerializableNetworkViewID(aViewID);
			a = snvid.a;
			b = snvid.b;
			c = snvid.c;
		}
		
		/// <summary>
		/// Implicit conversions let callers pass either the engine type or the serializable one.
		/// </summary>
		public static implicit operator NetworkViewID( SerializableNetworkViewID aID )
		{
			return NetworkSerializationHelpers.ToViewID(aID);
		}
		
		public static implicit operator SerializableNetworkViewID( NetworkViewID aViewID )
		{
			return NetworkSerializationHelpers.ToSerializableNetworkViewID(aViewID);
		}
	};
}
