/*
 * Checks the on-screen debug display: the toggle key moves through the space, content and global
 * views and back to the performance view, with each view's text reaching GUI.Labels and its lines
 * reaching GL.Vertices. Turning AdManager.Debugging off must leave both lists empty and make the
 * key do nothing. A second test checks when a space's performance line is empty. Press keeps a key
 * down for exactly one frame, so the key reads as newly pressed in that frame only.
 */
using TalneVel;
using UnityEngine;
using Xunit;

[Collection("sdk")]
public class DebugViewTests
{
	public DebugViewTests(ServerFixture fixture) { }

	private static void Press(KeyCode key)
	{
		Input.PressKey(key);
		EngineLoop.Step(0.1f);
		Input.ReleaseKey(key);
	}

	[Fact]
	public void TheToggleKeySwitchesBetweenTheThreeViews()
	{
		Scene scene = Sdk.Start();
		Assert.True(Sdk.Ready(scene.Billboard, scene.Menu));
		// Waiting for a first contact makes the counters in the texts non-zero, for example the
		// content view's "Contacts: 1".
		Assert.True(Scene.RunUntil(() => AdManager.AdContactCountSession > 0, 10f));
		EngineLoop.Step(0.1f);

		string spaces = AdManager.GetDebugString();
		Assert.Contains("Billboard" + StringTable.Get(-660583336), spaces);
		Assert.Contains(StringTable.Get(-660583328) + scene.Billboard.GetAdSpace.AdContactCounter, spaces);
		Assert.Contains(spaces, GUI.Labels);
		Assert.NotEmpty(GL.Vertices);

		Press(AdManager.ToggleDebugView);
		string contents = AdManager.GetDebugString();
		Assert.Contains("Content: " + scene.Billboard.GetAdSpace.CurrentContent.Url, contents);
		Assert.Contains("Category: AD_VISIBILITY\nContacts: 1", contents);

		Press(AdManager.ToggleDebugView);
		string global = AdManager.GetDebugString();
		Assert.StartsWith(StringTable.Get(-660582711) + AdManager.AdContactCountHour + StringTable.Get(-660583336) + StringTable.Get(-660582679) + AdManager.AdContactCountSession, global);
		Assert.Contains(StringTable.Get(-660582890) + "1" + StringTable.Get(-660583336) + StringTable.Get(-660582859) + "3", global);

		Press(AdManager.ToggleDebugView);
		Assert.Equal(AdManager.DebugView.AD_SPACE_PERFORMANCE, AdManager.CurrentDebugView);

		// With debugging off, one frame must draw no labels or lines, and a press no longer
		// changes the view.
		AdManager.Debugging = false;
		EngineLoop.Step(0.1f);
		Assert.Empty(GUI.Labels);
		Assert.Empty(GL.Vertices);
		Press(AdManager.ToggleDebugView);
		Assert.Equal(AdManager.DebugView.AD_SPACE_PERFORMANCE, AdManager.CurrentDebugView);
	}

	[Fact]
	public void ASpaceGivesNoLineUnlessLoggedInShownAndInTheClickStep()
	{
		Scene scene = Sdk.Start();
		AdSpace billboard = scene.Billboard.GetAdSpace;
		Assert.Equal(string.Empty, billboard.GetPerformanceText());
		Assert.True(Sdk.Ready(scene.Billboard));
		Assert.NotEqual(string.Empty, billboard.GetPerformanceText());

		// A disabled component counts as not shown, so its line must be empty.
		scene.Billboard.enabled = false;
		Assert.Equal(string.Empty, billboard.GetPerformanceText());
		scene.Billboard.enabled = true;

		// This moves the space's state machine into its contact step at the current time; in that
		// step the line must also be empty.
		billboard.Machine.SetPending(billboard.ContactStep);
		billboard.Machine.Advance(Time.time);
		Assert.Equal(string.Empty, billboard.GetPerformanceText());
	}
}
