using System;
using System.IO;
using System.Linq;
using BSGUIPack;
using GarlaTo.Common;
using GarlaTo.GameRule;
using GarlaTo.HUD;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Run = Example.Program;

public class HudTests
{
	// A hosted Team Free For All match with at most that many players, joined as Trianga in team 1 when join.
	static BasicCharacterBase Host(string maxPlayers, bool join)
	{
		Fresh.Run();
		PlayerPrefs.SetString("PlayerName", "Tester");
		Run.Start("level");
		Run.Execute("frames 5");
		Run.Execute("click Start Server");
		Run.Execute("click Team Free For All");
		Assert.True(UIHost.Type("Max Player", maxPlayers));
		Run.Execute("click Create Server");
		if (!join) return null;
		Run.Execute("click Trianga");
		Run.Execute("click Join Team 1");
		Run.Execute("frames 2");
		return NetStart.Instance.myCharacter;
	}

	static string[] Screen()
	{
		return GUIRecorder.Drawn.Select(d => d.ToString()).Concat(UIHost.Describe()).ToArray();
	}

	static void Press(string button)
	{
		Run.Execute("key " + button);
		Run.Execute("frames 1");
		Run.Execute("release " + button);
		Run.Execute("frames 1");
	}

	[Fact]
	public void HostSettingsOfThePlayModeRuleTheMatchAndTheCharacterPanelShowsTheChosenOne()
	{
		Host("0", false);
		Assert.Equal(0, ((GarlaTo.GameRule.OfficialRule.PvpGameRuleOfficial.PvpOfficialRuleParams)GameRuleManager.Instance.ActiveParameters).maxPlayers);
		Run.Execute("frames 60");
		Assert.Empty(BasicTrianga.AllCharacters);
		Assert.Contains("ui text: Game Mode = Team Free For All", Screen());

		Run.Execute("click Quadra");
		Assert.Contains("ui slider: Wet Resistance = 1500 (disabled)", Screen());
		Assert.Contains("ui button: Join Team 2", Screen());
	}

	[Fact]
	public void TheScoreTableFillsWhileScoreIsHeld()
	{
		Host("2", true);
		Run.Execute("frames 30");
		Assert.DoesNotContain(Screen(), line => line.EndsWith("= Tester - Trianga"));
		Run.Execute("key Score");
		Run.Execute("frames 60");
		string[] screen = Screen();
		Assert.Contains("ui text: Score Label(Clone) = Tester - Trianga", screen);
		Assert.Contains("ui text: Team = Team: 1 Score: 0", screen);
		Assert.Contains("ui text: Team = Team: 2 Score: 0", screen);
	}

	[Fact]
	public void AChatMessageIsSentToAllOrToAllies()
	{
		Host("0", true);
		Press("Chat");
		Run.Execute("type ChatMess hello all");
		Run.Execute("click ---Send---");
		Assert.Contains(Screen(), line => line.EndsWith("Tester: hello all"));

		Press("SwitchChat");
		Assert.Contains("label: Chat mode: [To Ally]", Screen());
		Press("Chat");
		Run.Execute("type ChatMess hi team");
		Run.Execute("click ---Send---");
		Assert.Contains(Screen(), line => line.EndsWith("[Ally]Tester: hi team"));
	}

	[Fact]
	public void PushToTalkRecordsAndAVoiceMessagePlays()
	{
		BasicTrianga me = (BasicTrianga)Host("0", true);
		Microphone.AddDevice("Test Microphone");
		GameSettings.Instance.audioSettings.microphoneDevice = "Test Microphone";
		Run.Execute("key VoiceChat");
		Run.Execute("frames 2");
		Assert.True(Microphone.IsRecording("Test Microphone"));
		Assert.True(me.isTalking);

		Run.Execute("release VoiceChat");
		NetStart.Instance.NetworkViewComponent.RPC("VoiceChat", Network.player, "Ally", -1, 1, 5512, new float[5512]);
		Assert.True(NetStart.Instance.IsTalking);
	}

	// NetStart's legacy menu makes the player's character in team 0, which has no base of its own.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void HitsShowOnTheHudAndATakeDownInTheKillFeed(bool legacyMenu)
	{
		BasicCharacterBase me = Host("0", !legacyMenu);
		if (legacyMenu)
		{
			NetStart.Instance.disableLegacyGUI = false;
			Run.Execute("click Character: Trianga");
			me = NetStart.Instance.myCharacter;
			Run.Execute("frames 2");
		}
		// A bot as the rule spawns one: its viewer keeps its record.
		BasicCharacterBase enemy = GameRuleBase.CurrentPlayingGameRule.CreatePlayer(1, 2, true, 0);
		NetPlayerViewer.CreatePlayerID("[AI]", 2, true).PlayerMainGameObject = enemy.gameObject;
		Run.Execute("frames 320");
		Assert.False(me.IsInvulnerable || enemy.IsInvulnerable);
		// The radar has one dot and one arrow a character.
		Assert.Equal(4, ((BSHUDBasic)BSHUDBase.Instance).minimap.childCount);

		// What a balloon thrown by the enemy reports when it soaks me: half soaked, ten drops.
		int drops = WaterDroplet.AllDroplets.Count(d => d);
		me.addWet(me.wetMax / 2, enemy.gameObject);
		WaterBalloon.InvokeHitEvent(enemy, me, me.wetMax / 2, enemy.transform.position);
		Assert.Equal(drops + 10, WaterDroplet.AllDroplets.Count(d => d));
		Run.Execute("frames 30");
		Assert.NotNull(CameraObserve.ObservingCamera.GetComponentInChildren<HitIndicator>());
		Assert.NotEmpty(WaterDroplet.AllDroplets);
		BSHUDBasic hud = (BSHUDBasic)BSHUDBase.Instance;
		Assert.Equal(me.getWet01().ToString("00%"), GUIRecorder.Plain(hud.textHealth.text));
		Assert.True(hud.healthBarIndicator.gameObject.activeInHierarchy);
		// The fading hit indicator and drops leave the GUI's colour as they found it.
		Assert.Equal(1, GUI.color.a);
		// The GUI manager switched off and on again keeps drawing the managed GUI (the kill feed below).
		GUIGlobal.Instance.enabled = false;
		GUIGlobal.Instance.enabled = true;

		// Then mine soaks the enemy.
		enemy.addWet(enemy.wetMax, me.gameObject);
		WaterBalloon.InvokeHitEvent(me, enemy, enemy.wetMax, enemy.transform.position);
		WaterBalloon.InvokeTakeDownEvent(me, enemy, GarlaToTag.Trianga);
		Run.Execute("frames 2");
		Assert.Equal(1, HitCheck.Instance.AnimatorComponent.GetInteger("State"));
		Assert.Contains("ui text: Take Down = Take Down", Screen());
		Assert.Contains("label: Take down: [AI]Quadra", Screen());
		// A team-0 player has no allies: the kill feed shows even its own name as an enemy's.
		Assert.Contains(Screen(), line => line.StartsWith(legacyMenu ? "box: Tester --WET-->" : "box: =[Tester]= --WET-->"));
	}

	[Fact]
	public void AHudWithoutARadarMarksATakeDown()
	{
		BasicCharacterBase me = Host("0", true);
		// This HUD has no radar, so the enemy below gets no dot on it.
		((BSHUDBasic)BSHUDBase.Instance).minimap = null;
		BasicCharacterBase enemy = GameRuleBase.CurrentPlayingGameRule.CreatePlayer(1, 2, true, 0);
		NetPlayerViewer.CreatePlayerID("[AI]", 2, true).PlayerMainGameObject = enemy.gameObject;
		Run.Execute("frames 320");

		enemy.addWet(enemy.wetMax, me.gameObject);
		WaterBalloon.InvokeHitEvent(me, enemy, enemy.wetMax, enemy.transform.position);
		WaterBalloon.InvokeTakeDownEvent(me, enemy, GarlaToTag.Trianga);
		TextWriter stderr = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		try { Run.Execute("frames 2"); }
		finally { Console.SetError(stderr); }
		Assert.Contains("label: Take down: [AI]Quadra", Screen());
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void AnImageAnimatorInReverseWrapsToTheLastSpriteAndStopsOnTheFirstWhenNotLooping()
	{
		Fresh.Run();
		Sprite[] sprites = Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
		Image image = new GameObject("Animation").AddComponent<Image>();
		GarlaTo.SimpleImageAnimator animator = image.gameObject.AddComponent<GarlaTo.SimpleImageAnimator>();
		animator.sprite = sprites;
		animator.fps = 60;
		animator.reverse = true;
		Engine.Frames(4);
		Assert.Same(sprites[2], image.sprite);
		animator.loop = false;
		Engine.Frames(3);
		Assert.Same(sprites[0], image.sprite);
		Assert.False(animator.IsPlaying);
	}

	[Fact]
	public void ASpectatorCyclesPlayersAndCameraPresets()
	{
		Host("3", false);
		Run.Execute("frames 60");
		BasicTrianga[] all = BasicTrianga.AllCharacters;
		Assert.Equal(3, all.Length);
		// The observe list's button for the third player; then Fire1 and Fire2 step through the players (the index is kept
		// across matches, as the game keeps it).
		Transform list = UnityEngine.Object.FindObjectOfType<ServerSettingsManager>().guiComponent.PanelCharacterObserve.transform;
		list.GetChild(2).GetComponent<Button>().onClick.Invoke();
		Run.Execute("frames 1");
		Assert.Same(all[2].gameObject, CameraObserve.Instance.observed);
		Assert.NotNull(BSHUDBase.Instance);
		Press("Fire1");
		int first = CameraObserve.ObserveIndex;
		Assert.Same(all[first].gameObject, CameraObserve.Instance.observed);
		Press("Fire1");
		Assert.Same(all[(first + 1) % 3].gameObject, CameraObserve.Instance.observed);
		Press("Fire2");
		Assert.Same(all[first].gameObject, CameraObserve.Instance.observed);

		CameraConfiguration config = CameraObserve.Instance.GetComponent<CameraConfiguration>();
		Assert.Equal(1, config.currentState);
		Press("Jump");
		Assert.Equal(2, config.currentState);
		Assert.Equal(10, CameraOrbit.Instance.camdistanceProper);
	}

	[Fact]
	public void TheDrawnWeaponShowsItsAmmoAndCrosshairAndAimingZooms()
	{
		BasicTrianga me = (BasicTrianga)Host("0", true);
		Press("Weapon 1");
		Run.Execute("frames 40");
		Weapon weapon = me.getWeapon();
		BSHUDBasic hud = (BSHUDBasic)BSHUDBase.Instance;
		Assert.Equal("3/3", hud.weaponAmmo.text);
		Assert.True(hud.crosshar.enabled);
		Assert.Same(weapon.crosshair, hud.crosshar.texture);

		Run.Execute("key Fire2");
		Run.Execute("frames 30");
		Assert.InRange(CameraObserve.ObservingCamera.fieldOfView, weapon.maxScope, weapon.maxScope + 1);
	}
}
