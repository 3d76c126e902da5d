/*
 * Drives a hosted match through command strings passed to Example.Program.Execute: "frames N" runs
 * N frames, "key", "release" and "axis" set input, and "click" presses a named menu button. Each
 * test calls Match first, which runs Fresh.Run, loads the level scene and goes through the host
 * menu, so the later steps find a running match and its characters. Other and EnemyAhead add
 * characters on a chosen team, and Balloon and Crate build bare physics objects outside the match.
 * Tests that listen on the static WaterBalloon.onHitEvent set it back to null once they are done
 * with it, so the handler does not stay on for later code.
 */
using System;
using System.IO;
using System.Linq;
using GarlaTo.GameRule;
using GarlaTo.GameRule.OfficialRule;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Characters, weapons, items and bots in a match hosted from the example's level scene.
public class CharacterTests
{
	/// <summary>
	/// The bot count goes into the host menu's "Max Player" field: Match(0) leaves only the player,
	/// and Match(1, false) leaves exactly one character, which is why callers can take
	/// AllCharacters.Single(). Returns null when no player joins.
	/// </summary>
	static BasicTrianga Match(int bots, bool player = true, Action<BasicTrianga> prefab = null)
	{
		Fresh.Run();
		Example.Program.Start("level");
		Example.Program.Execute("frames 5");
		// The play mode and its bot count chosen in the host menu.
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Team Free For All");
		Assert.True(UIHost.Type("Max Player", bots.ToString()));
		// The prefab edits run on every character prefab before "Create Server", so the characters
		// the server spawns already carry them; with no callback the loop runs over an empty
		// array.
		foreach (GameObject character in prefab == null ? new GameObject[0] : Example.Scenes.Assets().characters)
			prefab(character.GetComponent<BasicTrianga>());
		Example.Program.Execute("click Create Server");
		if (player)
		{
			// Only after picking a character and a team does NetStart.Instance.myCharacter hold
			// the player read at the end.
			Example.Program.Execute("click Trianga");
			Example.Program.Execute("click Join Team 1");
		}
		Example.Program.Execute("frames 60");
		return player ? (BasicTrianga)NetStart.Instance.myCharacter : null;
	}

	/// <summary>Another peer's player (own viewer) on that team; nobody gives it input, so it stands still.</summary>
	static BasicTrianga Other(int team, Vector3 at)
	{
		var other = (BasicTrianga)GameRuleBase.CurrentPlayingGameRule.CreatePlayer(1, team, false, -1, at);
		// Ties a viewer named "Other" on the same team to the new character's GameObject.
		NetPlayerViewer.CreatePlayerID("Other", team, true).PlayerMainGameObject = other.gameObject;
		return other;
	}

	/// <summary>An enemy on the ground ahead of the player's view, past its spawn protection.</summary>
	static BasicTrianga EnemyAhead(BasicTrianga player, float distance)
	{
		// The aim is flattened onto the ground plane and normalised, so with distance 6 the enemy
		// stands 6 units away horizontally even when the view tilts up or down; team 2 opposes the
		// player, who joined team 1 in Match.
		BasicTrianga enemy = Other(2, player.transform.position + Vector3.ProjectOnPlane(player.basedOn.forward, Vector3.up).normalized * distance);
		// 300 frames is the wait used for spawn protection to lapse; the assertion fails the test
		// if it lasts longer.
		Example.Program.Execute("frames 300");
		Assert.False(enemy.IsInvulnerable);
		return enemy;
	}

	static bool InState(BasicTrianga c, int layer, string tag)
	{
		// Layer 1 is the weapon layer, whose states the tests tell apart by the tags Switch, Shoot
		// and Reload.
		return c.CharacterAnimator.GetCurrentAnimatorStateInfo(layer).IsTag(tag);
	}

	/// <summary>
	/// The key is held for the given frames and then released without running another frame, so the
	/// release takes effect on the next frames command.
	/// </summary>
	static void Press(string key, int frames = 1)
	{
		Example.Program.Execute("key " + key);
		Example.Program.Execute("frames " + frames);
		Example.Program.Execute("release " + key);
	}

	/// <summary>What the engine logged while the frames ran.</summary>
	static string Logged(int frames)
	{
		// Console.Error is swapped for a StringWriter only while the frames run and is put back in
		// finally, so it is restored even if Execute throws.
		TextWriter stderr = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		try { Example.Program.Execute("frames " + frames); }
		finally { Console.SetError(stderr); }
		return log.ToString();
	}

	/// <summary>A balloon of no weapon, flying off at the velocity (or bursting at once, with 0).</summary>
	static WaterBalloon Balloon(Vector3 at, float velocity)
	{
		// The object is built inactive so its collider radius, position, velocity and masks are
		// all set before the balloon's setup runs at SetActive(true).
		var go = new GameObject("Balloon", typeof(SphereCollider));
		go.SetActive(false);
		go.GetComponent<SphereCollider>().radius = 0.05f;
		go.transform.position = at;
		WaterBalloon balloon = go.AddComponent<WaterBalloon>();
		balloon.initialVelocity = velocity;
		// Both masks cover the default raycast layers, so the balloon hits and splashes plain
		// objects such as the crates.
		balloon.castMask = balloon.blastLayer = Physics.DefaultRaycastLayers;
		go.SetActive(true);
		return balloon;
	}

	static Rigidbody Crate(Vector3 at, Vector3 size)
	{
		var go = new GameObject("Crate", typeof(BoxCollider), typeof(Rigidbody));
		go.transform.position = at;
		go.GetComponent<BoxCollider>().size = size;
		// With gravity off a crate stays where it is placed, so any velocity it later has comes
		// only from a push.
		go.GetComponent<Rigidbody>().useGravity = false;
		return go.GetComponent<Rigidbody>();
	}

	[Fact]
	public void InputMovesThePlayerAlongTheAimAndWalkIsSlower()
	{
		BasicTrianga player = Match(0);
		// Turning the aim first makes it differ from the body's facing by 30 to 150 degrees, so
		// the later check that the facing lies within 5 degrees of the aim shows that moving
		// turned the body.
		Example.Program.Execute("axis Mouse X 3");
		Example.Program.Execute("frames 20");
		Example.Program.Execute("release Mouse X");
		Vector3 aim = Vector3.ProjectOnPlane(player.basedOn.forward, Vector3.up).normalized;
		Assert.InRange(Vector3.Angle(aim, player.transform.forward), 30, 150);

		Vector3 start = player.transform.position;
		Example.Program.Execute("axis Vertical 1");
		Example.Program.Execute("frames 60");
		Vector3 moved = player.transform.position - start;
		// Over 60 frames at full input the player must cover 0.6 to 1.05 times player.v along the
		// aim; with v = 5 that is 3 to 5.25 units.
		Assert.InRange(Vector3.Dot(moved, aim), 0.6f * player.v, 1.05f * player.v);
		Assert.True(Vector3.Angle(aim, player.transform.forward) < 5);

		start = player.transform.position;
		// Vertical stays at 1 and Walk is never released, so this run is walking forward, and it
		// must reach only 0.15 to 0.25 times player.v.
		Example.Program.Execute("key Walk");
		Example.Program.Execute("frames 60");
		Assert.InRange(Vector3.Dot(player.transform.position - start, aim), 0.15f * player.v, 0.25f * player.v);
	}

	[Fact]
	public void AThrownBalloonWetsTheEnemyItHits()
	{
		BasicTrianga player = Match(0);
		BasicTrianga enemy = EnemyAhead(player, 6);
		BasicCharacterBase hitBy = null, hit = null;
		// Only the first two arguments are kept: the thrower and the character hit.
		WaterBalloon.onHitEvent = (s, d, w, p) => { hitBy = s; hit = d; };

		// The weapon is drawn half-way through the weapon layer's Switch state; it fires once that state has played.
		Press("Weapon 1", 2);
		Assert.Equal(1, player.getWeaponMode());
		Assert.True(InState(player, 1, "Switch"));
		Press("Fire1", 20);
		Assert.Null(player.getWeapon());
		Example.Program.Execute("frames 15");
		Weapon thrower = player.getWeapon();
		Assert.Same(player.rightHand, thrower.transform.parent);
		// The weapon is drawn with its full ammo count.
		Assert.Equal(thrower.ammo, thrower.getAmmoCount());

		Example.Program.Execute("frames 30");
		Assert.True(InState(player, 1, "Shoot"));
		Press("Fire1", 1);
		// A single one-frame press spends exactly one balloon.
		Assert.Equal(thrower.ammo - 1, thrower.getAmmoCount());
		for (int i = 0; i < 60 && !hit; i++)
			Example.Program.Execute("frames 1");
		Assert.Same(player, hitBy);
		Assert.Same(enemy, hit);
		Assert.True(enemy.getWet01() > 0);
		WaterBalloon.onHitEvent = null;

		// Emptied, the weapon reloads in the Reload state and can throw again after it.
		Press("Fire1", 90);
		Assert.True(InState(player, 1, "Reload"));
		Press("Fire1", 60);
		// Holding Fire1 through the reload throws nothing and does not yet refill; the full count
		// shows only after the further 90 frames.
		Assert.Equal(0, thrower.getAmmoCount());
		Example.Program.Execute("frames 90");
		Assert.True(InState(player, 1, "Shoot"));
		Assert.Equal(thrower.ammo, thrower.getAmmoCount());
	}

	[Fact]
	public void ADeployedTurretAimsAtTheEnemyAndWetsIt()
	{
		BasicTrianga player = Match(0);
		BasicTrianga enemy = EnemyAhead(player, 8);
		BasicCharacterBase hitBy = null;
		// Hits on anyone but the enemy leave hitBy as it was.
		WaterBalloon.onHitEvent = (s, d, w, p) => hitBy = d == enemy ? s : hitBy;

		Press("Weapon 1");
		Example.Program.Execute("frames 60");
		Weapon thrower = player.getWeapon();
		Press("Weapon 2");
		Assert.Null(player.getWeapon());
		// Switching away puts the thrower on the equipment rig's weapon mount, and getWeapon is
		// null until the switch ends.
		Assert.Same(player.skinObject.equipmentRig.weapon, thrower.transform.parent);
		Example.Program.Execute("frames 60");
		Assert.IsType<TurretDeployer>(player.getWeapon());

		Press("Fire1", 5);
		TurretItem turret = UnityEngine.Object.FindObjectOfType<TurretItem>();
		// The deployed turret has the player's GameObject as its root, which is what makes its
		// later hit count as the player's.
		Assert.Same(player.gameObject, turret.getRoot());
		for (int i = 0; i < 300 && !hitBy; i++)
			Example.Program.Execute("frames 1");
		Assert.Same(player, hitBy);
		Assert.True(enemy.getWet01() > 0);
		// The turret's facing must lie within 30 degrees of the direction to the centre of the
		// enemy's collider.
		Assert.InRange(Vector3.Angle(turret.turret.forward, enemy.ColliderComponent.bounds.center - turret.turret.position), 0, 30);
		WaterBalloon.onHitEvent = null;
	}

	[Fact]
	public void ABotDrawsItsWeaponAndThrowsAtAnEnemyInSight()
	{
		Match(1, false);
		BasicTrianga bot = BasicTrianga.AllCharacters.Single();
		// 3 - team picks the other team: team 1 gives 2 and team 2 gives 1; the enemy is placed 8
		// units in front of the bot.
		BasicTrianga enemy = Other(3 - bot.team, bot.transform.position + bot.transform.forward * 8);
		BasicCharacterBase hitBy = null;
		WaterBalloon.onHitEvent = (s, d, w, p) => hitBy = d == enemy ? s : hitBy;
		for (int i = 0; i < 600 && !hitBy; i++)
			Example.Program.Execute("frames 1");
		// The handler is cleared before the assertions, so a failing assertion does not leave it
		// in place.
		WaterBalloon.onHitEvent = null;
		Assert.Same(bot, hitBy);
		Assert.True(bot.getWeapon());
		Assert.True(enemy.getWet01() > 0);
		// The AI manager's scans answer who sees whom.
		Assert.True(AIManager.CanSee(bot.gameObject, enemy.gameObject));
		Assert.Equal(new[] { bot.gameObject }, AIManager.WhoCanSeeMe(enemy.gameObject));
	}

	[Fact]
	public void AnAIScanFittedToTheCharactersTakesItsWholeIntervalForAPass()
	{
		Match(1, false);
		BasicTrianga bot = BasicTrianga.AllCharacters.Single();
		BasicTrianga enemy = Other(3 - bot.team, bot.transform.position + bot.transform.forward * 8);
		// Each test sets these on the shared AIManager instance; the 120 frames let the first
		// passes find the enemy.
		AIManager.Instance.waitType = AIManager.YieldType.FIT_AI_NUMBER;
		AIManager.Instance.waitInterval = 1;
		Example.Program.Execute("frames 120");
		Assert.True(AIManager.CanSee(bot.gameObject, enemy.gameObject));

		// Two rows of 0.5 s each: a pair is looked at again a second after it was.
		enemy.GetComponent<Rigidbody>().position += Vector3.right * 2000;
		for (int i = 0; i < 120 && AIManager.CanSee(bot.gameObject, enemy.gameObject); i++)
			Example.Program.Execute("frames 1");
		enemy.GetComponent<Rigidbody>().position -= Vector3.right * 2000;
		int frames = 0;
		for (; frames < 120 && !AIManager.CanSee(bot.gameObject, enemy.gameObject); frames++)
			Example.Program.Execute("frames 1");
		// frames counts from putting the enemy back until a scan sees it again, with a few frames
		// of slack either way.
		Assert.InRange(frames, 55, 65);
	}

	[Fact]
	public void ABotWithoutSensorsOrPlainWeaponsAndWettedByAnObjectThatIsNoCharacterKeepsGoing()
	{
		Match(1, false, prefab => prefab._SensorsGroupPrefab = null);
		BasicTrianga bot = BasicTrianga.AllCharacters.Single();
		bot.AILevel = 10;
		// Instantiate gives the bot its own copy of the data, so clearing the first weapon does
		// not change the asset other characters use.
		bot.characterData = UnityEngine.Object.Instantiate(bot.characterData);
		bot.characterData.weaponList[0] = null;

		// Water from a weapon that no character holds.
		Weapon launcher = UnityEngine.Object.Instantiate(bot.characterData.weaponList[1]);
		((BasicCharacterBase)bot).addWet(10, launcher.gameObject);
		Assert.True(bot.getWet01() > 0);
		// 1800 frames must pass with no "Exception" in what the engine wrote to the error stream.
		Assert.DoesNotContain("Exception", Logged(1800));
	}

	[Fact]
	public void ABotWalksFromWaypointToWaypoint()
	{
		Match(1, false);
		BasicTrianga bot = BasicTrianga.AllCharacters.Single();
		Assert.True(bot.controlledByAI);
		// GetComponentsInChildren includes the path's own transform first, which Skip(1) drops so
		// only the waypoints stay.
		Transform[] waypoints = UnityEngine.Object.FindObjectOfType<Waypoints>().GetComponentsInChildren<Transform>().Skip(1).ToArray();
		var reached = new System.Collections.Generic.HashSet<Transform>();
		for (int i = 0; i < 1200 && reached.Count < 2; i++)
		{
			Example.Program.Execute("frames 1");
			// A waypoint counts as reached once the bot comes within bot.v of it; the loop ends at
			// two waypoints or 1200 frames.
			reached.UnionWith(waypoints.Where(w => Vector3.Distance(w.position, bot.transform.position) < bot.v));
		}
		Assert.Equal(2, reached.Count);
	}

	[Fact]
	public void ASoakedMaskManJoinsTheTeamThatTouchesHimAndWalksToItsBase()
	{
		Match(0);
		GameRuleBase rule = GameRuleBase.CurrentPlayingGameRule;
		BasicMaskMan prefab = GameRuleManager.Instance.AllSupportedGameRules.OfType<RuleSBotGuidance>().Single().SBotPrefab;
		var maskMan = (BasicMaskMan)rule.CreatePlayer(prefab.gameObject, 0, true, 8, new Vector3(10, 0, 0));
		Example.Program.Execute("frames 60");
		// Wetting the mask man to 80% of wetMax stops his attack within one frame.
		maskMan.addWet(maskMan.wetMax * 0.8f);
		Example.Program.Execute("frames 1");
		Assert.False(maskMan.IsAttacking);

		// A team-1 character placed 0.4 units away touches him, and two frames later he is on team
		// 1.
		Other(1, maskMan.transform.position + Vector3.right * 0.4f);
		Example.Program.Execute("frames 2");
		Assert.Equal(1, maskMan.team);
		// Team 1's base is the first spawn position; he must get more than his v closer to it
		// within 120 frames.
		Vector3 teamBase = MapSettings.Instance.spawnPos[0].transform.position;
		float before = Vector3.Distance(maskMan.transform.position, teamBase);
		Example.Program.Execute("frames 120");
		Assert.True(Vector3.Distance(maskMan.transform.position, teamBase) < before - maskMan.v);
	}

	[Fact]
	public void APeerToPeerBotWalksThePathTheAStarDriverFinds()
	{
		Match(0, false);
		var go = new GameObject("P2P", typeof(Rigidbody), typeof(CapsuleCollider), typeof(NetworkView), typeof(Animator));
		// The bot is built inactive so its collider, skin, speed and AI settings are in place
		// before it starts.
		go.SetActive(false);
		go.GetComponent<CapsuleCollider>().center = Vector3.up;
		var bot = go.AddComponent<GarlaTo.BasicP2PCharacter>();
		bot.skinPrefab = Example.Scenes.Assets().characters[0].GetComponent<BasicTrianga>().skinPrefab;
		bot.controlledByAI = true;
		bot.speed = 20;
		bot.AIRandomInterval = 0.1f;
		go.SetActive(true);
		Example.Program.Execute("frames 300");
		// A new GameObject starts at the origin, so being more than 5 units from it means the bot
		// walked.
		Assert.True(Vector3.Distance(Vector3.zero, go.transform.position) > 5);
	}

	[Fact]
	public void APathEnabledAgainRegistersItsWaypointsAndEveryPathsDriverIsServed()
	{
		Match(0, false);
		Waypoints path = UnityEngine.Object.FindObjectOfType<Waypoints>();
		int count = Waypoints.WaypointCount;
		path.gameObject.SetActive(false);
		Example.Program.Execute("frames 1");
		path.gameObject.SetActive(true);
		// After being disabled and enabled again the path registers exactly as many waypoints as
		// before, and its first child maps back to it.
		Assert.Equal(count, Waypoints.WaypointCount);
		Assert.Same(path, Waypoints.GetAssociatedPath(path.transform.GetChild(0).gameObject));

		// Drivers that work on the main thread (the nav mesh driver; this scene bakes no nav mesh, so its paths fail).
		Waypoints second = new GameObject("Second Path").AddComponent<Waypoints>();
		// Both paths are checked, so the second path's driver is served as well as the first.
		foreach (Waypoints p in new[] { path, second })
		{
			p.overrideDriver = new GameObject("Driver").AddComponent<WaypointsDriverNavMesh>();
			p.overrideDriver.useMainThread = true;
			Waypoints.Directive directive = p.GetDirective(Vector3.zero, Vector3.forward * 10);
			Assert.Equal(Waypoints.Directive.DIRECTIVE_STATUS.CALCULATING, directive.directiveStatus);
			Example.Program.Execute("frames 2");
			Assert.Equal(Waypoints.Directive.DIRECTIVE_STATUS.FAILED, directive.directiveStatus);
		}
	}

	[Fact]
	public void AShieldWithoutItsElectroSphereStillClearsEnemyItemsAroundItsUser()
	{
		BasicTrianga player = Match(0);
		BasicTrianga enemy = EnemyAhead(player, 8);
		((ShieldDeployer)player.weaponList[2])._ElectroSpherePrefab = null;
		Press("Weapon 3");
		Example.Program.Execute("frames 360");
		Assert.IsType<ShieldDeployer>(player.getWeapon());

		var turret = (TurretItem)UnityEngine.Object.Instantiate(((Weapon)player.weaponList[1]).bullet, player.transform.position + player.transform.forward * 2, Quaternion.identity).GetComponent<Item>();
		// The turret is owned by the enemy and stands 2 units in front of the player.
		turret.setOwner(Network.player, enemy);
		Example.Program.Execute("frames 2");
		Press("Fire1", 5);
		// A destroyed engine object compares as false, so this passes once the shield has removed
		// the enemy's turret.
		Assert.False(turret);
	}

	[Fact]
	public void ARaycastBalloonHitsWhatItPassesBetweenFrames()
	{
		Match(0, false);
		Vector3 at = new Vector3(0, 20, 0);
		// The crate is 0.1 thick, so it covers z from 10.45 to 10.55; being kinematic it stays put
		// when hit.
		Crate(at + Vector3.forward * 10.5f, new Vector3(2, 2, 0.1f)).isKinematic = true;
		// 2 units a frame: the balloon is never inside the thin crate on a frame.
		WaterBalloon balloon = Balloon(at, 120);
		balloon.GetComponent<Rigidbody>().useGravity = false;
		balloon.useRaycast = true;
		Example.Program.Execute("frames 8");
		Assert.True(balloon.IsDestroyed);
		// In 8 frames the balloon could travel about 16 units, so stopping between z 9 and 11
		// shows it burst at the crate.
		Assert.InRange(balloon.transform.position.z, 9, 11);
	}

	[Fact]
	public void ASplashPushesLessTowardsTheEdgeOfItsBlastAndGoesWithoutParticles()
	{
		BasicTrianga player = Match(0);
		Vector3 at = new Vector3(0, 20, 0);
		// Seen from the blast centre, the near crate is 0.6 away, just past minBlastRadius 0.5,
		// and the far one 1.4 away, close to blastRadius 1.5.
		Rigidbody near = Crate(at + Vector3.right * 0.6f, Vector3.one * 0.2f), far = Crate(at + Vector3.right * -1.4f, Vector3.one * 0.2f);
		WaterBalloon splash = Balloon(at, 0);
		splash.blastRadius = 1.5f;
		splash.minBlastRadius = 0.5f;
		splash.knockBackForce = 3;
		splash.flyTime = 0.5f;
		splash.setOwner(Network.player, player);
		Example.Program.Execute("frames 1");
		Assert.True(splash.IsDestroyed);
		// Near the inner radius the push is close to the full knockBackForce of 3; near the edge
		// it drops to 0.1 to 0.5.
		Assert.InRange(near.velocity.magnitude, 2.5f, 3);
		Assert.InRange(far.velocity.magnitude, 0.1f, 0.5f);
		Example.Program.Execute("frames 40");
		// 40 frames later nothing of the splash is left, since no particles are waiting to finish.
		Assert.False(splash);
	}

	[Fact]
	public void AThrowersRangeIsHowFarItsBalloonFliesAt45Degrees()
	{
		Match(0, false);
		Weapon thrower = Example.Scenes.Assets().characters[0].GetComponent<BasicTrianga>().characterData.weaponList[0];
		Vector3 at = new Vector3(0, 50, 0);
		// Rotating -45 degrees about x tilts the forward direction 45 degrees upwards.
		var balloon = ((GameObject)UnityEngine.Object.Instantiate(thrower.bullet, at, Quaternion.Euler(-45, 0, 0))).GetComponent<WaterBalloon>();
		// Two frames first lift the balloon above its launch height, so the loop, which runs while
		// it is higher, does not end at once.
		Example.Program.Execute("frames 2");
		for (int i = 0; i < 600 && balloon.transform.position.y > at.y; i++)
			Example.Program.Execute("frames 1");
		// Where it falls back to launch height, the forward distance must be within 1.5 units of
		// getMaxRange().
		Assert.InRange(balloon.transform.position.z - at.z, thrower.getMaxRange() - 1.5f, thrower.getMaxRange() + 1.5f);
	}

	[Fact]
	public void AnObserverSwitchesBackToTheLastPlayerAfterTheListShrank()
	{
		Match(3, false);
		// NetStart's own observer menu (its legacy IMGUI): observing a player hides the cursor, then Fire1 and Fire2 switch.
		NetStart.Instance.disableLegacyGUI = false;
		Example.Program.Execute("frames 1");
		BasicTrianga[] bots = BasicTrianga.AllCharacters;
		// Observing a bot through the menu hides the cursor, and from then on Fire1 and Fire2
		// switch between players.
		GUIRecorder.QueueClick("Observe:\n" + bots[0].name);
		Example.Program.Execute("frames 1");
		CameraObserve observe = UnityEngine.Object.FindObjectOfType<CameraObserve>();
		// Fire1 steps to the next player, at most three times, until the third bot is observed.
		for (int i = 0; i < 3 && observe.observed != bots[2].gameObject; i++)
		{
			Press("Fire1");
			Example.Program.Execute("frames 1");
		}
		Assert.Same(bots[2].gameObject, observe.observed);
		UnityEngine.Object.Destroy(bots[2].gameObject);
		UnityEngine.Object.Destroy(bots[1].gameObject);
		Example.Program.Execute("frames 1");
		// After two of the three bots are destroyed, Fire2 must fall back to the first bot, the
		// only one left.
		Press("Fire2");
		Assert.Same(bots[0].gameObject, observe.observed);
	}
}
