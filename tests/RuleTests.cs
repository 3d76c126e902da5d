/*
 * Plays one match under each official game rule against bots in the level scene and follows the
 * rule's state machine through rounds, scores, messages and respawns. Choose opens the level's
 * server menu, selects the rule and types its settings, then returns the active parameter object,
 * so a test can change fields before StartServer creates the server and waits for play. Until
 * steps frames up to a time limit at 60 frames a second and reports the rule's state and message
 * if it fails. Soak makes one character score a hit on another with a water balloon dropped on the
 * target on the thrower's behalf.
 */
using System;
using System.IO;
using System.Linq;
using GarlaTo.GameRule;
using GarlaTo.GameRule.OfficialRule;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A match under each official rule, hosted from the level scene as NetStart starts it.</summary>
public class RuleTests
{
	static GameRuleBase Rule { get { return GameRuleBase.CurrentPlayingGameRule; } }

	static int Score(int team) { return Rule.teamManager.GetTeam(team).teamScore; }

	/// <summary>The level's menu: Start Server, the play mode's button (OnSelectGameRule), its settings typed as the host would.</summary>
	static T Choose<T>(string rule, params string[] settings) where T : RuleParametersBase
	{
		// Fresh.Run takes no folder here, and five frames let the menu come up before the clicks.
		Fresh.Run();
		Example.Program.Start("level");
		Engine.Frames(5);
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click " + rule);
		foreach (string setting in settings)
			Example.Program.Execute("type " + setting);
		// The cast throws if the chosen rule's parameters are not of type T.
		return (T)GameRuleManager.Instance.ActiveParameters;
	}

	static void StartServer()
	{
		Example.Program.Execute("click Create Server");
		Engine.Frames(30);
		Assert.True(GameRuleManager.Instance.IsPlaying);
	}

	static void Until(Func<bool> done, float seconds, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
	{
		// The limit is seconds * 60 frames, so 6 seconds allow 360; the loop stops early once done
		// is true, and done is checked once more for the assert, whose message carries the
		// caller's line.
		for (int i = 0; i < seconds * 60 && !done(); i++)
			Engine.Frame();
		Assert.True(done(), "line " + line + ": " + Rule.CurrentGameState + " '" + Rule.RuleEventMessage + "'");
	}

	static BasicTrianga Bot(int team)
	{
		// A BasicMaskMan can also be a BasicTrianga, so it is filtered out and only an ordinary
		// team bot is picked.
		return BasicTrianga.AllCharactersOfType<BasicTrianga>().First(c => c.team == team && !(c is BasicMaskMan));
	}

	static bool AtSpawn(BasicCharacterBase c, int spawn)
	{
		// Being within 4 units of the spawn point counts as standing at it.
		return Vector3.Distance(c.transform.position, MapSettings.Instance.spawnPos[spawn].transform.position) < 4;
	}

	/// <summary>A water balloon thrown by <paramref name="by"/> bursts on <paramref name="target"/> once its spawn protection is over.</summary>
	static void Soak(BasicCharacterBase by, BasicCharacterBase target, float wet)
	{
		Until(() => !target.IsInvulnerable, 6);
		// The balloon prefab is the first weapon's bullet of the first character in the scene
		// assets.
		GameObject bullet = Example.Scenes.Assets().characters[0].GetComponent<BasicTrianga>().characterData.weaponList[0].bullet;
		bool hit = false;
		// The hook records only a hit on this target with exactly this wet value, so hits between
		// other characters do not end the loop.
		WaterBalloon.onHitEvent = (source, dest, wetValue, at) => hit |= dest == target && wetValue == wet;
		// The target may be throwing too: a balloon that bursts on its balloon is thrown again.
		for (int i = 0; i < 5 && !hit; i++)
		{
			// Each try drops a balloon at rest one unit above the target, owned by the thrower,
			// and waits two frames; there are at most 5 tries.
			var balloon = ((GameObject)UnityEngine.Object.Instantiate(bullet, target.transform.position + Vector3.up, Quaternion.identity)).GetComponent<WaterBalloon>();
			balloon.GetComponent<Rigidbody>().velocity = Vector3.zero;
			balloon.wetValue = wet;
			balloon.setOwner(Network.player, by);
			Engine.Frames(2);
		}
		// The hook is cleared so that later hits do not run this closure.
		WaterBalloon.onHitEvent = null;
	}

	[Fact]
	public void TeamFreeForAllEndsAtTheScoreCapAndRedeploysAtTheTeamsSpawn()
	{
		Choose<RuleTeamFreeForAll.TFFAParam>("Team Free For All", "Max Player 2", "Max Score (0 = Infinite) 5", "Game time (in minute, 0 = Infinite) 0");
		StartServer();
		Assert.Equal(2, Rule.teamManager.TeamCount);
		Assert.Equal(GameState.IN_ROUND, Rule.CurrentGameState);
		BasicTrianga one = Bot(1), two = Bot(2);
		Assert.True(AtSpawn(one, 0) && AtSpawn(two, 1));

		// One soaking hit of 5000 gives team 1 10 points, which passes the cap of 5 and ends the
		// match.
		Soak(one, two, 5000);
		Until(() => Rule.CurrentGameState == GameState.INTERMISSION, 1);
		Assert.Equal(new[] { 10, 0 }, new[] { Score(1), Score(2) });
		Assert.Equal("Halt!", Rule.RuleEventMessage);
		Assert.Equal("Re-deploy in 05", Rule.GetCharacterNotification(two));
		Until(() => Rule.RuleEventMessage == "Team 1 won!", 6);
		// Once the soaked bot's wetness drops below full, it is expected back at team 2's spawn.
		Until(() => two.getWet01() < 1, 2);
		Assert.True(AtSpawn(two, 1));

		Until(() => Rule.CurrentGameState == GameState.IN_ROUND, 15);
		// When play resumes, both scores start again from zero.
		Assert.Equal(new[] { 0, 0 }, new[] { Score(1), Score(2) });

		// NetStart's own in-game menu (its legacy IMGUI, which this level's Inspector turns off for the uGUI menu).
		NetStart.Instance.disableLegacyGUI = false;
		Engine.Frame();
		Assert.Contains("button: Clear all AI", GUIRecorder.Drawn.Select(d => d.ToString()));
		Example.Program.Execute("click Clear all AI");
		Engine.Frames(2);
		// Assert.DoesNotContain with c => c uses Unity's bool test, so it passes only when every
		// listed character has been destroyed.
		Assert.DoesNotContain(BasicTrianga.AllCharacters, c => c);
		Example.Program.Execute("click Halt the Game");
		Engine.Frames(2);
		Assert.False(Network.isServer);
		Assert.False(GameRuleManager.Instance.IsPlaying);
	}

	[Fact]
	public void TeamTacticsWinsARoundWhenOneTeamIsLeftThenDrawsOnTimeAndFinishes()
	{
		// A round time of 0.05 minutes is 3 seconds, short enough for round 2 to end in a draw
		// within the 9-second wait below.
		var p = Choose<RuleTeamTactics.TTacticsParam>("Team Tactics", "Max Player 2", "Round Count 2", "Preparation Time (sec) 1", "Round Time (min, 0 = infinite) 0.05");
		p.timePreparation = 0; // debug-only settings
		p.timePostRound = 1;
		p.intermissionTime = 1;
		StartServer();
		// The pre-round time of 5 is not typed in the menu; the test expects it as set.
		Assert.Equal(5, p.timePreRound);
		Assert.Equal(GameState.PRE_ROUND, Rule.CurrentGameState);
		Until(() => Rule.CurrentGameState == GameState.IN_ROUND, 5);
		BasicTrianga one = Bot(1), two = Bot(2);

		Soak(one, two, 5000);
		Assert.Equal(GameState.END_ROUND, Rule.CurrentGameState);
		Assert.Equal("Winners: Team 1", Rule.RuleEventMessage);
		Assert.Equal(new[] { 10, 0 }, new[] { Score(1), Score(2) });

		Until(() => Rule.CurrentGameState == GameState.PRE_ROUND, 2);
		Assert.Equal("Round 2 of 2", Rule.RuleEventMessage);
		// Round 2 begins with the soaked bot dry and back at its spawn.
		Assert.True(two.getWet01() < 1 && AtSpawn(two, 1));
		Until(() => Rule.CurrentGameState == GameState.END_ROUND, 9);
		Assert.Equal("It's a Draw!", Rule.RuleEventMessage);
		Until(() => Rule.CurrentGameState == GameState.INTERMISSION, 2);
		Assert.Equal("Game Finished!", Rule.RuleEventMessage);
		// The finished match keeps its scores until the next match begins.
		Assert.Equal(new[] { 10, 0 }, new[] { Score(1), Score(2) });
		// The next match starts from zero.
		Until(() => Rule.CurrentGameState == GameState.PRE_ROUND, 2);
		Assert.Equal(new[] { 0, 0 }, new[] { Score(1), Score(2) });
	}

	[Fact]
	public void TechDemoStaysInRoundAndRedeploysASoakedPlayerAtTheFirstSpawn()
	{
		var p = Choose<RuleTechDemo.TechDemoParam>("Tech Demo");
		StartServer();
		Assert.Equal(1, p.teamCount);
		Assert.Equal(10, p.respawnTime);
		Example.Program.Execute("click Trianga");
		Example.Program.Execute("click Join Team 1");
		Engine.Frames(2);
		BasicCharacterBase me = NetStart.Instance.myCharacter;
		// The rule itself creates the team 1 bot that throws at the player.
		BasicCharacterBase bot = Rule.CreatePlayer(1, 1, true, 5);
		Engine.Frames(2);

		Soak(bot, me, 5000);
		// The respawn time of 10 shows up as the countdown, and the 11-second wait below covers
		// it.
		Assert.Equal("Re-deploy in 10", Rule.GetCharacterNotification(me));
		// Soaked, the character plays its Wet state, then lies immobilized in its Reset state until redeployed.
		Until(() => me.IsImmobilized, 2);
		Until(() => me.getWet01() < 1, 11);
		Assert.True(AtSpawn(me, 0));
		Assert.False(me.IsImmobilized || ((BasicTrianga)me).CharacterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Reset"));
		Assert.Equal(GameState.IN_ROUND, Rule.CurrentGameState);
		Assert.Equal(0, Score(1));

		// Escape opens the in-game menu, and Switch Character destroys the player's character and
		// brings back the character buttons.
		Example.Program.Execute("key Escape");
		Engine.Frame();
		Example.Program.Execute("release Escape");
		Example.Program.Execute("click Switch Character");
		Engine.Frames(2);
		Assert.False(me);
		Assert.Contains("ui button: Trianga", UIHost.Describe());
	}

	[Fact]
	public void SBotGuidanceScoresTheBaseTheBotReachesAndPenalisesTakingItOut()
	{
		var p = Choose<RuleSBotGuidance.SBotParam>("SBot Guidance", "Max Player 3", "Round Count 2", "Preparation Time (sec) 5");
		p.timePreparation = 0; // debug-only settings
		p.timePostRound = 1;
		p.intermissionTime = 1;
		StartServer();
		BasicMaskMan sbot = BasicCharacterBase.AllCharactersOfType<BasicMaskMan>().Single();
		// The S-bot starts at the map's first special spawn.
		Assert.True(Vector3.Distance(sbot.transform.position, MapSettings.Instance.specialSpawnPos[0].transform.position) < 4);
		Until(() => Rule.CurrentGameState == GameState.IN_ROUND, 6);
		BasicTrianga two = Bot(2);

		// Weakened, then touched by team 2, the bot is brought to team 2's base.
		Soak(two, sbot, sbot.wetMax * 0.8f);
		// At 80 percent of its wet maximum the bot stops attacking; team 2's bot placed half a
		// unit away counts as a touch, so within a second the bot joins team 2.
		Assert.False(sbot.IsAttacking);
		two.GetComponent<Rigidbody>().position = sbot.transform.position + Vector3.right * 0.5f;
		Until(() => sbot.team == 2, 1);
		// A base no playing team holds (the map has four, the match two teams) changes nothing.
		sbot.GetComponent<Rigidbody>().position = MapSettings.Instance.spawnPos[2].transform.position;
		// stderr is captured for 10 frames and restored in finally, so any exception thrown at the
		// unheld base shows up in the log.
		TextWriter stderr = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		try { Engine.Frames(10); }
		finally { Console.SetError(stderr); }
		Assert.DoesNotContain("Exception", log.ToString());
		Assert.Equal(GameState.IN_ROUND, Rule.CurrentGameState);
		Assert.Equal(new[] { 0, 0 }, new[] { Score(1), Score(2) });
		// Spawn 1 is team 2's base, so bringing the bot there ends the round with 100 for team 2.
		sbot.GetComponent<Rigidbody>().position = MapSettings.Instance.spawnPos[1].transform.position;
		Until(() => Rule.CurrentGameState == GameState.END_ROUND, 1);
		Assert.Equal("Winner: Team 2", Rule.RuleEventMessage);
		Assert.Equal(new[] { 0, 100 }, new[] { Score(1), Score(2) });

		// Next round: team 1 takes the bot out.
		Until(() => Rule.CurrentGameState == GameState.IN_ROUND, 7);
		// A new round puts the bot back on team 0.
		Assert.Equal(0, sbot.team);
		// Soaking the bot at twice its maximum takes it out, which costs team 1 100 points and
		// ends the round at once.
		Soak(Bot(1), sbot, sbot.wetMax * 2);
		Assert.Equal(GameState.END_ROUND, Rule.CurrentGameState);
		Assert.Equal(new[] { -100, 100 }, new[] { Score(1), Score(2) });
		Until(() => Rule.CurrentGameState == GameState.INTERMISSION, 2);
		// The next match starts from zero.
		Until(() => Rule.CurrentGameState == GameState.PRE_ROUND, 2);
		Assert.Equal("Round 1 of 2", Rule.RuleEventMessage);
		Assert.Equal(new[] { 0, 0 }, new[] { Score(1), Score(2) });
	}

	[Fact]
	public void SBotGuidanceSpawnsTheBotOnAMapWhoseSpawnListHasAnEmptySlot()
	{
		Choose<RuleSBotGuidance.SBotParam>("SBot Guidance", "Max Player 0");
		// Appending null gives the map's spawn list an empty last slot before the server starts.
		MapSettings.Instance.spawnPos = MapSettings.Instance.spawnPos.Append(null).ToArray();
		StartServer();
		Assert.Single(BasicCharacterBase.AllCharactersOfType<BasicMaskMan>());
	}

	[Fact]
	public void PlayingAnotherRuleThanTheChosenOneTakesThatRulesSettings()
	{
		Choose<RuleTeamFreeForAll.TFFAParam>("Team Free For All");
		// Playing a different rule type replaces the active parameters with that rule's own type.
		Assert.True(GameRuleManager.Instance.PlayGame(typeof(RuleTeamTactics)));
		Assert.IsType<RuleTeamTactics.TTacticsParam>(GameRuleManager.Instance.ActiveParameters);
	}
}
