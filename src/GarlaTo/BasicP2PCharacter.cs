/*
 * Drives a networked character that moves along waypoint paths, either chosen by its own AI or
 * received from a peer. Each frame Update reseeds the random generator when the seed changes, runs
 * the AI timer if AI-controlled, then always calls Movement. When the AI timer expires,
 * EndOfRandomTime may request a path from a waypoint driver and broadcast it by RPC. Movement
 * consumes that path point by point and feeds the measured horizontal speed to the animator.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarlaTo
{
	//Defines the base of characters controlled by clients whether thru network synchronization or AI using Peer to Peer method.
	[RequireComponent(typeof(NetworkView))]
	public class BasicP2PCharacter : BSStandardCharacter 
	{
		public float rotationRate;
		public float speed;

		public int randomSeed;
		public bool randomAtStart;
		/// <summary>
		/// Seconds between AI decision ticks; AI() resets randomTime to this after each tick.
		/// </summary>
		public float AIRandomInterval = 1;

		//Generated path to be traveled by AI entities
		protected List<Vector3> movementPath = new List<Vector3>();
		/// <summary>
		/// Update rebuilds randomGenerator only when randomSeed differs from this, so a seed from
		/// InitState or Start takes effect on the next frame.
		/// </summary>
		protected int oldSeed;
		protected float randomTime;
		protected Vector2 moveDirection = new Vector2();
		protected System.Random randomGenerator = new System.Random();

		protected override void Awake ()
		{
			base.Awake ();
		}
		/// <summary>
		/// Replaces the local path with the broadcast one and snaps to the given position, which
		/// the sender passes as the path's first point.
		/// </summary>
		[RPC]
		void UpdateMovementPath(Vector3 position, Vector3[] newPath)
		{
			movementPath.Clear();
			movementPath.AddRange(newPath);
			transform.position = position;
		}
		[RPC]
		void InitState(int randomSeed)
		{
			this.randomSeed = randomSeed;
		}
		
		protected override void Start ()
		{
			if( randomAtStart == true )
			{
				// Integer Random.Range excludes its maximum, so the added offset is 0 to 99.
				this.randomSeed = System.Environment.TickCount + Random.Range(0,100);
			}
			oldTransformPos = RigidbodyComponent.position;
		}
		
		protected virtual void AI()
		{
			// randomTime starts at zero, so the first AI frame ticks immediately.
			randomTime -= Time.deltaTime;
			if( randomTime <= 0 )
			{
				EndOfRandomTime();
				randomTime = AIRandomInterval;
			}
		}

		protected virtual void EndOfRandomTime()
		{
			// Next(10) yields 0 to 9, so only 8 or 9 pass: a 20% chance per tick, and only while
			// no path remains.
			if (Waypoints.WaypointCount > 0 && movementPath.Count <= 0 && randomGenerator.Next(10) > 7)
			{
				GameObject randomWaypoint = Waypoints.RandomWaypoint;
				Waypoints waypointHolder = Waypoints.GetAssociatedPath(randomWaypoint);
				WaypointsDriver driverType = waypointHolder.overrideDriver ? waypointHolder.overrideDriver : Waypoints.GlobalDriver;
				if (driverType)
				{
					Waypoints.Directive directive = new Waypoints.Directive();
					driverType.GetPath(transform.position, randomWaypoint.transform.position, directive);
					if (directive.directiveStatus != Waypoints.Directive.DIRECTIVE_STATUS.FAILED)
					{
						movementPath = directive.path;
						// The path is broadcast only when peers are connected.
						if (Network.connections.Length > 0)
						{
							NetworkViewComponent.RPC("UpdateMovementPath", RPCMode.Others, movementPath[0], movementPath.ToArray());
						}
					}
				}
			}
		}

		protected virtual void Movement()
		{
			// Speed 10 gives 2 units per second.
			float adjustedSpeed = speed * .2f;
			if( movementPath.Count > 0 )
			{
				Vector3 actualMovement = movementPath[0] - RigidbodyComponent.position;
				transform.position = Vector3.MoveTowards(transform.position, movementPath[0], adjustedSpeed * Time.deltaTime);
				moveDirection = MoveDirection2HVValue(actualMovement);
				
				switch( AIActionMode )
				{
				case AI_ACTION_MODE.MOVE_POSITION:
				case AI_ACTION_MODE.RANDOM_PATH:
					Vector3 newDirection = actualMovement;
					
					if( newDirection.magnitude == 0 )
					{
						newDirection = transform.forward;					
					}
					
					Vector3 newDirectionProjection = Vector3.ProjectOnPlane(newDirection, Vector3.up);
					
					// Keeps the original length but drops the vertical part, so turning happens
					// only around the up axis.
					newDirectionProjection = newDirectionProjection.normalized * newDirection.magnitude;
					
					newDirection = newDirectionProjection;
					if (newDirection.magnitude > 0)
					{
						transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(newDirection), rotationRate * Time.deltaTime);
					}
					break;
				}
				

				// A point is dropped once it is within one frame's step.
				if (Vector3.Distance(transform.position, movementPath[0]) <= adjustedSpeed * Time.deltaTime)
				{
					movementPath.RemoveAt(0);
				}
			}
			else
			{
				moveDirection = Vector2.Lerp(moveDirection, Vector2.zero, 5 * Time.deltaTime);
			}
			moveDirection *= .2f;
			Vector3 newVelocity = RigidbodyComponent.position - oldTransformPos;
			newVelocity.y = 0;
			// Example: speed 10 at 1/60 s moving 0.033 units gives 0.033 / 0.167 = 0.2; a negative
			// moveDirection.y flips the sign.
			float newSpeed = newVelocity.magnitude / (speed * Time.deltaTime);
			AnimatorComponent.SetFloat(anim_speed, newSpeed * ((moveDirection.y >= 0) ? 1 : -1));
			oldTransformPos = RigidbodyComponent.position;
		}
		
		protected virtual void Update()
		{
			if (controlledByAI == true)
			{
				if (randomSeed != oldSeed)
				{
					oldSeed = randomSeed;
					randomGenerator = new System.Random(randomSeed);
				}
				AI();
			}
			AnimatorComponent.SetLayerWeight(1, 0);
			Movement();
		}
	}
}
