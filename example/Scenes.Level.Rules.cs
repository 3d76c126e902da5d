using GarlaTo.GameRule;
using GarlaTo.GameRule.OfficialRule;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// What the official rules' prefabs hold beyond their name and players: the (blank) effect the PvP rules
		/// show where a character leaves and where it is redeployed. SBot Guidance's bot and its spawn point
		/// come with the characters (Scenes.Level.Characters.cs).
		/// </summary>
		static void RuleAssets(LevelAssets a)
		{
			GameObject effect = Prefab<ParticleSystem>(a.holder, "Respawn Effect").gameObject;
			foreach (GameRuleBase rule in a.rules)
				if (rule is PvpGameRuleOfficial)
					((PvpGameRuleOfficial)rule).respawnPrefab = effect;
		}
	}
}
