/*
 * Marks an object as a surface that is either solid or water. It registers itself by GameObject in
 * a static dictionary, so other code can look up the environment of an object it touched. When a
 * non-trigger collider enters, the receiver is sent "ApplyEnvironmentSound", provided a default
 * walk sound is set, and the collider is tracked as staying; on exit it is sent
 * "DestroyEnvironmentSound". With continuosUpdate, Update resends the apply message to every
 * staying collider each frame. Colliders without a rigidbody can have their collisions with this
 * one turned off; this is undone once ignoreStatic is cleared.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarlaTo
{
	public class Environment : BSObjectBehaviour
	{
		public enum ENVIRONMENT_TYPE
		{
			SOLID,
			WATER
		}

		/// <summary>
		/// There is one entry per GameObject, so a second Environment enabled on the same object is
		/// not registered.
		/// </summary>
		protected static Dictionary<GameObject, Environment> dictEnvironment = new Dictionary<GameObject, Environment>();


		public static Environment GetEnvironment(GameObject attachedGameObject)
		{
			if (!attachedGameObject)
				return null;
			Environment environment = null;
			// If the object is not registered, environment stays null.
			dictEnvironment.TryGetValue(attachedGameObject, out environment);
			return environment;
		}
		

		public ENVIRONMENT_TYPE environmentType = ENVIRONMENT_TYPE.SOLID;

		public EnvironmentSounds defaultSounds = new EnvironmentSounds();
		public AudioClip defaultWalkSound;

		public float wetPercent = 0;
		public float movementRestrict;

		[Tooltip("Higher means the environment will be placed higher than other environment.")]
		public float priority = 0;

		public bool continuosUpdate = false;
		[Tooltip("Should we ignore static object? (Performance increases)")]
		public bool ignoreStatic = true;


		protected List<Collider> ignoredObjects = new List<Collider>();

		/// <summary>
		/// The base version ignores position and always returns defaultSounds.
		/// </summary>
		public virtual EnvironmentSounds GetSoundAt(Vector3 position)
		{
			return defaultSounds;
		}

		protected List<Collider> listStayingObjects = new List<Collider>();

		protected virtual void OnTriggerEnter(Collider other)
		{
			if (!enabled)
				return;
			if (other.isTrigger)
				return;
			// A collider with no attached rigidbody is remembered, so that its collision with this
			// object can be restored in Update.
			if (ignoreStatic)
				if (!other.attachedRigidbody)
				{
					if (!ignoredObjects.Contains(other))
						ignoredObjects.Add(other);
					Physics.IgnoreCollision(ColliderComponent, other, true);
				}
			OnTrigger(other);
			if (!listStayingObjects.Contains(other))
				listStayingObjects.Add(other);
		}

		protected virtual void OnTrigger(Collider other)
		{
			if (defaultWalkSound != null)
				other.gameObject.SendMessage("ApplyEnvironmentSound", this, SendMessageOptions.DontRequireReceiver);
		}

		protected virtual void OnTriggerExit(Collider other)
		{
			// Removal comes before the enabled check, so the staying list stays accurate while
			// disabled.
			listStayingObjects.RemoveAll(item => item == other);
			if (!enabled)
				return;
			if (!other.isTrigger)
				other.gameObject.SendMessage("DestroyEnvironmentSound", this, SendMessageOptions.DontRequireReceiver);
		}
		protected virtual void OnEnable()
		{
			if (!dictEnvironment.ContainsKey(gameObject))
				dictEnvironment.Add(gameObject, this);
        }

		protected virtual void OnDisable()
		{
			if (dictEnvironment.ContainsKey(gameObject))
				dictEnvironment.Remove(gameObject);
		}

		protected virtual void Update()
		{
			if (continuosUpdate)
			{
				bool hasRemoved = false;
				// The loop walks a snapshot; destroyed colliders test false and are purged after
				// the loop.
				Collider[] currentStay = listStayingObjects.ToArray();
				for (int i = 0; i < currentStay.Length; i++)
				{
					Collider col = currentStay[i];
					if (col)
						OnTrigger(col);
					else
						hasRemoved = true;
				}

				if (hasRemoved)
					listStayingObjects.RemoveAll(item => !item);
			}

			// When ignoreStatic is turned off at runtime, this restores every ignored collision
			// and clears the list, so it runs once.
			if (!ignoreStatic && ignoredObjects.Count > 0)
			{
				for (int i = 0; i < ignoredObjects.Count; i++)
				{
					if (ignoredObjects[i])
						Physics.IgnoreCollision(ColliderComponent, ignoredObjects[i], false);
				}
				ignoredObjects.Clear();
			}
		}
	}
}
