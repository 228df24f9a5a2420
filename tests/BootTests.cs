/*
 * Launching rebuilds the game's state from the user file that SaveUserData writes, and a launch
 * with no such file starts as a new player. Game.Launch resets every static first, so anything
 * seen afterwards must have been read back from storage.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootLoadsTheSavedUserAndRequestsTheStartScreen() {
		string dir = Game.NewDataFolder();
		Game.Launch();
		Status.instance.userId = 42;
		Status.instance.loginHash = "hash-42";
		Status.instance.masterVersion = 7;
		Status.instance.SaveUserData();
		// The login hash must not appear as plain text in the saved user file.
		Assert.DoesNotContain("hash-42", File.ReadAllText(Path.Combine(dir, "user")));

		Game.Launch();
		// Right after the second launch, the statics are back to their startup values. Once scene
		// 1 loads, the values asserted below can only have come from the file.
		Assert.Equal(-1, Status.instance.masterVersion);
		Assert.True(Engine.RunUntil(() => Application.loadedLevel == 1, 60));
		Assert.Equal(42, Status.instance.userId);
		Assert.Equal("hash-42", Status.instance.loginHash);
		Assert.Equal(7, Status.instance.masterVersion);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void BootWithNoUserFileStartsAsANewPlayer() {
		Game.NewDataFolder();
		// The preference is saved and reloaded before launch, so boot reads it from storage and
		// turns 2 into Global.panelSlideSpeed.
		PlayerPrefs.SetInt(Global.PlayerPrefsKey.slideSpeed, 2);
		PlayerPrefs.Save();
		PlayerPrefs.Reload();
		Game.Launch();
		Assert.True(Engine.RunUntil(() => Application.loadedLevel == 1, 60));
		Assert.Equal(0, Status.instance.userId);
		Assert.Equal(Status.NULL_MASTER_VERSION, Status.instance.masterVersion);
		Assert.Equal((Global.PanelSlideSpeed)2, Global.panelSlideSpeed);
		Assert.NotNull(Global.animals);
	}
}
