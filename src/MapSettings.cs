/*
 * Per-map singleton holding spawn points, supported rules and the minimap; the first MapSettings
 * to wake becomes Instance and later ones are ignored.
 */
using System;
using GarlaTo.GameRule;
using UnityEngine;

public class MapSettings : MonoBehaviour
{
	private static MapSettings instance;

	[Serializable]
	private struct ChunkPair
	{
		public Vector3 chunk1;
		public Vector3 chunk2;
	}

	public GameObject[] spawnPos;
	public GameObject[] specialSpawnPos;
	public GameRuleBase[] supportedGameRules;

	public Sprite minimap;
	public static MapSettings Instance
	{
		get
		{
			return instance;
		}
	}

	void Awake()
	{
		if (!MapSettings.Instance)
		{
			instance = this;
		}
	}
}
