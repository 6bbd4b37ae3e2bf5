/*
 * Runs the SDK against the shared loopback ad service and checks what each ad space measures from
 * the scene, when a seen space sends a contact, how clicks and leads are answered, and how
 * tracking error codes from the server end. Each test begins with Sdk.Start, which clears the
 * SDK's static state, so no test leans on another's contacts or sessions. Calling RunUntil with a
 * predicate that is never true only advances the scene for the given span.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using AdServer;
using TalneVel;
using UnityEngine;
using Xunit;

[Collection("sdk")]
public class TrackingTests
{
	/// <summary>
	/// One server for the whole "sdk" collection. Tests that edit its campaign or expire its
	/// sessions change it for the tests that follow.
	/// </summary>
	private readonly AdService server;
	public TrackingTests(ServerFixture fixture) { server = fixture.Server; }

	/// <summary>
	/// Reads a private float instance field by reflection. A wrong name makes GetField return null,
	/// so GetValue then throws.
	/// </summary>
	private static float Field(object space, string name)
	{
		return (float)space.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(space);
	}

	[Fact]
	public void VisibilityIsMeasuredFromTheScene()
	{
		Scene scene = Sdk.Start();
		Assert.True(Sdk.Ready(scene.Billboard, scene.Menu));
		AdSpace billboard = scene.Billboard.GetAdSpace;
		// A square 266.04 pixels a side on a 1024 by 768 screen gives a share of about 0.09.
		Assert.Equal(266.04f * 266.04f / (1024f * 768f), billboard.ScreenPercentage, 3);
		Assert.Equal(0f, Field(billboard, "_normalToCameraAngle"), 1);
		Assert.Equal(1f, Field(billboard, "_adScreenCoveragePercentage"), 3);
		AdSpace menu = scene.Menu.GetAdSpace;
		// The 180 by 150 pixel menu on the same screen gives about 0.0343, which is why four
		// decimals are checked here.
		Assert.Equal(180f * 150f / (1024f * 768f), menu.ScreenPercentage, 4);
		Assert.Equal(1f, Field(menu, "_coveragePercent"), 3);

		// Half of each space leaves the screen.
		scene.Billboard.transform.position = new Vector3(-5f * Mathf.Tan(30f * Mathf.Deg2Rad) * 4f / 3f, 0, 5);
		// In normalized x, 1 - 90/1024 is 90 pixels left of the right edge. The check below
		// expects half of the menu's 180 pixel width to be cut off at that spot.
		scene.Menu.transform.position = new Vector2(1f - 90f / 1024f, 0.1f);
		EngineLoop.Step(0.1f);
		Assert.Equal(0.5f, Field(billboard, "_adScreenCoveragePercentage"), 2);
		Assert.Equal(0.5f, Field(menu, "_coveragePercent"), 2);
		// Half coverage is enough to stop either space from showing content.
		Assert.False(billboard.CanShowContent(true));
		Assert.False(menu.CanShowContent(true));
	}

	[Fact]
	public void ASpaceSeenLongEnoughSendsOneContact()
	{
		Scene scene = Sdk.Start();
		Assert.True(Sdk.Ready(scene.Billboard));
		AdSpace billboard = scene.Billboard.GetAdSpace;
		List<bool> answers = new List<bool>();
		billboard.AdContactCallback = answers.Add;

		// After 1.5 seconds in view, no contact has been counted yet.
		Scene.RunUntil(() => false, 1.5f);
		Assert.Equal(0, AdManager.AdContactCountSession);
		Assert.True(Scene.RunUntil(() => answers.Count > 0, 10f));
		Assert.Equal(new List<bool> { true }, answers);
		Assert.Equal(1, AdManager.AdContactCountSession);
		Assert.Equal(1, AdManager.AdContactCountHour);
		Assert.Equal(1, billboard.AdContactCounter);

		// No second contact before the cool-off ends, none while the camera looks away.
		Scene.RunUntil(() => false, AdConfig.CoolOffPeriod - 5f);
		Assert.Equal(1, AdManager.AdContactCountSession);
		// The billboard sits in front at positive z, so looking toward negative z turns the camera
		// away from it.
		scene.Camera.transform.LookAt(new Vector3(0, 0, -5));
		Scene.RunUntil(() => false, 30f);
		Assert.False(billboard.IsVisible());
		Assert.Equal(1, AdManager.AdContactCountSession);
	}

	[Fact]
	public void ASpaceTooSmallOrTooSteepIsNotSeen()
	{
		Scene scene = Sdk.Start();
		AdSpaceGameComponent far = Scene.Quad("Far", new Vector3(3, 0, 80), AdFormat.BANNER_300x250);
		AdSpaceGameComponent steep = Scene.Quad("Steep", new Vector3(-2, 0, 5), AdFormat.BANNER_300x250);
		// Turns the quad's forward direction 60 degrees about the vertical axis, which the check
		// expects as the angle between its normal and the camera.
		steep.transform.LookAt(steep.transform.position + new Vector3(Mathf.Sin(60f * Mathf.Deg2Rad), 0, Mathf.Cos(60f * Mathf.Deg2Rad)));
		Assert.True(Sdk.Ready(scene.Billboard, far, steep));
		// At z = 80 the quad projects below the minimum screen share.
		Assert.True(far.GetAdSpace.ScreenPercentage < AdConfig.MinScreenPercentage);
		Assert.Equal(60f, Field(steep.GetAdSpace, "_normalToCameraAngle"), 1);
		Assert.True(scene.Billboard.GetAdSpace.CanShowContent(true));
		Assert.False(far.GetAdSpace.CanShowContent(true));
		Assert.False(steep.GetAdSpace.CanShowContent(true));
	}

	[Fact]
	public void AClickOpensTheLandingPageWithTheContactFigures()
	{
		Scene scene = Sdk.Start();
		Assert.True(Sdk.Ready(scene.Menu));
		Scene.RunUntil(() => false, 1f);
		Rect r = ((AdSpaceGUI)scene.Menu.GetAdSpace).GetScreenRect();
		// Clicks 10 pixels inside the corner of the menu's screen rectangle.
		Input.Click(new Vector3(r.x + 10, r.y + 10, 0));
		EngineLoop.Step(0.1f);
		string url = Assert.Single(Application.OpenedUrls);
		Assert.StartsWith("http://shop.example/menu?cde=", url);
		// The click is counted as the space's first contact, and the URL carries that count.
		Assert.Contains("&ctc=1", url);
		Assert.Equal(1, scene.Menu.GetAdSpace.AdContactCounter);
		Assert.Equal(1, AdManager.AdContactCountSession);
	}

	[Fact]
	public void LeadsAreTakenOnlyForActionContent()
	{
		Scene scene = Sdk.Start();
		// No contacts that would log in again after the sessions expire below.
		scene.Billboard.gameObject.active = false;
		Assert.True(Sdk.Ready(scene.Shop, scene.Menu));
		bool? shop = null, menu = null;
		scene.Menu.GetAdSpace.CreateLead(ok => menu = ok);
		// Nothing was stepped before this line, so the menu's answer of false must arrive within
		// the CreateLead call itself.
		Assert.False(menu);
		scene.Shop.GetAdSpace.CreateLead(ok => shop = ok);
		Assert.True(Scene.RunUntil(() => shop != null, 20f));
		Assert.True(shop);
		Assert.Equal(1, AdManager.AdContactCountSession);

		// A lead the server refuses is answered false.
		server.ExpireSessions();
		// Gives the SDK 1.5 seconds to run before the next lead, which the server should now
		// refuse.
		Scene.RunUntil(() => false, 1.5f);
		shop = null;
		scene.Shop.GetAdSpace.CreateLead(ok => shop = ok);
		Assert.True(Scene.RunUntil(() => shop != null, 20f));
		Assert.False(shop);
	}

	/// <summary>A space in the Billboard's place whose contacts the server answers with an error code.</summary>
	private AdSpaceGameComponent Answered(string name, int trackingError, bool restart, List<bool> answers)
	{
		// Registers the space by name in the campaign, with a trackingError code that the server
		// returns for its contacts.
		server.Campaign["spaces"][name] = JsonNode.Parse("{\"image\":\"banner.png\",\"category\":4,\"landing\":\"\",\"trackingError\":" + trackingError + "}");
		Scene scene = Sdk.Start();
		scene.Billboard.gameObject.active = false;
		// The quad takes the Billboard's place (0, 0, 5), and the Billboard is turned off so that
		// only this quad sends contacts.
		AdSpaceGameComponent space = Scene.Quad(name, new Vector3(0, 0, 5), AdFormat.BANNER_300x250);
		space.RestartOnCampaignLimitsReached = restart;
		Assert.True(Sdk.Ready(space));
		space.GetAdSpace.AdContactCallback = answers.Add;
		return space;
	}

	[Fact]
	public void CampaignLimitsRestartASpaceSetToRestart()
	{
		List<bool> answers = new List<bool>();
		AdSpaceGameComponent limited = Answered("Limited", 11, true, answers);
		// Code 11 with restart set moves the space out of RUNNING and answers false. No contact is
		// counted.
		Assert.True(Scene.RunUntil(() => limited.GetAdSpace.GetPhase() != AdSpace.SpacePhase.RUNNING, 10f));
		Assert.Equal(new List<bool> { false }, answers);
		Assert.Equal(0, AdManager.AdContactCountSession);
	}

	[Fact]
	public void BusyAnswersAreRetriedUpToTheAttemptLimit()
	{
		List<bool> answers = new List<bool>();
		Answered("Busy", 8, false, answers);
		int sent;
		// Counts the tracking requests made before any contact, under the lock the server also
		// holds while adding to the list.
		lock (server.Requests) sent = server.Requests.Count(p => p == "/tracking");
		Assert.True(Scene.RunUntil(() => answers.Count > 0, 10f));
		// An extra second lets any late retry show up before the count is taken.
		Scene.RunUntil(() => false, 1f);
		Assert.Equal(new List<bool> { false }, answers);
		// The first send plus MaxAttempts retries. For example, with MaxAttempts of 3 there would
		// be 4 more requests.
		lock (server.Requests) Assert.Equal(sent + AdConfig.MaxAttempts + 1, server.Requests.Count(p => p == "/tracking"));
	}
}
