using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarlaTo.Common;


/// <summary>
/// Shooting weapon that keeps its own ammo, cool-down and reload timers, plays its sounds and
/// magazine effects, and spawns balloon bullets from fireLocation.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Weapon : BSObjectBehaviour
{
    public enum WeaponType
    {
        SINGLE,
        BOLT_ACTION,
        AUTO
    }

    public enum AnimState
    {
        None,
        Bolt,
        Reload
    }

    // name of the weapon
    public GarlaToTag weaponTag = 0;
    
    // to be in game menu
    public Texture2D preview = null;
    // to draw on the screen
    public Texture2D crosshair = null;

    // drag and drop
    public Canvas weaponCrosshair = null;

    // prototype of the bullet
    public GameObject bullet = null;
    // where to spawn the bullet
    public Transform fireLocation = null;
    public ParticleSystem fireParticle = null;
    // desired angle for firing
    public Quaternion fireAngle = Quaternion.identity;
    public int particleRate = 5;
    /// <summary>
    /// Starts at Bolt, so the first animator state written here depends on which sound method runs
    /// first.
    /// </summary>
    protected AnimState animState = AnimState.Bolt;

    // the other hand for reloading and holding the gun
    // only two-hands equal "long weapons" are considered
    // one hand will be the grip which hold the weapon
    // other hand will be used in reloading and especially checking the scope
    public Transform otherHandle = null;
    // this is the magazine, not the bullet, for reloading
    public Magazine magazine = null;
    [Tooltip("Should magazine be dropped when reloading weapon?")]
    public bool dropMag = true;
    [Tooltip("Should magazine be shown when reloading weapon?")]
    public bool showMagOnReload = true;
    // time for cool down, maybe the weapon will be too hot and needs to be cool down
    public float coolDown = 0.0f;
    // maximum bullets in the clip
    public int ammo = 1;
    // time for reload
    public float reloadTime = 0.0f;
    // maximum zoom for scope
    public float maxScope = 30f; 
    public float accuracyBoost = 1f;

    // how heavy is this one
    // heavier it is, less amount of equipments you can bring
    // weight : 0 - 100
    public byte weight;

    // sounds
    public AudioClip soundBolt = null;
    public AudioClip soundBoltBack = null;
    public AudioClip soundReload = null;
    public AudioClip soundFire = null;

    public EquipmentPosition weaponPosition = EquipmentPosition.LongWeapon;

    // the type of Weapon
    public WeaponType weaponType = WeaponType.SINGLE;

    // do we need "cool down" and "reload" to shoot this?
    protected bool alwaysAvailable = false;
    
    
    // it is me or not when I create this?
    protected NetworkPlayer netPlayerOwner;
    // who is my parent
    protected GameObject root;
    // what is my parent's class
    protected BSObjectBehaviour rootClass;
	
	// how many actual time to cool down
	protected float countCoolDown = 0.0f;
	// how many actual ammo in clip
	protected int ammoCount = 1;
	// how many actual time to reload
	protected float reloadTimeCount = 0.0f;
    
    // the other hand to hold magazine
    protected GameObject magOtherHand = null;

    /// <summary>
    /// Cached WaterBalloon of the bullet prefab; filled lazily by BulletClass, and getMaxRange and
    /// getDangerousRange read it directly, so they return -1 until BulletClass has been read once.
    /// </summary>
    protected WaterBalloon bulletClass;


    /// <summary>
    /// Pool of spare magazines; NewMagazine pops from here before cloning the prefab.
    /// </summary>
    protected Stack<Magazine> stackMagazine = new Stack<Magazine>();
    protected AudioSource audioSource = null;
    
    public bool AlwaysAvailable
    {
        get { return alwaysAvailable; }
        set { alwaysAvailable = value; }
    }

    
    /// <summary>
    /// Returns null and clears the cache when no bullet prefab is set, so a cached component never
    /// outlives a removed prefab.
    /// </summary>
    public WaterBalloon BulletClass
    {
        get
        {
            if (bullet)
            {
                if(!bulletClass)
                    bulletClass = bullet.GetComponent<WaterBalloon>();
                return bulletClass;
            }
            
            bulletClass = null;
            return null;
        }
    }

    /// <summary>
    /// Full reset including a refilled clip; Reset below keeps the current ammo.
    /// </summary>
    public virtual void ResetAll()
    {
        ammoCount = ammo;
        reloadTimeCount = 0.0f;
        // Restarting at coolDown, not zero, means a reset weapon must wait one cool-down before it
        // can fire.
        countCoolDown = coolDown;
        if(audioSource)
            audioSource.Stop();
    }
    
    public virtual void Reset()
    {
        reloadTimeCount = 0.0f;
        countCoolDown = coolDown;
        if(audioSource)
            audioSource.Stop();
    }

    public void PlaySoundBolt()
    {
        PlaySoundBolt(1f);
    }

    public void PlaySoundBolt(float volume)
    {
        if(AudioPlaybackManager.IsPlayable(audioSource))
            audioSource.PlayOneShot(soundBolt, volume);
        if (AnimatorComponent)
        {
            // Bolt and BoltBack drive the "State" integer, so the two calls must pair up or the
            // animator stays in Bolt.
            AnimatorComponent.SetInteger("State", (int)AnimState.Bolt);
        }
        
    }

    public void PlaySoundBoltBack()
    {
        PlaySoundBoltBack(1f);
    }

    public void PlaySoundBoltBack(float volume)
    {
        if(AudioPlaybackManager.IsPlayable(audioSource))
            audioSource.PlayOneShot(soundBoltBack, volume);
        if(AnimatorComponent)
        {
            AnimatorComponent.SetInteger("State", (int)AnimState.None);
        }
    }

    public void PlaySoundReload()
    {
        PlaySoundReload(1f);
    }

    public void PlaySoundReload(float volume)
    {
        if(AudioPlaybackManager.IsPlayable(audioSource))
            audioSource.PlayOneShot(soundReload, volume);
    }

    /// <summary>
    /// Nothing is dropped when there is no pooled magazine and no magazine prefab, because
    /// NewMagazine then returns null.
    /// </summary>
    public void DropMag()
    {
        if (dropMag)
        {
            Magazine droppedMag = NewMagazine();
            
            // A colliding, non-kinematic copy is needed so the dropped magazine falls and rests on
            // the ground.
            if (!droppedMag.ColliderComponent)
                droppedMag.gameObject.AddComponent<BoxCollider>();
            
            if (!droppedMag.RigidbodyComponent)
                droppedMag.gameObject.AddComponent<Rigidbody>();
            
            droppedMag.ColliderComponent.enabled = true;
            droppedMag.enabled = true;
            
            if(droppedMag.RigidbodyComponent)
                droppedMag.RigidbodyComponent.isKinematic = false;
        }
    }

    /// <summary>
    /// Creates the hand magazine once and reuses it; it stays hidden until Update shows it halfway
    /// through the reload.
    /// </summary>
    public void ShowMagAt(Transform otherHand)
    {
        if (!showMagOnReload)
            return;
        // Needs magazine set; ShowMagAt is only reached through reload(Transform) after its
        // magazine check.
        if (!magOtherHand)
            magOtherHand = Instantiate(magazine.gameObject, otherHand.position, otherHand.rotation);

        if (magOtherHand.transform.parent != otherHand)
        {
            magOtherHand.transform.parent = otherHand;
            magOtherHand.transform.localPosition = Vector3.zero; 
            magOtherHand.transform.localRotation = Quaternion.identity;
        }
        magOtherHand.SetActive(false);
    }

    protected virtual void FireParticleSetup()
    {
        if (fireParticle)
        {
            // Particles are emitted by hand per shot, so the system must not loop or play by
            // itself.
            fireParticle.loop = false;
            fireParticle.Stop();
        }
    }

    public virtual void PlayFireParticle()
    {
        if (fireParticle)
            fireParticle.Emit(particleRate);
    }

	protected virtual void Awake()
    {
        FireParticleSetup();
    }
    
    // Use this for initialization
	protected virtual void Start () 
    {
		ammoCount = ammo;
		reloadTimeCount = 0.0f;
		countCoolDown = coolDown;
        
        // check magazine
        if(magazine != null && magazine.AcquireComponent<Rigidbody>())
        {
            // The held magazine must be kinematic so it follows the weapon instead of falling.
            magazine.AcquireComponent<Rigidbody>().isKinematic = true;
        }
        
        // check audioSource exist or not
        audioSource = this.AcquireComponent<AudioSource>();
        if (!audioSource)
        {
            // add audio source
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.maxDistance = 100;
            audioSource.loop = false;
            audioSource.dopplerLevel = 1f;
            audioSource.priority = 205;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
        }
	}

	// Update is called once per frame
	protected virtual void Update () 
    {
        // Pitch follows timeScale so sounds slow down with slow motion; volume is re-read every
        // frame to follow settings changes.
        audioSource.pitch = Time.timeScale;
        audioSource.spatialBlend = 1f;
        audioSource.volume = GameSettings.Instance.audioSettings.soundVolume;
        
		// check cool down
		if (countCoolDown > 0)
		{
			// reduce
			countCoolDown -= Time.deltaTime;
		}
		
		// Clamps the overshoot so percentCoolDown never goes below 0.
		if (countCoolDown < 0) countCoolDown = 0;
		
		// check time left to reload
		if (reloadTimeCount > 0)
		{
			// show magazine from the other hand
			if (reloadTimeCount < reloadTime / 2 && magOtherHand && showMagOnReload && !magOtherHand.activeInHierarchy)
			{
				magOtherHand.SetActive(true);
			}
			reloadTimeCount -= Time.deltaTime;
			
			// reload complete
			if (reloadTimeCount <= 0)
			{
                // check if bolt action
                if(ammoCount == 0)
                {
                    countCoolDown = coolDown;
                }
             
                // reset ammo
	            ammoCount = ammo;							
                if(magOtherHand && magOtherHand.activeInHierarchy)
                    magOtherHand.SetActive(false);
			}
		}
		else
		{
			// Keeps the counter at exactly 0, which checkFirable and isReloading test with
			// equality.
			reloadTimeCount = 0;
		}

        // kind of bug fixing :))
        if (magazine != null && magazine.gameObject.activeInHierarchy != (reloadTimeCount <= 0))
            magazine.gameObject.SetActive(reloadTimeCount <= 0);
	}
    
    protected virtual void OnEnable()
    {
        if(AnimatorComponent)
            AnimatorComponent.enabled = true;
    }
    
    protected virtual void OnDisable()
    {
        // Disabling cancels a reload in progress and restarts the cool-down.
        reloadTimeCount = 0.0f;
        countCoolDown = coolDown;
        
        if(audioSource)
            audioSource.Stop();
        
        if(magOtherHand)
            magOtherHand.SetActive(false);
        
        if(fireParticle)
            fireParticle.Stop();
        
        // Writing parameters to an uninitialized Animator logs warnings, so it is checked first.
        if(AnimatorComponent && AnimatorComponent.isInitialized)
            AnimatorComponent.SetInteger("State", (int)AnimState.None);
    }
    
    protected virtual void OnDestroy()
    {
        if(audioSource)
            audioSource.Stop();
        Destroy(magOtherHand);
    }
    
        #region 
    // Set owner for this gun
    // use for multiplayer
    public void setOwner(NetworkPlayer owner)
    {
        // Owner is passed to each spawned bullet in fire.
        this.netPlayerOwner = owner;
    }
    
    // Set owner for this gun
    // use for multiplayer
    public void setOwner(GameObject newRoot)
    {
        this.root = newRoot;
        if(root)
        {
            this.rootClass = BSObjectBehaviour.GetBehaviourFromGameObject(this.root);   
        }
    }

    // Set owner for this gun
    // use for multiplayer
    public void setOwner(NetworkPlayer owner, GameObject newRoot)
    {
        setOwner(owner);
        setOwner(newRoot);
    }
    #endregion

    /////////////////////////////////////
    /// For AI & player - no firePos ////
    /////////////////////////////////////
    #region
    // check whether this gun can fire or not
    protected virtual bool checkFirable()
    {
        // check playable
        if(!alwaysAvailable)
        {
            // check haven't cool down
            // check ammo > 0     || check if need reload, you can't firing
            if (countCoolDown > 0 || ammoCount <= 0 || reloadTimeCount != 0)
            {
                return false;
            }
        }
        
        // play audio
        if ( audioSource.enabled && AudioPlaybackManager.IsPlayable(audioSource) )
            audioSource.PlayOneShot(soundFire);
        
        // reduce ammo count
        ammoCount = Mathf.Clamp(ammoCount - 1, 0, ammo);
        // Cool-down only starts when rounds remain; after the last round the weapon waits on
        // reload instead.
        if (ammoCount > 0)
        {
            // take note for cool down, but allow to shoot next ones immeditaely
            countCoolDown = coolDown;
        }
        else
        {
            // can't shoot next ones
            countCoolDown = 0.0f;
        }
        
        PlayFireParticle();
        
        return true;
    }
    
    
	// when you fire => don't check the position for bullet firing
	public virtual bool fire()
    {            
        // Consumes ammo and plays effects before the spawn check, so clients keep local ammo in
        // step.
        if (!checkFirable())
            return false;
        
        // Clients with networked bullets stop here and return success without spawning a bullet.
        if (BulletClass.NetworkViewComponent && Network.isClient)
            return true;
        
        // get new bullet
        WaterBalloon newBullet = WaterBalloon.NewBullet(BulletClass, fireLocation.position, fireAngle, weaponTag);
        
        // check rigidbody
        if (newBullet.RigidbodyComponent)
        {
            // Sets the rigidbody position too so physics starts from the muzzle this frame.
            newBullet.RigidbodyComponent.position = fireLocation.position;
        }
       
        newBullet.setOwner(netPlayerOwner, rootClass, bullet);
        
        // set up bullet to fire
        newBullet.ResetMe();
        
        return true;
	}
    
	// when you fire => don't check the position for bullet firing
	public virtual bool fire(Vector3 pos)
    {
        return fire(pos, fireLocation.position);
	}   
    
    // customize the firing bullet position
    public virtual bool fire(Vector3 pos, Vector3 overridedFirePos)
    {
        // set up the original firing position
        fireAngle = Quaternion.LookRotation(pos - overridedFirePos);
        
        // get the same function except calculate this
        if (!checkFirable())
            return false;

        if (BulletClass.NetworkViewComponent && Network.isClient)
            return true;
        
        // get new bullet
        WaterBalloon newBullet = WaterBalloon.NewBullet(bulletClass, overridedFirePos, fireAngle, weaponTag);
        
        // allow to child with the setting position
        newBullet.transform.LookAt(pos);
        // The bullet keeps its world pose while becoming a child of the weapon.
        newBullet.transform.SetParent(this.gameObject.transform, true);
        
        newBullet.setOwner(netPlayerOwner, rootClass, bullet);
        
        // initialize the default target
        newBullet.setTargetPosition(pos);
        newBullet.ResetMe();            
        
        return true;
    }
    #endregion
    
    public virtual void reload()
    {
        // A full clip cannot reload; a reload already running is not restarted.
        if (!canReload())
            return;
        
        // check for magazine
        if (magazine && reloadTimeCount <= 0.0f)
        {
            DropMag();
        }
        
        if (reloadTimeCount <= 0)
        {
            // reset reload time 
            reloadTimeCount = reloadTime;
            
            // destroy magazine
            if (magazine != null)
                magazine.gameObject.SetActive(false);
        }
    }

    public virtual void reload(Transform otherHand)
    {
        if (!canReload())
            return;
        
        // check for magazine
        if (magazine && reloadTimeCount <= 0)
        {
            DropMag();
            ShowMagAt(otherHand);
        }
        
        if (reloadTimeCount <= 0)
        {
            // reset reload time 
            reloadTimeCount = reloadTime;
            
            // destroy magazine
            if (magazine != null)
                magazine.gameObject.SetActive(false);
        }
    }
    
    public int getAmmoCount()
    {
        return ammoCount;
    }
    
    /// <summary>
    /// Determines whether this instance is heated.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance is heated; otherwise, <c>false</c>.
    /// </returns>
    public bool isHeated()
    {
        return countCoolDown > 0.0f;
    }
    
    /// <summary>
    /// Determines whether this instance can reload the specified ammo.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance can reload the specified <paramref name="ammo"/>; otherwise, <c>false</c>.
    /// </returns>
    public bool canReload()
    {
        return ammoCount < ammo;
    }
    
    /// <summary>
    /// Determines whether this instance is reloading.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance is reloading; otherwise, <c>false</c>.
    /// </returns>
    public bool isReloading()
    {
        return reloadTimeCount != 0.0f;
    }

    /// <summary>
    /// Gets the percentage of ammo.
    /// </summary>
    /// <returns>
    /// The percent ammo. (0.0-1.0f)
    /// </returns>
    public float percentAmmo()
    {
        // 0..1; divides by ammo, so ammo must be above zero.
        return ((float)ammoCount)/((float)ammo);
    }
    
    /// <summary>
    /// Gets the percentage of cool down.
    /// </summary>
    /// <returns>
    /// The percent cool down. (0.0-1.0f)
    /// </returns>
    public float percentCoolDown()
    {
        // Divides by coolDown; with coolDown 0 the result is not a number.
        return countCoolDown/coolDown;
    }

    /// <summary>
    /// Check current weapon according to the conditions : ready to reload or ready to shoot
    /// </summary>
    /// <returns><c>true</c>, if available, <c>false</c> otherwise.</returns>
    public bool isAvailable()
    {
        return countCoolDown <= 0 && reloadTimeCount <= 0;
    }

    public float getMaxRange()
    {
        if (bulletClass)
        {
            float result = bulletClass.maxDistance;

            if (bulletClass.RigidbodyComponent.useGravity)
            {
                // The farthest throw on level ground, at 45 degrees: v squared times sin(2 x 45
                // degrees) over g, e.g. velocity 20 and gravity 9.81 gives about 40.8.
                result = Mathf.Pow(bulletClass.initialVelocity, 2f) * Mathf.Sin(2f * 45f * Mathf.Deg2Rad) / Physics.gravity.magnitude;
            }

            return result;
        }

        return -1.0f;
    }
  
    public float getDangerousRange()
    {
        if (bulletClass)
        {
            return bulletClass.blastRadius;
        }
        
        return -1.0f;
    }
    
    public void AddMagToStack(Magazine mag)
    {
        if (mag)
        {
            mag.gameObject.SetActive(false);
            stackMagazine.Push(mag);
        }
    }
    
    /// <summary>
    /// Returns a pooled magazine when one is available, otherwise clones the prefab; null if
    /// neither exists.
    /// </summary>
    public Magazine NewMagazine()
    {
        Magazine magTemp = null;
        // put from stack
        if (stackMagazine.Count > 0)
        {
            magTemp = stackMagazine.Pop();
        }
        else if (magazine)// clone new magazine
        {
            magTemp = Instantiate(magazine.gameObject, magazine.transform.position, magazine.transform.rotation).GetComponent<Magazine>();
        }
        
        return magTemp;
    }
}
