/*
 * End-to-end tests of the options screen, the dressing room and the microphone choice, driven
 * through the host's command strings ("frames", "click", "type", "key") and the UIHost helpers.
 * Each test gets a new temporary data folder from NewDir and runs it with NewRun, then runs that
 * same folder a second time to check what carries over: the settings file written when the options
 * close, reloaded PlayerPrefs and refreshed game settings. CloseOptionsWithEscape is the shared
 * way out of the options screen, and it also asserts that the screen is gone.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class OptionsTests
{
	/// <summary>
	/// A GUID goes into each folder name, so every call gives a different path; the folder is only
	/// named here, not created.
	/// </summary>
	static string NewDir()
	{
		return Path.Combine(Path.GetTempPath(), "garlato-options-" + Guid.NewGuid().ToString("N"));
	}

	// A new run of the player on that data folder: a clean world, the settings file and prefs read again.
	static void NewRun(string dir)
	{
		Fresh.Run(dir);
		Cursor.visible = true;
		PlayerPrefs.Reload();
		GameSettingsManager.Refresh();
	}

	static void CloseOptionsWithEscape()
	{
		// Escape is held for two frames before it is released, which gives the options screen
		// frames in which it can see the key down.
		Example.Program.Execute("key Escape");
		Example.Program.Execute("frames 2");
		Example.Program.Execute("release Escape");
		// Assert.False on a Unity object uses its implicit bool, so this passes when no
		// SettingsManager is found.
		Assert.False(UnityEngine.Object.FindObjectOfType<SettingsManager>());
	}

	[Fact]
	public void SettingsEditedInTheOptionsAreSavedOnCloseAndAppliedInTheNextRun()
	{
		string dir = NewDir();
		NewRun(dir);
		Example.Program.Start("options");
		Example.Program.Execute("frames 2");
		Assert.True(UIHost.Type("Texture Quality", "Low"));
		Assert.True(UIHost.Type("Music Volume", "0.25"));
		Assert.True(UIHost.Type("Cloth", "true"));
		Example.Program.Execute("type PlayerName Alice");
		CloseOptionsWithEscape();
		Assert.True(File.Exists(Path.Combine(dir, "Project Splash.psc")));

		NewRun(dir);
		// The limit is set to 0 before the options open, so the 3 asserted below can only come
		// from the saved "Low" being applied again.
		QualitySettings.masterTextureLimit = 0;
		Example.Program.Start("options");
		Example.Program.Execute("frames 2");
		Assert.Equal(3, QualitySettings.masterTextureLimit);
		Assert.Equal(0.25f, GameSettings.Instance.audioSettings.musicVolume);
		Assert.True(GameSettings.Instance.gameplaySettings.enableCloth);
		// Describe lists the widgets as text lines, so the saved dropdown choice and the name
		// field are matched by their rendered form.
		Assert.Contains("ui dropdown: Texture Quality = Low", UIHost.Describe());
		Assert.Contains("ui field: PlayerName = \"Alice\"", UIHost.Describe());
	}

	[Fact]
	public void AnEditInTheGeneratedOptionsIsAppliedAtOnce()
	{
		NewRun(NewDir());
		Example.Program.Start("options");
		Example.Program.Execute("frames 2");
		// Each value is checked right after it is typed, without closing the options: Ultra gives
		// a shadow distance of 700, Super a tree billboard distance of 1500, and false turns off
		// the camera's aberration effect.
		Assert.True(UIHost.Type("Shadow Distance", "Ultra"));
		Assert.Equal(700f, QualitySettings.shadowDistance);
		Assert.True(UIHost.Type("Tree Quality", "Super"));
		Assert.Equal(1500f, Terrain.activeTerrain.treeBillboardDistance);
		Assert.True(UIHost.Type("Chromatic Aberration", "false"));
		Assert.False(Camera.main.GetComponent<VignetteAndChromaticAberration>().enabled);

		Example.Program.Execute("click Fantastic");
		// Array.IndexOf compares by name, so the test does not depend on where Fantastic sits in
		// the quality list.
		Assert.Equal(Array.IndexOf(QualitySettings.names, "Fantastic"), QualitySettings.GetQualityLevel());
		Assert.True(UIHost.Type("Resolution", "1920 x 1080, 60Hz"));
		Assert.True(UIHost.Type("Fullscreen", "true"));
		Assert.Equal(1920, Screen.width);
		Assert.True(Screen.fullScreen);
		// The toggle is checked both ways, because one direction alone would not show that it
		// drives Screen.fullScreen.
		Assert.True(UIHost.Type("Fullscreen", "false"));
		Assert.False(Screen.fullScreen);
	}

	[Fact]
	public void AnOutfitChosenInTheDressingRoomIsWornInTheNextRun()
	{
		string dir = NewDir();
		NewRun(dir);
		Example.Program.Start("dressing");
		Example.Program.Execute("frames 1");
		Example.Program.Execute("click Quadra");
		Example.Program.Execute("click Top 2");
		Example.Program.Execute("click Shoes");
		Example.Program.Execute("click Shoes");

		// Nothing is closed or saved by hand before this second run, so the outfit must already be
		// stored by the clicks themselves.
		NewRun(dir);
		Example.Program.Start("dressing");
		Example.Program.Execute("frames 1");
		ClothesCollections quadra = GameObject.Find("Quadra").GetComponent<ClothesCollections>();
		// pieces reads the five slots in a fixed order, so a whole outfit compares as one array;
		// slots left unchosen read -1.
		Func<ClothesCollections, int[]> pieces = c => new[] { c.Top1.index, c.Top2.index, c.Bottom.index, c.Socks.index, c.Shoes.index };
		Assert.Equal(new[] { -1, 0, -1, -1, 1 }, pieces(quadra));
		Assert.True(quadra.Shoes.listGraphicObjects[1].gameObject.activeSelf);
		Assert.False(quadra.Shoes.listGraphicObjects[0].gameObject.activeSelf);
		// Only the chosen character changes, so Trianga's second top stays at -1.
		Assert.Equal(-1, GameObject.Find("Trianga").GetComponent<ClothesCollections>().Top2.index);

		// The player joins a match as Quadra, wearing it.
		Example.Program.Start("level");
		foreach (string command in new[] { "frames 3", "click Start Server", "click Team Free For All", "click Create Server", "click Quadra", "click Join Team 1", "frames 2" })
			Example.Program.Execute(command);
		BasicCharacterBase player = NetStart.Instance.myCharacter;
		Assert.Equal("Quadra", player.name);
		// In a match, the spawned character wears the same five pieces that the dressing room
		// saved.
		Assert.Equal(new[] { -1, 0, -1, -1, 1 }, pieces(player.GetComponent<ClothesCollections>()));
	}

	[Fact]
	public void TheMicrophoneChosenInTheOptionsIsTheOneVoiceChatRecords()
	{
		string dir = NewDir();
		NewRun(dir);
		Example.Program.Start("options");
		Example.Program.Execute("frames 2");
		// The dropdown is found by its clone name, and the choice is written to PlayerPrefs at
		// once, before the screen closes.
		Assert.True(UIHost.Type("Microphone(Clone)", "USB Microphone"));
		Assert.Equal("USB Microphone", PlayerPrefs.GetString("Microphone"));
		CloseOptionsWithEscape();

		// The next run starts in the lobby, whose Options are saved again without losing the device.
		NewRun(dir);
		Example.Program.Start("lobby");
		Example.Program.Execute("frames 2");
		Example.Program.Execute("click Options");
		CloseOptionsWithEscape();
		Assert.Equal("USB Microphone", PlayerPrefs.GetString("Microphone"));

		Example.Program.Start("level");
		Example.Program.Execute("frames 3");
		Example.Program.Execute("click Start Server");
		Example.Program.Execute("click Create Server");
		Example.Program.Execute("key VoiceChat");
		Example.Program.Execute("frames 2");
		// After VoiceChat is pressed in a hosted level, only the saved device records and the
		// built-in one does not.
		Assert.True(Microphone.IsRecording("USB Microphone"));
		Assert.False(Microphone.IsRecording("Built-in Microphone"));
	}
}
