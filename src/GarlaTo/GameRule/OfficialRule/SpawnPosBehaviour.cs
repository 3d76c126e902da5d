/*
 * Trigger volume at a map spawn point that, on the server during a RuleSBotGuidance match, reports
 * a BasicMaskMan entering it to the rule.
 */
using GarlaTo.GameRule.OfficialRule;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GarlaTo.GameRule.OfficialRule
{
	[RequireComponent(typeof(BoxCollider))]
	public class SpawnPosBehaviour : BSObjectBehaviour
	{
		private Collider addedCollider;
		int myIndex = -1;

		void Awake()
		{
			addedCollider = this.AcquireComponent<BoxCollider>();
		}

		void Start()
		{
			this.ColliderComponent.isTrigger = true;
			List<GameObject> listPos = new List<GameObject>(MapSettings.Instance.spawnPos);
			// -1 when this object is not in MapSettings.spawnPos; MapSettings.Instance must
			// already exist.
			this.myIndex = listPos.IndexOf(this.gameObject);
		}

		void OnTriggerEnter(Collider other)
		{
			if (Network.isServer)
			{
				BasicMaskMan maskMan = other.GetComponent<BasicMaskMan>();
				if (maskMan)
				{
					// Exact type match, so subclasses of RuleSBotGuidance are not notified.
					if (GameRuleBase.CurrentPlayingGameRule && GameRuleBase.CurrentPlayingGameRule.GetType() == typeof(RuleSBotGuidance))
					{
						RuleSBotGuidance sbotGuidance = (RuleSBotGuidance)GameRuleBase.CurrentPlayingGameRule;
						sbotGuidance.OnSBotReachedBase(this);
					}
				}
			}
		}

		void OnDestroy()
		{
			if (addedCollider)
			{
				// The collider stored in Awake is destroyed together with this component.
				Destroy(addedCollider);
			}
		}
	}
}
