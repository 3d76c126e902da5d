/*
 * Implements a player-versus-player round in which characters respawn at team spawn points, extra
 * AI characters are removed, and takedowns change team scores. Resets, scoring and AI removal run
 * their authoritative parts on the server. Score updates and game-state sync go to the other peers
 * through GameRuleRPC. Respawn effects come from a pool and are tracked in a list. A timed
 * coroutine returns each effect to the pool, and on destroy every tracked effect is returned at
 * once.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using GarlaTo.Common;
using CustomAttributes;
using GarlaTo.Pooling;

namespace GarlaTo.GameRule.OfficialRule
{
    // PVP game rule
    public class PvpGameRuleOfficial : GameRuleBase
    {
		// PVP rule parameter

		[System.Serializable]
		public class PvpOfficialRuleParams : RuleParametersBase
		{
			[FieldMetaData("Max Player")]
			public int maxPlayers = 24;
			[FieldMetaData("Play with AI")]
			public bool playWithAI = true;
			[FieldMetaData("Auto Balance")]
			public bool autoBalance = true;

			/// <summary>
			/// Clamps teamCount between 2 and the number of map spawn points, and maxPlayers
			/// between 0 and 64, so an entered maxPlayers of 80 becomes 64.
			/// </summary>
			public override void Validate()
			{
				if (MapSettings.Instance)
					this.teamCount = Mathf.Clamp(teamCount, 2, MapSettings.Instance.spawnPos.Length);
				
				maxPlayers = Mathf.Clamp(maxPlayers, 0, 64);
			}
		}

		protected int destroyedAI = 0;
		public GameObject respawnPrefab;
		protected List<GameObject> listSpawnedEffects = new List<GameObject>();
		#region RULE PARAMS

		/// <summary>
		/// Each read returns a new default parameter object; the setter only validates the given
		/// value and stores nothing.
		/// </summary>
		public override RuleParametersBase RuleParameter
		{
			get
			{
				return new RuleParametersBase();
			}
			set
			{
				if (value != null)
					value.Validate();
			}
		}

		/// <summary>
		/// Creates an instance of paramType only when the referenced slot is null, writing it back
		/// through the ref so later calls reuse it.
		/// </summary>
		protected RuleParametersBase GetRuleParameter(ref object param, System.Type paramType)
		{
			if (param == null)
				param = Activator.CreateInstance(paramType);
			return (RuleParametersBase)param;
		}
		#endregion
		
		/// <summary>
		/// Each listed player receives the current state serialized as XML, to be applied by the
		/// rule's ChangeGameStateRPC.
		/// </summary>
		public override void SyncCurrentState(params NetworkPlayer[] players)
		{
			Debug.Log("Recovering game state to client");
			foreach (var player in players)
				GameRuleRPC.Instance.RPCCall("ChangeGameStateRPC", player, Utils.ObjectToXMLString(CurrentGameState));
		}
		
		public override void SyncCurrentState(RPCMode mode)
		{
			Debug.Log("Recovering game state to all client");
			GameRuleRPC.Instance.RPCCall("ChangeGameStateRPC", mode, Utils.ObjectToXMLString(CurrentGameState));
		}
		
		/// <summary>
		/// After the delay, the effect is deactivated, returned to the pool and dropped from the
		/// tracking list, unless it was already destroyed.
		/// </summary>
		System.Collections.IEnumerator SpawnEffectCoroutine(GameObject spawnEffect, float delay)
		{
			yield return new WaitForSeconds(delay);
			if (spawnEffect)
			{
				spawnEffect.SetActive(false);
				GarlaTo.Pooling.GenericPooling.PushInstance(spawnEffect);
				listSpawnedEffects.RemoveAll(item => item == spawnEffect);
			}
		}

		Coroutine resetAIDestroyedPerFrame = null;
		/// <summary>
		/// Restarted after each AI removal, so the removal count returns to zero at the end of that
		/// frame.
		/// </summary>
		System.Collections.IEnumerator ResetDestroyedAI()
		{
			yield return new WaitForEndOfFrame();
			destroyedAI = 0;
		}

		protected void SpawnEffect(Vector3 position, Quaternion rotation)
		{
			if (respawnPrefab)
			{
				var effectIns = GarlaTo.Pooling.GenericPooling.NewInstance(respawnPrefab);
				if (effectIns)
				{
					effectIns.SetActive(true);
					effectIns.transform.position = position;
					effectIns.transform.rotation = rotation;
					listSpawnedEffects.Add(effectIns);
					StartCoroutine(SpawnEffectCoroutine(effectIns, 2.0f));
				}
			}
		}

		protected void ResetCharacterPVP(BasicCharacterBase character, ResetFlag flag, int maxPlayers, bool autoBalance, int teamCount)
		{
			if (Network.isServer)
			{
				if (character.controlledByAI)
				{
					var arrPlayers = BasicCharacterBase.FindAll(item => item.CompareTag("Player"));
					// With 26 Player-tagged characters and maxPlayers 24, the first AI reset in a
					// frame sees 2 > 0 and is destroyed, the second sees 2 > 1 and is destroyed,
					// and the third sees 2 > 2 and is kept.
					if (arrPlayers.Length - maxPlayers > destroyedAI)
					{
						++destroyedAI;
						if (resetAIDestroyedPerFrame != null)
							StopCoroutine(resetAIDestroyedPerFrame);
						resetAIDestroyedPerFrame = StartCoroutine(ResetDestroyedAI());
						DestroyAI(character);
						return;
					}
				}
			}
			// Team balancing always runs for AI characters, but for human players only when
			// autoBalance is on.
			if (autoBalance || character.controlledByAI)
			{
				if (Network.isServer)
				{
					// Check character's team balance
					BalanceCharacterTeam(character);
				}
			}
			if (flag.HasFlag(ResetFlag.Position) || flag.HasFlag(ResetFlag.All))
			{
				// Picks a random spawn point, unless teams are in use, in which case team n uses
				// spawn point n-1, for example team 2 uses spawnPos[1].
				var spawnIndex = (int)(UnityEngine.Random.value * 100.0f) % MapSettings.Instance.spawnPos.Length;
				if (teamCount > 0)
					spawnIndex = character.team - 1;
				// Effects are spawned at the position read before and after the reposition, and an
				// out-of-range index leaves the character in place.
				SpawnEffect(character.RigidbodyComponent.position, Quaternion.identity);
				if (spawnIndex >= 0 && spawnIndex < MapSettings.Instance.spawnPos.Length)
					ResetCharacterPosition(character, MapSettings.Instance.spawnPos[spawnIndex]);
				SpawnEffect(character.RigidbodyComponent.position, Quaternion.identity);
			}
			base.ResetCharacter(character, flag);
			InvokeResetRPC(character, flag);
		}

		/// <summary>
		/// p1 is credited with taking down p2, and a takedown of a teammate counts as wrong;
		/// nothing is recorded when a character takes itself down.
		/// </summary>
		public void TakeDownEval(BasicCharacterBase p1, BasicCharacterBase p2)
		{
			if (p1 != p2)
			{
				var viewer = NetPlayerViewer.GetViewer(p1);
				if (p1.IsSameTeam(p2))
				{
					if (viewer)
						viewer.playerRecord.WrongTakeDown();
				}
				else
				{
					if (viewer)
						viewer.playerRecord.TakeDown(p2);
				}
			}
			if (Network.isServer)
			{
				// Only during a round does the server change p1's team score, by minus 10 for a
				// teammate and plus 10 for an enemy, and then send the new score to the other
				// peers.
				if (CurrentGameState == GameState.IN_ROUND)
				{
					var team = CurrentPlayingGameRule.teamManager.GetTeam(p1.team);
					if (p1.IsSameTeam(p2))
					{
						if (team != null)
							team.teamScore -= 10;
					}
					else
					{
						if (team != null)
							team.teamScore += 10;
					}
					if (team)
						GameRuleRPC.Instance.RPCCall("UpdateScore", RPCMode.Others, team.TeamNumber, team.teamScore);
				}
			}
		}

		protected override void OnDestroy()
		{
			StopCoroutine("SpawnEffectCoroutine");
			var listSpawns = listSpawnedEffects.ToArray();
			// The tracked effects are copied to an array first because running each coroutine
			// removes its effect from listSpawnedEffects; each coroutine is stepped to completion
			// with zero delay so the effect is returned to the pool immediately.
			foreach (var spawn in listSpawns)
			{
				var coroutine = SpawnEffectCoroutine(spawn, 0.0f);
                while (coroutine.MoveNext());
			}
			base.OnDestroy();
		}
    }
}
