/*
 * A pooled, optionally networked projectile that flies along its forward axis until it collides,
 * is found by its per-frame raycast, or passes maxDistance from its start. It then applies
 * knockback and wetness, raises the static hit and take-down events, and spawns a one-time splash
 * object. Once IsDestroyed is set, Update pins the object at deadPos and counts flyTimer down
 * before SelfDestruct runs. SelfDestruct either destroys the object or deactivates it and pushes
 * it into a static per-prefab stack. NewBullet pops from that stack, so a reused instance only
 * flies again after ResetMe reactivates it and OnEnable relaunches it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarlaTo.Common;

[RequireComponent( typeof( Rigidbody ) )]
public class WaterBalloon : BSObjectBehaviour {

	/// <summary>
	/// When true, SelfDestruct destroys the object; when false, it is recycled, but only if origin
	/// is set and there is no NetworkView.
	/// </summary>
	public bool destroyWhenDied = true; 

	public GarlaToTag weaponTag = GarlaToTag.none;
	
	/// <summary>
	/// Applied along transform.forward in OnEnable. Zero makes Update explode on the first live
	/// frame and then wait for the particle system to finish instead of flyTimer.
	/// </summary>
	public float initialVelocity = 500f;
	
	/// <summary>
	/// Measured from startPos, which ResetMe rebases at each launch.
	/// </summary>
	public float maxDistance = 10000f;
	
	/// <summary>
	/// Zero disables the area blast in Explode and also removes all knockback, because
	/// minBlastRadius is clamped to it.
	/// </summary>
	public float blastRadius = 0f;
	
	[Tooltip("The minimum radius where full force and damage will be applied")]
	public float minBlastRadius = 20f;
	
	public LayerMask blastLayer = 0;
	
	/// <summary>
	/// Prefab spawned once per life on Explode; it is also passed as the splash's origin, so the
	/// splash returns to that prefab's pool.
	/// </summary>
	public GameObject splashAfterDeath = null;
	
	/// <summary>
	/// Only applied on the server and only when positive.
	/// </summary>
	public float wetValue;
	
	public float knockBackForce;
	
	/// <summary>
	/// Used instead of knockBackForce when the hit object is the shooter itself.
	/// </summary>
	public float selfKnockBackForce;
	
	/// <summary>
	/// Also the linger time after death: flyTimer restarts from this value and counts down only
	/// while destroyed.
	/// </summary>
	public float flyTime = 1f;
	
	public AudioClip flySound = null;
	public AudioClip soundHitNear = null;
	public AudioClip soundHitFar = null;
	
	public bool useRaycast = false;
	
	/// <summary>
	/// Used both for the flight raycast and for the line-of-sight test on blast targets.
	/// </summary>
	public LayerMask castMask = 0;

	protected bool _isDestroyed = false;
	public bool IsDestroyed {
		get {
			return this._isDestroyed;
		}
		protected set {
			this._isDestroyed = value;
		}
	}

	protected bool lookAt = false;

	protected Vector3 startPos = default(Vector3);
	
	/// <summary>
	/// Stored and forwarded to the splash; never used to filter hits here.
	/// </summary>
	protected NetworkPlayer owner = default(NetworkPlayer);
	
	protected NetworkView netView = null;
	
	protected Collider _colliderComponent = null;
	
	protected float flyTimer = 1f;

	/// <summary>
	/// The shooter. The root property reads and writes through it, so root is null whenever
	/// rootClass is.
	/// </summary>
	protected BSObjectBehaviour rootClass = null;
	protected GameObject origin = null;
	
	/// <summary>
	/// Assigning a GameObject without a BSObjectBehaviour clears rootClass, as does assigning null.
	/// </summary>
	protected GameObject root { 
		get { 
			if( rootClass) { 
				return rootClass.gameObject; 
			} 
			return null;
		} 
		set { 
			if( value ) { 
				rootClass = value.GetComponent<BSObjectBehaviour>();
			} else { 
				rootClass = null;
			} 
		} 
	}

	/// <summary>
	/// Last frame's position, which is the start of the raycast segment.
	/// </summary>
	protected Vector3 oldPos = default(Vector3);
	protected Vector3 targetPos = default(Vector3);

	/// <summary>
	/// Where the spent balloon is held while it lingers. It is set by ResetMe, by a raycast or
	/// collision hit (point plus one unit along the normal), and by Explode.
	/// </summary>
	protected Vector3 deadPos = default(Vector3);

	public Vector3 StartPosition  { get { return this.startPos; } }

	/// <summary>
	/// Guards against spawning more than one splash per life; ResetMe clears it.
	/// </summary>
	protected WaterBalloon spawedSplash = null;

	protected AudioSource audioSource = null;

	public delegate void OnHitEvent( BasicCharacterBase source, BasicCharacterBase dest, float wetValue, Vector3 hitPosition );
	public static OnHitEvent onHitEvent = null;

	public delegate void OnTakeDownEvent( BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weaponTag );
	public static OnTakeDownEvent onTakeDownEvent = null;

	/// <summary>
	/// Returns false when no handler is subscribed, so callers can tell whether anyone listened.
	/// </summary>
	public static bool InvokeHitEvent( BasicCharacterBase source, BasicCharacterBase dest, float wetValue, Vector3 hitPosition ) {
		if( WaterBalloon.onHitEvent == null ) {
			return false;
		}
		onHitEvent( source, dest, wetValue, hitPosition );
		return true;
	}
	public static bool InvokeTakeDownEvent( BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weaponTag ) {
		if( WaterBalloon.onTakeDownEvent == null ) {
			return false;
		}
		WaterBalloon.onTakeDownEvent( source, dest, weaponTag );
		return true;
	}

	// *
	// * Pool
	// *
	public static int poolLimit = 200;

	/// <summary>
	/// Keyed by prefab. Each stack holds inactive instances of that prefab waiting for reuse.
	/// </summary>
	private static Dictionary<GameObject, Balloons> balloonsDictionary = new Dictionary<GameObject, Balloons>();
	private class Balloons {
		public GameObject balloonType;
		public Stack<WaterBalloon> listBalloon = new Stack<WaterBalloon>();
		
		public Balloons(GameObject type) {
			if(type != null)
				this.balloonType = type;
		}
	}
	
	/// <summary>
	/// Only one pop is tried: if the popped entry is a destroyed object, a new instance is made
	/// instead. Popped instances are repositioned but stay inactive, so callers must call ResetMe.
	/// bulletType must be non-null, because the dictionary lookup throws on a null key.
	/// </summary>
	public static WaterBalloon NewBullet( GameObject bulletType, Vector3 position, Quaternion rotation) {
		WaterBalloon balloon;
		Balloons pool;
		if(balloonsDictionary.TryGetValue(bulletType, out pool)) {
			// There is an entry in the dictionary for this balloon
			if(pool.listBalloon.Count > 0) {
				balloon = pool.listBalloon.Pop();
				if(balloon != null) {
					balloon.transform.position = position;
					balloon.transform.rotation = rotation;
					if(balloon.RigidbodyComponent) {
						balloon.RigidbodyComponent.position = position;
						balloon.RigidbodyComponent.rotation = rotation;
					}
					return balloon;
				}
			}
		}
		// We couldn't find any available balloon, instantiate a new one
		if(bulletType.GetComponent<NetworkView>() ) {
			// Prefabs carrying a NetworkView are spawned on all peers in group 2; other prefabs
			// are spawned locally.
			balloon = ((GameObject) Network.Instantiate(bulletType.gameObject, position, rotation, 2)).GetComponent<WaterBalloon>();
		} else {
			balloon = MonoBehaviour.Instantiate(bulletType.gameObject, position, rotation).GetComponent<WaterBalloon>();
		}
		return balloon;
	}
	
	public static WaterBalloon NewBullet( GameObject bulletType, Vector3 position, Quaternion rotation, GarlaToTag tag) {
		WaterBalloon balloon = NewBullet(bulletType, position, rotation);
		// Assumes instantiation returned a WaterBalloon; a prefab without one makes this throw.
		balloon.weaponTag = tag;
		return balloon;
	}
	
	/// <summary>
	/// Returns false when the stack already holds poolLimit entries, and the caller must then
	/// destroy the object. The first push for a new prefab creates its entry without checking the
	/// limit.
	/// </summary>
	public static bool PushBullet(GameObject bulletType, WaterBalloon bullet) {
		Balloons pool;
		if(balloonsDictionary.TryGetValue(bulletType, out pool)) {
			// There is an entry in the dictionary for this type of balloon
			if(pool.listBalloon.Count < poolLimit ) {
				// We have not reached the maximal allowed amount of balloons in the stack
				pool.listBalloon.Push(bullet);
				return true;
			}
			// If we reach this point, we did not succeed in recycling the balloon so we need to destroy it
		} else {
			// There is no entry in the dictionary for this type of balloon, create one
			pool = new Balloons(bulletType);
			balloonsDictionary.Add(bulletType, pool);
			pool.listBalloon.Push(bullet);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A missing AudioSource is created with 3D logarithmic falloff between 10 and 50 units at low
	/// priority. An existing one is kept as configured.
	/// </summary>
	protected virtual void Awake( ) {
		if( !this._colliderComponent ) {
			this._colliderComponent = this.ColliderComponent;
		}
		
		this.audioSource = this.AcquireComponent<AudioSource>();
		if( !this.audioSource ) {
			this.audioSource = this.gameObject.AddComponent<AudioSource>();
			this.audioSource.maxDistance = 50;
			this.audioSource.minDistance = 10;
			this.audioSource.bypassEffects = false;
			this.audioSource.loop = false;
			this.audioSource.volume = GameSettings.Instance.audioSettings.soundVolume;
			this.audioSource.dopplerLevel = 1f;
			this.audioSource.priority = 200;
			this.audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
		}
		
		this.netView = this.NetworkViewComponent; 
	}

	/// <summary>
	/// Only a first spawn passes through here; pooled reuse relies on an explicit ResetMe.
	/// </summary>
	protected virtual void Start() { 
		this.ResetMe();
	}

	/// <summary>
	/// Detaches from any parent and rebases every tracked position to the spawn point, so distance
	/// and raycast checks start fresh. Activation is done last so that OnEnable sees the restored
	/// collider and launches with the new rotation.
	/// </summary>
	public virtual void ResetMe() {
		this.transform.parent = null;
		this.startPos = this.transform.position;
		this.oldPos = this.transform.position;
		this.deadPos = this.transform.position;
		this.flyTimer = this.flyTime;
		
		if( this.ParticleSystemComponent ) {
			this.ParticleSystemComponent.enableEmission = true;
			this.ParticleSystemComponent.Play();
		}
		
		if( this.RigidbodyComponent ) {
			this.RigidbodyComponent.WakeUp();
		}
		
		if( this._colliderComponent ) {
			this._colliderComponent.enabled = true;
		}
		
		if( this.RendererComponent ) {
			this.RendererComponent.enabled = true;
		}

		this.spawedSplash = null;
		this.IsDestroyed = false;
		
		if( !this.gameObject.activeInHierarchy) {
			this.gameObject.SetActive(true);
		}
	}

	public virtual void setTargetPosition( Vector3 position) {
		this.targetPos = position;
		this.lookAt = true;
	}
	
	public virtual void setOwner( NetworkPlayer newOwner, BSObjectBehaviour newRoot) {
		// Keeps the current origin, so the pool key is unchanged.
		this.setOwner( newOwner, newRoot, this.origin);
	}

	public virtual void setOwner( NetworkPlayer newOwner, BSObjectBehaviour newRoot, GameObject newOrigin) {
		this.owner = newOwner;
		this.rootClass = newRoot;
		this.origin = newOrigin;
		// Only the instance owned by this peer broadcasts, so remote copies resolve the shooter
		// from its view ID. The origin is not sent, so remote copies never recycle.
		if( this.netView && this.rootClass && this.netView.isMine) {
			NetworkView rootNet = this.rootClass.NetworkViewComponent;
			if( rootNet ) {
				this.netView.RPC("remoteSetOwner", RPCMode.Others, newOwner, rootNet.viewID);
			}
		}
		// Has no effect while the balloon is still inactive; OnEnable repeats the call after
		// activation.
		this.NoCollideRoot( true);
	}

	[RPC]
	public virtual void remoteSetOwner( NetworkPlayer newOwner, NetworkViewID rootID) {
		this.owner = newOwner;
		NetworkView findView = NetworkView.Find( rootID );
		// If the view is not found on this peer, root stays as it was.
		if( findView ) {
			this.root = findView.gameObject;
		}
	}

	/// <summary>
	/// Physics.IgnoreCollision is only called when both colliders are enabled and both objects are
	/// active. That is why both setOwner and OnEnable call it.
	/// </summary>
	protected virtual void NoCollideRoot( bool ignore) {
		if( this._colliderComponent ) {
			Collider rootCollider = this.root?this.rootClass.ColliderComponent:null;
			if( rootCollider && this._colliderComponent.enabled && rootCollider.enabled && this.gameObject.activeInHierarchy && this.root.activeInHierarchy) {
				Physics.IgnoreCollision(this._colliderComponent, rootCollider, ignore);
			}
		}
	}

	public GameObject getOrigin() {
		return this.origin;
	}

	public GameObject getRoot() {
		return this.root;
	}

	public BSObjectBehaviour getRootClass () {
		return this.rootClass;
	}
	
	public NetworkPlayer getOwner() {
		return this.owner;
	}

	protected virtual void OnEnable() {
		if( this.RigidbodyComponent ) {
			// Runs on every enable, so a recycled balloon launches in the rotation NewBullet gave
			// it.
			this.RigidbodyComponent.velocity = this.transform.forward * this.initialVelocity;
		}
		
		this.NoCollideRoot( true);
	}
	
	protected virtual void Update() {
		// Volume and pitch are refreshed each frame, so settings changes and slow motion reach
		// sounds that are already playing.
		this.audioSource.volume = GameSettings.Instance.audioSettings.soundVolume;
		this.audioSource.pitch = Time.timeScale;
		this.audioSource.spatialBlend = 1f;
		
		if( this._colliderComponent ) {
			// Disabled while spent, so the pinned balloon stops producing collisions.
			this._colliderComponent.enabled = !this.IsDestroyed;
		}
		
		if( this.IsDestroyed) {
			if( this.audioSource.loop) {
				this.audioSource.loop = false;
			}
			if( this.transform.position != this.deadPos) {
				this.transform.position = this.deadPos;
			}
			// With flyTime 1, particle emission stops once the timer drops below 0.5, and
			// SelfDestruct follows at 0.
			this.flyTimer -= Time.deltaTime;
			if( this.flyTimer <= 0f) {
				this.flyTimer = 0f;
			}
			// A particle renderer is left on, so its trail can fade out.
			if( this.RendererComponent && this.RendererComponent.enabled && this.RendererComponent.GetType () != typeof(ParticleSystemRenderer)) {
				// Particle system exception, we don't stop the renderer so that the trail doesn't disappear
				this.RendererComponent.enabled = false;
			}
			if( this.ParticleSystemComponent) {
				if( this.initialVelocity > 0f) {
					if( this.flyTimer < this.flyTime/2 && this.ParticleSystemComponent.enableEmission) {
						this.ParticleSystemComponent.enableEmission = false;
					}
					if( this.flyTimer <= 0f) {
						this.SelfDestruct();
					}
				} else if( !this.ParticleSystemComponent.IsAlive(false)) {
					// Particle system becomes dead (finished its effect) when showing that the balloon exploded
					this.SelfDestruct();
				}
			} else if( this.flyTimer <= 0f) {
				// Without particles, the burst lingers for flyTime.
				this.SelfDestruct();
			}
		} else {
			if( this.flySound) {
				this.audioSource.loop = true;
				if( this.audioSource.clip != this.flySound) {
					this.audioSource.clip = this.flySound;
					if( AudioPlaybackManager.IsPlayable( this.audioSource)) {
						this.audioSource.Play();
					}
				}
			}
			// A zero initialVelocity also explodes at once, which makes splash prefabs burst where
			// they spawn.
			if( Vector3.Distance( this.transform.position, this.startPos) >= this.maxDistance || this.initialVelocity == 0f) {
				this.Explode();
			}
			
			if( this.useRaycast) {
				RaycastHit raycastHit = new RaycastHit();
				
				// oldPos is where the balloon was on the last frame, so the cast covers this
				// frame's flight.
				Vector3 direction = this.transform.position - this.oldPos;
				
				// The segment covers this frame's movement. The position check skips frames where
				// the balloon did not move.
				if( Physics.Raycast( this.oldPos, direction, out raycastHit, direction.magnitude, this.castMask) && this.oldPos != this.transform.position) {
					bool hitNotMine = false;
					// Ignores the balloon itself, its shooter, and other balloons fired by the
					// same shooter.
					hitNotMine = raycastHit.collider.gameObject != this.gameObject && raycastHit.collider.gameObject != this.root;
					if( raycastHit.collider.GetComponent<WaterBalloon>()) {
						hitNotMine &= raycastHit.collider.GetComponent<WaterBalloon>().getRoot() != this.root;
					}
					
					if( hitNotMine) {
						this.transform.position = raycastHit.point;
						this.deadPos = raycastHit.point + raycastHit.normal;
						this.TriggerCollisionEvent( raycastHit.collider.gameObject);
					}
				}
			}
			this.oldPos = this.transform.position;
		}
	}

	/// <summary>
	/// Nothing happens while the game is paused. Without a shooter, the balloon is only flagged as
	/// spent: no damage, knockback, splash or sound.
	/// </summary>
	protected virtual void TriggerCollisionEvent(GameObject objHit) {
		if( Time.timeScale <= 0f || objHit == null) {
			return;
		}
		
		if( !this.rootClass ) {
			this.IsDestroyed = true;
			return;
		}
		
		BasicCharacterBase rootBasicChar = null;
		if( typeof( BasicCharacterBase ).IsAssignableFrom( this.rootClass.GetType() ) ) {
			rootBasicChar = (BasicCharacterBase)this.rootClass;
		}
		
		BSObjectBehaviour objHitBehaviour = BSObjectBehaviour.GetBehaviourFromGameObject(objHit);

		// Determine classes of the target
		BasicCharacterBase objHitBasicChar = null;
		Item objHitItem = null;
		WaterBalloon objHitSplash = null;
		Rigidbody objHitRigidbody = null;
		// Distance between transform centres, used by the knockback falloff below.
		float distToObjHit = Vector3.Distance(objHit.transform.position, this.transform.position);
		
		if( objHitBehaviour ) {
			if( typeof( Item ).IsAssignableFrom( objHitBehaviour.GetType() ) ) {
				objHitItem = (Item)objHitBehaviour;
			}
			if( typeof( WaterBalloon ).IsAssignableFrom( objHitBehaviour.GetType() ) ) {
				objHitSplash = (WaterBalloon)objHitBehaviour;
			}
			if( typeof( BasicCharacterBase ).IsAssignableFrom( objHitBehaviour.GetType() ) ) {
				objHitBasicChar = (BasicCharacterBase)objHitBehaviour;
			}
		}
		
		objHitRigidbody = objHitBehaviour?objHitBehaviour.RigidbodyComponent:objHit.GetComponent<Rigidbody>();
		

		// The item reacts first. If it did not mark the balloon as destroyed, the balloon keeps
		// flying.
		if( objHitItem ) {
			objHitItem.OnHitByWaterBalloon( this );
			if( !this.IsDestroyed) {
				return;
			}
		}
		
		// Blast overlaps can include this balloon's own collider, because it is only disabled on
		// the next Update.
		if( objHit == this.gameObject) {
			return;
		}
		
		this.IsDestroyed = true;
		
		// Knockback only applies before the linger countdown has run out. Splash balloons and
		// kinematic bodies are never pushed.
		if( this.flyTimer > 0f) {
			Vector3 knockBackDirection = objHit.transform.position - this.transform.position;
			knockBackDirection.Normalize();
			if( objHitRigidbody && !objHitSplash && !objHitRigidbody.isKinematic ) {
				float kbFinal = knockBackForce;
				if( objHitBehaviour == this.rootClass ) {
					kbFinal = this.selfKnockBackForce;
				}
				
				// The clamp persists on the field. With blastRadius 0, both radii become 0 and no
				// branch below applies.
				this.minBlastRadius = Mathf.Clamp( this.minBlastRadius, 0f, this.blastRadius);
				
				if( distToObjHit < this.minBlastRadius ) {
					// Inside the minimum radius the push is vertical: the upward speed is replaced
					// by the full force, and horizontal speed is kept.
					objHitRigidbody.velocity = new Vector3( objHitRigidbody.velocity.x, kbFinal, objHitRigidbody.velocity.z);
				} else if( this.blastRadius > distToObjHit ) {
					// Between the two radii the push falls off with distance: blastRadius 30, min 20,
					// distance 25 gives (30-25)/10 = 0.5 times the force. A zero-width band uses a
					// denominator of 1 to avoid dividing by zero.
					float auxDenominator = this.blastRadius - this.minBlastRadius;
					if( auxDenominator <= 0f) {
						auxDenominator = 1f;
					}
					objHitRigidbody.velocity +=  knockBackDirection * ( ( this.blastRadius - distToObjHit) / auxDenominator) * kbFinal;
				}
			}
		}
		
		// Wetness is only applied on the server.
		if( this.wetValue > 0f && Network.isServer ) {
			Vector3 posHit = this.transform.position;
			if( objHitBasicChar ) {
				if ( objHitBasicChar.getWet01() < 1f ) {
					// The shooter's position replaces the hit position as the reported hit point.
					if( this.root && this.initialVelocity > 0f) {
						// The raycast hit position is not reliable enough, it passes the target when shooting from far away
						posHit = root.transform.position;
					}
					
					float oldValueWet = objHitBasicChar.getWet01();
					
					if( !objHitBasicChar.IsInvulnerable ) {
						// Invulnerable targets still receive a zero addWet call.
						objHitBasicChar.addWet(this.wetValue, this.root);
					} else {
						// This is to trigger the 'panic' and 'callAlly' effects
						objHitBasicChar.addWet(0, this.root);
					}
					
					
					// Events fire only for a vulnerable target that was below full wetness.
					// Take-down fires when this hit brings it to 1 or more.
					if( this.root && oldValueWet < 1 && !objHitBasicChar.IsInvulnerable) {
						// Balloon direct hit event
						WaterBalloon.InvokeHitEvent( rootBasicChar, objHitBasicChar, this.wetValue, posHit);
						
						// Balloon shot target down event
						if( objHitBasicChar.getWet01() >= 1) {
							WaterBalloon.InvokeTakeDownEvent( rootBasicChar, objHitBasicChar, this.weaponTag);
						}
					}			
				} else {
					// An already fully wet target still gets addWet, but no events are raised.
					objHitBasicChar.addWet(this.wetValue, this.root);
				}
			}
		}
		
		if( this.RigidbodyComponent ) {
			// Stops the body so it does not drift from where Update pins it.
			this.RigidbodyComponent.Sleep();
		}
		
		this.Explode();
	}

	protected virtual void Explode() {
		if( AudioPlaybackManager.IsPlayable( this.audioSource)) {
			// Near and far hit sounds are chosen with equal odds.
			if( Random.value < 0.5f) {
				this.audioSource.PlayOneShot( this.soundHitNear);
			} else {
				this.audioSource.PlayOneShot( this.soundHitFar);
			}
		}
		
		// The splash is placed at the current position, which also becomes deadPos. ResetMe then
		// activates the splash.
		if( this.splashAfterDeath != null && this.spawedSplash == null ) {
			Vector3 newSplashPos = this.transform.position;
			this.deadPos = this.transform.position;
			this.spawedSplash = NewBullet(this.splashAfterDeath, newSplashPos, new Quaternion(), this.weaponTag);
			if( this.spawedSplash) {
				this.spawedSplash.setOwner( this.owner, this.rootClass, this.splashAfterDeath);
				this.spawedSplash.ResetMe();
			}
		}

		// TriggerCollisionEvent sets IsDestroyed before calling Explode, so direct hits skip the
		// blast. Only an Explode entered while still live runs it, as from Update's distance or
		// zero-velocity check. This also stops blast targets from starting nested blasts.
		if( !this.IsDestroyed ) {
			this.IsDestroyed = true;
			
			if( this.blastRadius > 0f) {
				Collider[] affectedColliders = Physics.OverlapSphere( this.deadPos, this.blastRadius, this.blastLayer);
				for ( int i = 0; i < affectedColliders.Length; i++) {
					// Colliders hidden behind castMask geometry are not affected.
					if( Utils.CanSee(this.transform.position,
					                 affectedColliders[i].bounds.center,
					                 this.castMask,
					                 transform.gameObject, affectedColliders[i].gameObject) ) {
						this.TriggerCollisionEvent(affectedColliders[i].gameObject);
					}
				}
			}
		}
	}

	protected virtual void OnCollisionEnter( Collision colliInfo) {
		// Right at the starting point, the moment the balloon is fired, it touches the player's root.
		if( colliInfo.collider.gameObject != this.root || colliInfo.gameObject != this.gameObject) {
			if( !this.IsDestroyed ) {
				// Uses the first contact and moves both the transform and the rigidbody, so the
				// physics step does not carry the balloon past the surface.
				this.deadPos = colliInfo.contacts[0].point + colliInfo.contacts[0].normal;
				this.transform.position = this.deadPos;
				if( this.RigidbodyComponent ) {
					this.RigidbodyComponent.position = this.deadPos;
				}
				this.TriggerCollisionEvent(colliInfo.gameObject);
			}
		}
	}

	protected virtual void OnCollisionStay ( Collision collInfo) {
	}

	/// <summary>
	/// Particle hits go through the same handler as solid collisions.
	/// </summary>
	protected virtual void OnParticleCollision(GameObject other) {
		this.TriggerCollisionEvent( other);
	}

	public virtual void SelfDestruct() {
		if( this.destroyWhenDied) {
			if( this.NetworkViewComponent) {
				Network.Destroy( this.gameObject);
			} else {
				GameObject.Destroy( this.gameObject);
			}
		} else {
			// Recycling needs a prefab key and a locally spawned object. Networked instances are
			// always destroyed across the network.
			if( this.origin && !this.NetworkViewComponent) {
				// Original only works when I don't use a Network.Instantiate
				this.gameObject.SetActive(false);
				if( WaterBalloon.PushBullet( this.origin, this)) {
					// Calls the OnDestroy hook by hand, so subclasses can clean up when an
					// instance is recycled rather than destroyed.
					this.OnDestroy();
				} else {
					GameObject.Destroy( this.gameObject);
				}
			} else if( this.NetworkViewComponent) {
				Network.Destroy( this.gameObject);
			} else {
				GameObject.Destroy( this.gameObject);
			}
		}
	}

	protected virtual void OnDisable() {
	}
	
	protected virtual void OnDestroy() {
	}
}
