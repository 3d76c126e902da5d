/*
 * Emits particles from one ParticleSystem where colliders on detectionLayer enter or move within
 * this environment. EmitterSettings acts as a rate limiter. particlePoll is a budget that refills
 * at count per second and is capped at count. SpawnParticle emits only while the budget is
 * positive, and it flags the emission so the next EmitterSettings.Update deducts one. On entry it
 * emits a burst of count particles. Each frame Update refills the budget, and each tracked
 * collider that moved at least movementThreshold since the last frame emits one particle,
 * optionally shifted along its motion. Collision events are routed into the trigger handlers.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarlaTo
{
	public class EnvironmentParticle : Environment
	{
		[System.Serializable]
		public class EmitterSettings
		{
			public string name = string.Empty;

			public int count = 0;
			public ParticleSystem particleSystem;

			public EmissionPosition emissionPosition = EmissionPosition.OtherCollider_Upper;

			public bool useSceneCulling = true;
			[Tooltip("Should particle will be laid on the surface of the GameObject's Collider?")]
			public bool useUpperBound = false;
			[Tooltip("Should we update the Particle effect every frame instead of position tracking?")]
			public bool continuosUpdate = false;



			[HideInInspector]
			public int particlePoll = 0;
			[HideInInspector]
			public bool useParticle = false;
			[HideInInspector]
			public float timePassed = 0;

			public void Update()
			{
				if (!particleSystem)
					return;
				if (useParticle)
				{
					// Only one is deducted per frame, however many spawns or particles happened.
					particlePoll--;
					useParticle = false;
				}

				if (count > 0)
				{
					timePassed += Time.deltaTime;
					// With count 10, eachTime is 0.1; if timePassed is 0.25, newCount is 2, the
					// budget grows by 2 and 0.05 carries over.
					float eachTime = 1F / count;
					if (timePassed > eachTime)
					{
						int newCount = (int)(timePassed / eachTime);
						particlePoll += newCount;
						timePassed -= (newCount * eachTime);
					}
				}

				if (particlePoll > count)
					particlePoll = count;
			}
		}


		public enum EmissionPosition
		{
			OtherCollider_Upper,
			OtherCollider_Center,
			OtherCollider_Lower,
			ThisCollider_Upper,
			ThisCollider_Center,
			ThisCollider_Lower
		}

		[Tooltip("Only detect specific layer")]
		public LayerMask detectionLayer;

		public EmitterSettings particleEmissionSettings = new EmitterSettings();

		Dictionary<Collider, Vector3> dictEmissionSources = new Dictionary<Collider, Vector3>();

		public float movementThreshold = 1F;

		public bool predictNextMove = true;



		/// <summary>
		/// The budget is only checked, not reduced here; an overridedCount of 0 or less emits a
		/// single particle.
		/// </summary>
		protected virtual void SpawnParticle(EmitterSettings particleSys, Vector3 position, int overridedCount = -1)
		{

			if (particleSys.particlePoll > 0)
			{
				particleSys.useParticle = true;
				if (particleSys.particleSystem)
				{
					particleSys.particleSystem.transform.position = position;
					if (overridedCount <= 0)
						particleSys.particleSystem.Emit(1);
					else
						particleSys.particleSystem.Emit(overridedCount);
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (particleEmissionSettings.particleSystem)
			{
				particleEmissionSettings.particleSystem.loop = false;
			}
		}

		protected override void OnTriggerEnter(Collider other)
		{
			base.OnTriggerEnter(other);
			// The layer filter limits only particle tracking; the base sound and static-collider
			// handling runs for every collider.
			if (Utils.IsLayerMask(detectionLayer, other.gameObject.layer))
			{
				if (!dictEmissionSources.ContainsKey(other))
					dictEmissionSources.Add(other, other.transform.position);
				// If the budget is above zero, entry emits a burst, so with count 5 five particles
				// appear at once.
				SpawnParticle(particleEmissionSettings, other.transform.position, particleEmissionSettings.count);
			}
		}

		protected override void OnTriggerExit(Collider other)
		{
			base.OnTriggerExit(other);
			if (dictEmissionSources.ContainsKey(other))
				dictEmissionSources.Remove(other);
		}


		protected void OnCollisionEnter(Collision colli)
		{
			// Contacts are treated as entering, so solid collisions also drive sounds and
			// particles.
			OnTriggerEnter(colli.collider);
		}

		protected void OnCollisionExit(Collision colli)
		{
			OnTriggerExit(colli.collider);
		}

		protected virtual void UpdateParticlePosition(Collider other)
		{
			if (particleEmissionSettings.particleSystem)
			{
				if (Utils.IsLayerMask(detectionLayer, other.gameObject.layer))
				{
					Vector3 lastestPos;
					// A new collider is stored at its current position, so its first distance is
					// zero and it emits only with continuosUpdate.
					if (!dictEmissionSources.TryGetValue(other, out lastestPos))
					{
						dictEmissionSources.Add(other, other.transform.position);
						lastestPos = dictEmissionSources[other];
					}

					// The position is stored before the culling check, so tracking continues while
					// culled.
					dictEmissionSources[other] = other.transform.position;



					// If the angle between the camera's forward and the direction to the collider
					// exceeds the camera's fieldOfView value in degrees, nothing is emitted this
					// frame.
					if (particleEmissionSettings.useSceneCulling)
						if (Camera.main)
							if (Vector3.Angle(other.transform.position - Camera.main.transform.position, Camera.main.transform.forward) > Camera.main.fieldOfView)
								return;

					if (Vector3.Distance(other.transform.position, lastestPos) >= movementThreshold || particleEmissionSettings.continuosUpdate)
					{
						// The sound message is sent again, and the collider is added to the
						// staying list if absent.
						base.OnTriggerEnter(other);

						Vector3 particlePosition = other.transform.position;
						if (predictNextMove)
						{
							// The offset is movement × deltaTime: moving 0.5 units at deltaTime
							// 0.02 adds 0.01 in that direction.
							Vector3 movementMagnitude = particlePosition - lastestPos;
							particlePosition = particlePosition + movementMagnitude * Time.deltaTime;
						}

						if (particleEmissionSettings.emissionPosition == EmissionPosition.ThisCollider_Upper)
							particlePosition.y = ColliderComponent.bounds.max.y;

						SpawnParticle(particleEmissionSettings, particlePosition, -1);
					}
				}
			}
		}
        
		protected override void Update()
		{
            base.Update();

            particleEmissionSettings.Update();
			
			// The keys are copied so entries can be removed inside the loop.
			Collider[] arr = new Collider[dictEmissionSources.Count];
			dictEmissionSources.Keys.CopyTo(arr, 0);

			for (int i = 0; i < arr.Length; i++)
			{
				Collider col = arr[i];
				if (col)
					UpdateParticlePosition(col);
				else
					dictEmissionSources.Remove(col);
			}
		}
	}
}
