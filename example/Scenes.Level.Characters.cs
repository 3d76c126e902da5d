using System.Collections.Generic;
using GarlaTo.Common;
using GarlaTo.GameRule.OfficialRule;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// The characters' Inspector values the level's prefabs leave at their defaults, the weapons and
		/// items they carry (slots Weapon 1-4 and Item), the bots' path finder and the SBot mask man.
		/// </summary>
		static void CharacterAssets(LevelAssets a)
		{
			BasicTrianga trianga = a.characters[0].GetComponent<BasicTrianga>();
			Weapon thrower = trianga.characterData.weaponList[0];
			thrower.ammo = 3;
			thrower.coolDown = 0.4f;
			thrower.reloadTime = 2;
			thrower.magazine = Child(thrower.transform, "Magazine", new Vector3(0, -0.1f, 0)).gameObject.AddComponent<Magazine>();
			WaterBalloon balloon = thrower.BulletClass;
			Flight(balloon, 25, 100);
			Trail(balloon);
			// Where it bursts it leaves a splash that wets and pushes what it reaches in the open.
			WaterBalloon splash = Prefab<WaterBalloon>(a.holder, "Splash");
			Flight(splash, 0, 0);
			Trail(splash);
			splash.wetValue = 50;
			foreach (WaterBalloon b in new[] { balloon, splash })
			{
				b.knockBackForce = 3;
				b.blastRadius = 1.5f;
				b.minBlastRadius = 0.5f;
			}
			balloon.splashAfterDeath = splash.gameObject;

			// Items: each deployer throws its item as its bullet.
			TurretItem turret = Item<TurretItem>(a, "Turret", typeof(BoxCollider));
			turret.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
			turret.turret = Child(turret.transform, "Turret Head", new Vector3(0, 0.5f, 0));
			turret.fireLocation = Child(turret.turret, "Fire Location", new Vector3(0, 0, 0.5f));
			turret.bullet = balloon;
			turret.scanRadius = 30;
			Weapon turretDeployer = Deployer<TurretDeployer>(a, "Turret Deployer", turret, GarlaToTag.Turret);

			ShieldItem shield = Item<ShieldItem>(a, "Digital Shield", typeof(BoxCollider));
			shield.GetComponent<BoxCollider>().size = new Vector3(2, 2, 0.2f);
			shield.GetComponent<Rigidbody>().isKinematic = true;
			ShieldDeployer shieldDeployer = Deployer<ShieldDeployer>(a, "Shield Deployer", null, GarlaToTag.DigitalShield);
			shieldDeployer._ShieldItemPrefab = shield.gameObject;
			shieldDeployer._ElectroSpherePrefab = Child(a.holder.transform, "Electro Sphere", Vector3.zero).gameObject;
			shieldDeployer.shieldDistance = 1.5f;
			shieldDeployer.sphereRadius = 5;
			shieldDeployer.coolDown = 5;
			// A shot that empties the clip starts a reload, which switches the shield off: it holds several charges.
			shieldDeployer.ammo = 3;

			PoleItem pole = Item<PoleItem>(a, "Pole", typeof(CapsuleCollider), typeof(Animator));
			pole.overridedAnimator = pole.GetComponent<Animator>();
			pole.scanRadius = 30;
			Weapon poleDeployer = Deployer<PoleDeployer>(a, "Pole Deployer", pole, GarlaToTag.Pole);

			DiskItem disk = Item<DiskItem>(a, "Disk Dryer", typeof(SphereCollider));
			disk.scanRange = 20;
			disk.maxDistance = 50;
			Weapon diskDeployer = Deployer<DiskDryerDeployer>(a, "Disk Dryer Deployer", disk, GarlaToTag.DiskDryer);

			foreach (GameObject character in a.characters)
			{
				BasicTrianga body = character.GetComponent<BasicTrianga>();
				// Characters have a layer of their own (items thrown by one ignore that layer when they land).
				character.layer = CharacterLayer;
				body.h = 10;
				body.characterData.weaponList = new[] { thrower, turretDeployer, shieldDeployer, poleDeployer, diskDeployer };
			}

			// The SBot Guidance rule's bot: a mask man whose fourth weapon is the balloon thrower.
			BasicMaskMan maskMan = Prefab<BasicMaskMan>(a.holder, "SBot", typeof(Rigidbody), typeof(CapsuleCollider), typeof(NetworkView), typeof(Animator));
			maskMan.tag = "Player";
			maskMan.gameObject.layer = CharacterLayer;
			maskMan.shortName = "SBot";
			maskMan.characterTag = GarlaToTag.Other;
			maskMan.skinPrefab = trianga.skinPrefab;
			maskMan._SensorsGroupPrefab = trianga._SensorsGroupPrefab;
			maskMan.characterData = ScriptableObject.CreateInstance<CharacterData>();
			maskMan.characterData.weaponList = new[] { null, null, null, thrower };
			maskMan.wetMax = 100;
			maskMan.v = 6;
			maskMan.h = 10;
			maskMan.jumpForce = 5;
			CapsuleCollider capsule = maskMan.GetComponent<CapsuleCollider>();
			capsule.center = new Vector3(0, 0.9f, 0);
			capsule.height = 1.8f;
			capsule.radius = 0.3f;
			foreach (GarlaTo.GameRule.GameRuleBase rule in a.rules)
				if (rule is RuleSBotGuidance)
					((RuleSBotGuidance)rule).SBotPrefab = maskMan;

			// Bots ask the A* path finder for their routes (AstarPath sits in the level).
			a.gameSettings.defaultWaypointDriver = Prefab<WaypointsDriverAStar>(a.holder, "Waypoints Driver");
		}

		/// <summary>The level's path finder, the bots' line of sight and the SBot's spawn point.</summary>
		static void LevelCharacters(LevelAssets a, List<GameObject> roots)
		{
			SceneObject(roots, "A*", typeof(AstarPath));
			roots.Find(r => r.name == "AIManager").GetComponent<AIManager>().castLayer = Physics.DefaultRaycastLayers;
			MapSettings map = roots.Find(r => r.name == "MapSettings").GetComponent<MapSettings>();
			Transform special = Child(map.transform, "SBot Spawn", new Vector3(0, 1, 0));
			special.localScale = new Vector3(4, 0, 4);
			map.specialSpawnPos = new[] { special.gameObject };
		}

		const int CharacterLayer = 8;

		static void Flight(WaterBalloon balloon, float velocity, float range)
		{
			balloon.initialVelocity = velocity;
			balloon.maxDistance = range;
			balloon.blastLayer = Physics.DefaultRaycastLayers;
			balloon.castMask = Physics.DefaultRaycastLayers;
		}

		/// <summary>A blank trail: a flown balloon lingers flyTime after it bursts, then goes; a splash goes when its burst has played.</summary>
		static void Trail(WaterBalloon balloon)
		{
			ParticleSystem trail = balloon.gameObject.AddComponent<ParticleSystem>();
			trail.loop = balloon.initialVelocity > 0;
			trail.duration = trail.startLifetime = 0.5f;
		}

		static T Item<T>(LevelAssets a, string name, params System.Type[] components) where T : Item
		{
			T item = Prefab<T>(a.holder, name, components);
			Flight(item, 10, 50);
			return item;
		}

		static T Deployer<T>(LevelAssets a, string name, Item item, GarlaToTag tag) where T : Weapon
		{
			T deployer = Prefab<T>(a.holder, name, typeof(BoxCollider));
			deployer.bullet = item ? item.gameObject : null;
			deployer.fireLocation = Child(deployer.transform, "Fire Location", new Vector3(0, 0, 1));
			deployer.preview = new Texture2D(1, 1);
			deployer.crosshair = new Texture2D(1, 1);
			deployer.weaponTag = tag;
			deployer.reloadTime = 10;
			if (item)
				item.weaponTag = tag;
			return deployer;
		}
	}
}
