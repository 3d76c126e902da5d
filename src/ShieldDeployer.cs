/*
 * A timed shield weapon: fire opens an activation window, and while it lasts each Update keeps a
 * shield object and an electro sphere on the owner, destroys nearby items and holds back rises in
 * the owner's wetness. Update instantiates each prefab lazily once root is set, then positions
 * both every frame and shows them only while activeTime is positive. Reload, disable and destroy
 * end the window, and destroy also removes the spawned objects.
 */
using UnityEngine;

public class ShieldDeployer : Weapon {

	public GameObject _ShieldItemPrefab;
	public GameObject _ElectroSpherePrefab;

	private Animator anim;

	private BasicTrianga rootClassTrianga;
	private GameObject shieldItem;
	private GameObject electroSphere;
	private float activeTime;
	public float shieldDistance = 80.0f;
	public float sphereRadius = 50.0f;
	/// <summary>
	/// Wetness read on the previous frame; -1 marks no reading yet, so the first frame never rolls
	/// wetness back.
	/// </summary>
	private float lastWet = -1.0f;

	public ShieldDeployer() {
	}

	protected override void Awake () {
		base.Awake ();
		anim = GetComponent<Animator> ();
	}

	protected override void Start () {
		base.Start ();
		// The weapon removes itself when neither prefab is assigned; with one assigned, Update
		// spawns only that one.
		if (!_ShieldItemPrefab && !_ElectroSpherePrefab) {
			Destroy (gameObject);
			return;
		}
	}

	protected override void Update () {
		base.Update ();
		if (anim) {
			anim.SetBool ("Active", isHeated ());
		}
		if (root) {
			// The root class is cast to BasicTrianga, so a different type makes this throw.
			rootClassTrianga = (BasicTrianga)rootClass;
			
			if (!shieldItem && _ShieldItemPrefab) {
				// Spawned at the owner's collider centre and parented with world position kept,
				// then every ShieldItem inside the instance is bound to this owner.
				shieldItem = Instantiate (_ShieldItemPrefab.gameObject, rootClassTrianga.ColliderComponent.bounds.center, root.transform.rotation);
				shieldItem.transform.SetParent (transform, true);
				// Always loop every ShieldItem components because who the hell made a nested ShieldItems?
				ShieldItem[] shieldItems = shieldItem.GetComponentsInChildren<ShieldItem> ();
				foreach (ShieldItem nextShieldItem in shieldItems) {
					nextShieldItem.setOwner (this.netPlayerOwner, rootClassTrianga);
				}
			}
			// Skipped while the game is paused (timeScale 0), leaving the shield where it was.
			if (shieldItem && Time.timeScale != 0.0f) {
				shieldItem.transform.position = rootClassTrianga.ColliderComponent.bounds.center;
				shieldItem.transform.rotation = Quaternion.LookRotation (rootClassTrianga.GetLookAtDirection ());
				shieldItem.gameObject.SetActive (activeTime > 0.0f);
				// Rotation is set first, so forward is the look direction; with the default the
				// shield sits 80 units ahead of the collider centre.
				shieldItem.transform.position += shieldItem.transform.forward * shieldDistance;
			}

			if (!electroSphere && _ElectroSpherePrefab) {
				electroSphere = Instantiate (_ElectroSpherePrefab, rootClassTrianga.ColliderComponent.bounds.center, root.transform.rotation);
			}
			if (electroSphere) {
				// The scale uses the same sphereRadius value that sets the item-destruction radius
				// below.
				electroSphere.transform.localScale = new Vector3 (sphereRadius, sphereRadius, sphereRadius);
				electroSphere.transform.position = rootClassTrianga.ColliderComponent.bounds.center;
				electroSphere.gameObject.SetActive(activeTime > 0.0f);
			}
			if (activeTime > 0.0f) {
				// Items are spared when owned by this user on the same team, when farther than
				// sphereRadius from the collider centre, or when their exact type is ShieldItem.
				Item[] items = Item.FindAll(item => {
					if (item.getRootClass() && ((BasicTrianga)item.getRootClass()).IsSameTeam(this.root) && ((BasicTrianga)item.getRootClass()) == rootClassTrianga) {
						return false;
					}
					// The sphere is centred on the user, where the electro sphere (if any) is placed.
					if (Vector3.Distance(item.transform.position, rootClassTrianga.ColliderComponent.bounds.center) > sphereRadius) {
						return false;
					}
					return item.GetType() != typeof(ShieldItem);
				});
				foreach (Item eachItem in items) {
					eachItem.SelfDestruct ();
				}
			}
			if (!Network.isClient) {
				// Skipped on clients. Otherwise, while active, any rise in wetness since last
				// frame is undone unless wetness is already full; for example, lastWet 0.2 and now
				// 0.5 resets to 0.2.
				if (activeTime > 0.0f && rootClassTrianga.getWetOnly () > lastWet && lastWet >= 0.0f && rootClassTrianga.getWet01 () < 1.0f) {
					rootClassTrianga.setWet (lastWet);
				}
				lastWet = rootClassTrianga.getWetOnly ();
			}
		}
		// The window counts down every frame whether or not root is set, and is clamped so it
		// never goes below zero.
		activeTime -= Time.deltaTime;
		activeTime = Mathf.Clamp (activeTime, 0.0f, Mathf.Infinity);
	}

	public override bool fire () {
		if (!alwaysAvailable) {
			// alwaysAvailable bypasses the cooldown, ammo and reload checks.
			if (countCoolDown > 0f || ammoCount <= 0 || reloadTimeCount != 0f) {
				return false;
			}
		}
		countCoolDown = coolDown;
		// The extra deltaTime offsets one frame's decrement in Update, so the shield stays up for
		// roughly the whole cooldown.
		activeTime = coolDown + Time.deltaTime;
		if (!audioSource.isPlaying) {
			audioSource.PlayOneShot (soundFire);
		}
		// Ammo drops by one, clamped into 0..ammo.
		ammoCount = Mathf.Clamp (ammoCount - 1, 0, ammo);
		return true;
	}

	public override bool fire (Vector3 pos)
	{
		return fire ();
	}

	public override bool fire (Vector3 pos, Vector3 overridedFirePos)
	{
		return fire ();
	}

	public override void reload () {
		if (audioSource.isPlaying) {
			audioSource.Stop ();
		}
		// Reloading cancels any active shield and stops the fire sound.
		activeTime = 0.0f;
		base.reload ();
	}

	public override void reload (Transform otherHand) {
		if (audioSource.isPlaying) {
			audioSource.Stop ();
		}
		activeTime = 0.0f;
		base.reload (otherHand);
	}

	protected override void OnDisable () {
		// Hides the spawned objects at once, because Update no longer runs to hide them.
		activeTime = 0.0f;
		if (shieldItem) {
			shieldItem.SetActive (false);
		}
		if (electroSphere) {
			electroSphere.SetActive (false);
		}
		base.OnDisable ();
	}

	protected override void OnDestroy () {
		// The shield is parented to this weapon but the sphere is not, so both are destroyed
		// explicitly.
		Destroy (shieldItem);
		Destroy (electroSphere);
		base.OnDestroy ();
	}

}
