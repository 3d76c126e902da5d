/*
 * Item keeps a static registry of live items and a static deployment event, and four subclasses
 * build on it. PoleItem falls straight down, freezes on its first valid contact, then rescans
 * nearby characters and items on a timer until its lifespan runs out. ShieldItem turns incoming
 * water balloons back toward their shooter and takes ownership of them. TurretItem settles flat on
 * a surface, tracks the nearest visible enemy with predictive aim and fires on a cooldown.
 * TurretSeed defers to the base class except that it ignores hits on characters.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GarlaTo.GameRule;

/// <summary>
/// Parent class for all the item. put common methods here.
/// </summary>
public class Item : WaterBalloon
{

    #region Event handling
    /// <summary>
    /// Signature for deployment listeners: the item that was deployed and the position where it
    /// appeared.
    /// </summary>
    public delegate void OnDeployment(Item item, Vector3 position);
    /// <summary>
    /// Static, so one subscriber list serves every item type; subclasses raise it through
    /// InvokeOnDeployment when they appear.
    /// </summary>
    public static OnDeployment onItemDeployment;
    #endregion Event handling

    /// <summary>
    /// Invoke event onItemDeployment(as static event)
    /// </summary>
    /// <param name="item">Instance of an item</param>
    /// <param name="position">The position it located</param>
    public static void InvokeOnDeployment(Item item, Vector3 position)
    {
        // With no subscribers the delegate is null, and invoking it would throw, so the check is
        // needed.
        if (onItemDeployment != null)
            onItemDeployment(item, position);
    }

    /// <summary>
    /// Entries stay in the list after their GameObject is destroyed until a purge; Unity's
    /// overloaded == makes those entries compare equal to null.
    /// </summary>
    private static List<Item> allItem = new List<Item>();
    public static Item[] AllItem()
    {
        // Destroyed entries are purged before copying, so callers get only live items; the array
        // is a snapshot and later registry changes do not affect it.
        allItem.RemoveAll(i => i == null);
        return allItem.ToArray();
    }

    public static GameObject[] AllItemObject()
    {
        allItem.RemoveAll(i => i == null);
        // Same purge as AllItem, then each item's GameObject is collected in registry order.
        List<GameObject> objects = new List<GameObject>();
        for (int i = 0; i < allItem.Count; i++)
        {
            objects.Add(allItem[i].gameObject);
        }

        return objects.ToArray();
    }

    public static Item[] FindAll(Predicate<Item> match)
    {
        // Unlike the two accessors above, this does not purge first, so the predicate sees entries
        // exactly as they are stored.
        return allItem.FindAll(match).ToArray();
    }

    #region Deratives
    protected override void Awake()
    {
        // ResetMe also adds to the registry, so the Contains check keeps each item listed once
        // whichever of the two runs first.
        if (!allItem.Contains(this))
            allItem.Add(this);

        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void ResetMe()
    {
        base.ResetMe();
        // Re-registers an item that was removed, while the Contains check avoids a duplicate of
        // the entry Awake already added.
        if (!allItem.Contains(this))
            allItem.Add(this);
    }

    public override void setTargetPosition(Vector3 position)
    {
        base.setTargetPosition(position);
    }

    /// <summary>
    /// determines its effect when the balloon hit something
    /// </summary>
    /// <param name="balloon">The hitter</param>
    public virtual void OnHitByWaterBalloon(WaterBalloon balloon)
    {
        //nothing here
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void TriggerCollisionEvent(GameObject objHit)
    {
        base.TriggerCollisionEvent(objHit);
    }

    protected override void OnCollisionEnter(Collision colliInfo)
    {
        base.OnCollisionEnter(colliInfo);
    }
    protected override void OnCollisionStay(Collision collInfo)
    {
        base.OnCollisionStay(collInfo);
    }

    protected override void OnParticleCollision(GameObject other)
    {
        base.OnParticleCollision(other);
    }

    public override void SelfDestruct()
    {
        base.SelfDestruct();
    }
    protected override void OnDestroy()
    {
        // Unregisters before the base teardown, so the registry no longer holds this item once
        // destruction begins.
        allItem.Remove(this);
        base.OnDestroy();
    }
    #endregion Deratives
}//end of Item class

/// <summary>
/// The item that will explode after a time
/// </summary>
public class PoleItem : Item
{
    public Animator overridedAnimator;

    public float LifeSpan = 10.0f;
    /// <summary>
    /// Runtime countdown; ResetMe reloads it from the public LifeSpan value.
    /// </summary>
    private float lifeSpan;

    public ParticleSystem waveEmitter;
    public float scanInterval = 1f;
    public float scanRadius = 500f;
    List<GameObject> surroundingObjects = new List<GameObject>();
    /// <summary>
    /// Purges destroyed objects, then returns a copy of the list that the scan coroutine replaces
    /// on each pass.
    /// </summary>
    public GameObject[] SurroundingObjects
    {
        get
        {
            surroundingObjects.RemoveAll(item => !item); return surroundingObjects.ToArray();
        }
    }
    /// <summary>
    /// A separate static registry that hides Item.allItem; a pole appears in both lists, because
    /// base.Awake also adds it to the Item registry.
    /// </summary>
    static List<PoleItem> allItem = new List<PoleItem>();

    protected override void Awake()
    {
        base.Awake();
        if (!allItem.Contains(this))
            allItem.Add(this);
    }
    protected override void Start()
    {
        base.Start();
        Item.InvokeOnDeployment(this, transform.position);

    }

    public override void ResetMe()
    {
        base.ResetMe();
        // The pole drops straight down at the shared initialVelocity.
        RigidbodyComponent.velocity = -Vector3.up * initialVelocity;
        lifeSpan = LifeSpan;
    }

    public override void setTargetPosition(Vector3 position)
    {
        base.setTargetPosition(position);
    }

    protected override void Update()
    {
        // The early returns stop the frame before anything below reads root or rootClass once the
        // owner is gone or the round is no longer IN_ROUND.
        if (!root)
        {
            SelfDestruct();
            return;
        }

        if (GameRuleBase.CurrentPlayingGameRule && GameRuleBase.CurrentPlayingGameRule.CurrentGameState != GameState.IN_ROUND)
        {
            SelfDestruct();
            return;
        }

        // The rotation is reset to identity every frame, so the pole stays upright whatever
        // contacts turn it.
        transform.rotation = new Quaternion();
        overridedAnimator.enabled = IsDestroyed;
        RigidbodyComponent.isKinematic = IsDestroyed;
        if (waveEmitter)
        {
            waveEmitter.enableEmission = CameraObserve.Instance.observed == root;
            if (rootClass)
                if (!waveEmitter.enableEmission)
                {
                    // Team stays 0 when the owner is not a BasicCharacterBase. For example, an
                    // owner on team 2 shows waves to an observed character on team 2 but not to
                    // one on team 1.
                    int team = 0;
                    if (rootClass is BasicCharacterBase)
                        team = ((BasicCharacterBase)rootClass).team;
                    if (CameraObserve.Instance.ObservedClass)
                        waveEmitter.enableEmission |= CameraObserve.Instance.ObservedClass.IsSameTeam(team);
                }
            waveEmitter.enableEmission &= IsDestroyed;
        }
        if (IsDestroyed)
        {
            RigidbodyComponent.isKinematic = false;
            // The lifespan counts down only after landing; at zero the scan stops before the pole
            // self-destructs.
            lifeSpan -= Time.deltaTime;
            if (lifeSpan <= 0f)
            {
                StopCoroutine(scanCoroutine);
                SelfDestruct();
            }
        }

    }

    Coroutine scanCoroutine;
    /// <summary>
    /// Loops until stopped: each pass keeps the characters and registered items within scanRadius,
    /// then waits delay seconds. The pole itself is included, since it is in the Item registry at
    /// distance zero.
    /// </summary>
    IEnumerator ScanCoroutine(float delay)
    {
        while (true)
        {
            List<GameObject> closeByObjs = new List<GameObject>(BasicTrianga.AllCharacterObjects);
            closeByObjs.AddRange(Item.AllItemObject());
            closeByObjs.RemoveAll(item => Vector3.Distance(transform.position, item.transform.position) > scanRadius);

            // The whole list is replaced, so arrays already handed out through SurroundingObjects
            // stay unchanged.
            surroundingObjects = closeByObjs;

            yield return new WaitForSeconds(delay);
        }
    }

    /// <summary>
    /// Left empty, so the base class's hit handling never runs for a pole.
    /// </summary>
    protected override void TriggerCollisionEvent(GameObject objHit)
    {

    }

    protected override void OnCollisionEnter(Collision colliInfo)
    {
        // Once landed, further collisions are ignored, so only one scan coroutine is ever started.
        if (IsDestroyed)
            return;
        {
            List<ContactPoint> contacts = new List<ContactPoint>(colliInfo.contacts);
            // Contacts on the owner's layer, contacts with other items and contacts inside the
            // owner's hierarchy do not count as landing.
            contacts.RemoveAll(item =>
                item.otherCollider.gameObject.layer == root.layer ||
                item.otherCollider.GetComponent<Item>() ||
                item.otherCollider.transform.root == root.transform);
            if (contacts.Count > 0)
            {
                // Any remaining contact freezes the pole, marks it as landed and starts periodic
                // scanning at scanInterval.
                RigidbodyComponent.isKinematic = true;
                IsDestroyed = true;
                scanCoroutine = StartCoroutine(ScanCoroutine(scanInterval));
            }
        }
    }

    /// <summary>
    /// Left empty, so particle hits have no effect on a pole.
    /// </summary>
    protected override void OnParticleCollision(GameObject other)
    {

    }

    protected override void OnDestroy()
    {
        allItem.Remove(this);
        base.OnDestroy();
    }
    #region External function
    public static PoleItem[] AllItem()
    {
        allItem.RemoveAll(item => item == null);

        return allItem.ToArray();
    }
    public static PoleItem[] AllItem(GameObject root)
    {
        allItem.RemoveAll(item => item == null);

        // Purges destroyed poles, then keeps only those whose root is the given owner object.
        return allItem.FindAll(item => item.root == root).ToArray();
    }

    public static PoleItem[] AllItem(int team)
    {
        allItem.RemoveAll(item => item == null);

        // The first filter drops poles whose owner class is null or destroyed; the second keeps
        // poles owned by a BasicTrianga on the given team.
        List<PoleItem> teamItem = allItem.FindAll(item => item.rootClass);
        teamItem = teamItem.FindAll(item => item.rootClass is BasicTrianga ? ((BasicTrianga)item.rootClass).IsSameTeam(team) : false);
        return teamItem.ToArray();
    }
    #endregion External function
}

/// <summary>
/// The item that will make the character impenetrable from balloon. The balloon shot will fall according to gravity.
/// </summary>
public class ShieldItem : Item
{
    #region Deratives
    /// <summary>
    /// These overrides do not call base, so a shield never joins the Item registry through Awake or
    /// ResetMe and skips the base setup.
    /// </summary>
    protected override void Awake()
    {
    }
    protected override void Start()
    {
    }

    public override void ResetMe()
    {
    }

    public override void setTargetPosition(Vector3 position)
    {
    }
    protected override void OnEnable()
    {
        // lastActive makes the deployment event fire once per enable; OnDisable clears the flag so
        // the next enable fires again.
        if (!lastActive)
        {
            InvokeOnDeployment(this, transform.position);
            lastActive = true;
        }
    }

    protected override void Update()
    {
    }

    protected override void TriggerCollisionEvent(GameObject objHit)
    {
    }

    protected override void OnCollisionEnter(Collision colliInfo)
    {
    }

    protected override void OnParticleCollision(GameObject other)
    {
    }
    bool lastActive = false;
    protected override void OnDisable()
    {
        base.OnDisable();
        lastActive = false;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

    }

    /// <summary>
    /// Left empty, so the shield is not removed through the SelfDestruct path.
    /// </summary>
    public override void SelfDestruct()
    {

    }
    #endregion Deratives

    /// <summary>
    /// Determines its effect when the balloon hit something
    /// </summary>
    /// <param name="balloon">The hitter</param>
    public override void OnHitByWaterBalloon(WaterBalloon balloon)
    {
        if (balloon)//precaution
        {
            // Only a live balloon from another shooter, with positive speed and a rigidbody, is
            // turned around.
            if (!balloon.IsDestroyed && balloon.getRoot() != root && balloon.initialVelocity > 0f && balloon.RigidbodyComponent)
            {
                Collider rootCollider = null;
                if (balloon.getRoot()) //Get the root(the shooter) collider first, simply ignore it  
                {
                    rootCollider = balloon.getRootClass() ? balloon.getRootClass().ColliderComponent : balloon.getRoot().GetComponent<Collider>();
                    if (rootCollider)
                        try
                        {
                            // Passing false re-enables collision between the balloon and its
                            // shooter's collider, so the returned balloon can hit the shooter; any
                            // exception from this call is swallowed.
                            Physics.IgnoreCollision(balloon.ColliderComponent, rootCollider, false);
                        }
                        catch (Exception)
                        { }
                }

                // The aim point is the shooter's collider centre lowered or raised to the
                // balloon's launch height, falling back to the launch position when there is no
                // shooter class.
                Vector3 startPos = balloon.getRootClass() ? balloon.getRootClass().ColliderComponent.bounds.center : balloon.StartPosition;
                startPos.y = balloon.StartPosition.y;
                Vector3 targetPosition = Utils.AITargetPosition(balloon.transform.position, startPos, balloon);
                balloon.transform.LookAt(targetPosition);
                // The balloon keeps its original speed and now travels along its new facing.
                balloon.RigidbodyComponent.velocity = balloon.transform.forward * balloon.initialVelocity;
                balloon.weaponTag = this.weaponTag;
            }
            // This runs outside the inner check, so the shield's owner claims every balloon that
            // reaches this method, turned around or not.
            balloon.setOwner(owner, this.rootClass);
        }
    }
}//end of ShieldItem



public class TurretItem : Item
{
    public Transform turret;
    public Transform fireLocation;
    public WaterBalloon bullet;
    public float fireDelay = 0.5f;
    public float accuracy = 10f;

    public float scanRadius = 100f;

    private Vector3 turretLookAtPosition;
    private float heat = 0;

    public float lifeSpan = 10.0f;

    protected override void Start()
    {
        base.Start();
        Item.InvokeOnDeployment(this, transform.position);
        // ResetMe runs from Start because OnEnable is overridden empty below.
        ResetMe();
    }

    public override void ResetMe()
    {
        base.ResetMe();
        // Aligns the turret with its owner's facing; root must already be set when this runs.
        transform.rotation = this.root.transform.rotation;
        if (AudioPlaybackManager.IsPlayable(audioSource))
            audioSource.PlayOneShot(flySound);
        turretLookAtPosition = transform.forward * 100;
    }

    protected override void OnEnable()
    {
    }

    protected override void Update()
    {

        if (!root || NetStart.serverSettings._GameState == GameState.END_ROUND)
        {
            SelfDestruct();
            return;
        }

        // Casts rootClass to BasicTrianga; a fully wet owner (wet level of at least 1) removes the
        // turret.
        if (((BasicTrianga)this.rootClass).getWet01() >= 1)
        {
            SelfDestruct();
            return;
        }


        List<BasicTrianga> charactersList = new List<BasicTrianga>(BasicTrianga.AllCharacters);
        charactersList.Remove((BasicTrianga)rootClass);
        // Drops targets beyond scanRadius, more than 100 degrees off the turret's up axis (the
        // surface normal after landing), on the owner's team, or already fully wet.
        charactersList.RemoveAll(item => Vector3.Distance(transform.position, item.transform.position) > this.scanRadius ||
            Vector3.Angle(item.transform.position - transform.position, transform.up) > 100 ||
            item.IsSameTeam(rootClass) ||
            item.getWet01() >= 1);

        BasicTrianga target = null;
        // Keeps the nearest remaining candidate; the first item only seeds the comparison.
        foreach (BasicTrianga item in charactersList)
        {
            if (!target)
            {
                target = item;
                continue;
            }

            if (Vector3.Distance(transform.position, item.transform.position) < Vector3.Distance(transform.position, target.transform.position))
            {
                target = item;
            }
        }
        if (target)
        {
            float distance = Vector3.Distance(fireLocation.position, target.ColliderComponent.bounds.center);
            // Lead time is distance divided by bullet speed. For example, 50 units at 25 units per
            // second gives 2 s, and the enemy's predicted position after 2 s is then aimed through
            // AITargetPosition.
            float travelTime = distance / bullet.initialVelocity;
            Vector3 targetPosition = Utils.AITargetPosition(fireLocation.position, target.nextPossiblePos(travelTime), bullet);

            // The aim point moves a fraction of accuracy × deltaTime toward the target each frame,
            // about 0.16 at accuracy 10 and 60 fps.
            turretLookAtPosition = Vector3.Lerp(turretLookAtPosition, targetPosition, accuracy * Time.deltaTime);
            turret.LookAt(turretLookAtPosition, transform.up);
            if (heat <= 0)
            {
                // It fires only once the cooldown has expired and the barrel is within 30 degrees
                // of the target point, then reloads heat with fireDelay.
                if (Vector3.Angle(turret.transform.forward, targetPosition - turret.transform.position) <= 30)
                {
                    heat = fireDelay;
                    WaterBalloon balloon = WaterBalloon.NewBullet(bullet.gameObject, fireLocation.position, turret.transform.rotation, weaponTag
                        );
                    // Parenting keeps the world pose, so the bullet starts exactly at the muzzle.
                    balloon.transform.SetParent(fireLocation, true);
                    balloon.setOwner(owner, rootClass, bullet.gameObject);

                    balloon.ResetMe();
                }
            }
        }

        turret.LookAt(turretLookAtPosition, transform.up);

        // The cooldown drains by real time and never drops below zero.
        heat = Mathf.Clamp(heat - Time.deltaTime, 0, scanRadius);

        lifeSpan -= Time.deltaTime;
        // When the lifespan expires the GameObject is destroyed directly, not through
        // SelfDestruct.
        if (lifeSpan <= 0)
            Destroy(gameObject);
    }

    protected override void TriggerCollisionEvent(GameObject objHit)
    {

    }

    protected override void OnCollisionEnter(Collision colliInfo)
    {
        List<ContactPoint> contacts = new List<ContactPoint>(colliInfo.contacts);
        // Only contacts on layers in castMask count as a surface to settle on.
        contacts.RemoveAll(item => !Utils.IsLayerMask(castMask, item.otherCollider.gameObject.layer)
                            );
        if (contacts.Count > 0)
        {

            //determine final rotation based on surface normal
            Vector3 finalNormal = new Vector3();
            finalNormal = contacts[0].normal;
            Vector3 finalPoint = new Vector3();
            foreach (ContactPoint item in contacts)
            {
                finalNormal += item.normal;
                finalPoint += item.point;
            }

            // The surface normal becomes up, and the current forward, flattened onto the surface,
            // stays as forward.
            transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, finalNormal), finalNormal);

            //determine final position(using point and collider's bound)
            finalPoint /= contacts.Count;
            // The averaged contact point is raised along the normal by half the collider's height,
            // so the base sits on the surface.
            transform.position = finalPoint + finalNormal.normalized * ColliderComponent.bounds.extents.y;
            // While the body is still non-kinematic, i.e. on the first landing, the aim point is
            // reset to scanRadius straight ahead of the barrel.
            if (!RigidbodyComponent.isKinematic)
                turretLookAtPosition = turret.position + turret.forward * scanRadius;
            RigidbodyComponent.isKinematic = true;
        }
    }
}//end of TurretItem


/// <summary>
/// A sphere that scans for other objects, then spawn a turret based on various factors
/// </summary>
public class TurretSeed : Item
{
    protected override void Awake()
    {
        base.Awake();
    }
    protected override void Start()
    {
        base.Start();
    }

    public override void ResetMe()
    {
        base.ResetMe();
    }

    public override void setTargetPosition(Vector3 position)
    {
        base.setTargetPosition(position);
    }
    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void TriggerCollisionEvent(GameObject objHit)
    {
        // Hits on objects that carry a BasicTrianga component skip the base handling; only other
        // objects trigger it.
        if (!objHit.GetComponent<BasicTrianga>())
            base.TriggerCollisionEvent(objHit);
    }

    protected override void OnCollisionEnter(Collision colliInfo)
    {
        base.OnCollisionEnter(colliInfo);
    }

    protected override void OnParticleCollision(GameObject other)
    {
        base.OnParticleCollision(other);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }


}//end of TurretSeed
