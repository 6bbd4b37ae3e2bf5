/*
 * Checks login against the test server: a good login and the service settings it brings, a wrong
 * game key's cool-off and RetryLogin, logging in again after the server expires sessions, the
 * count of seconds without input, the web player's handling of page details, and SendQueue's
 * batching. Request counts are taken before each action and compared after it, because
 * server.Requests keeps growing across tests.
 */
using System.Collections.Generic;
using System.Linq;
using AdServer;
using TalneVel;
using TalneVel.Utils;
using UnityEngine;
using Xunit;

[Collection("sdk")]
public class LoginTests
{
	private readonly AdService server;
	public LoginTests(ServerFixture fixture) { server = fixture.Server; }

	/// <summary>
	/// Counts the requests whose path ends with the given text, reading the list under its own lock
	/// as every test here does.
	/// </summary>
	private int Count(string path) { lock (server.Requests) return server.Requests.Count(p => p.EndsWith(path)); }

	[Fact]
	public void TheComponentLogsInAndTakesTheServiceSettings()
	{
		// Counted before login, so the check below asks for exactly one /match/2 request from this
		// login.
		int matched = Count("/match/2");
		Sdk.LoggedIn();
		Assert.Equal(server.BaseUrl + "/tracking", AdConfig.TrackingUrl);
		Assert.Equal(2f, AdConfig.ExposureThresholdMax);
		Assert.Equal(25u, AdConfig.AdContactHourMax);
		Assert.False(string.IsNullOrEmpty(AdManager.GetPendingLoginId()));
		Assert.Equal(matched + 1, Count("/match/2"));
		Assert.False(AdManager.IsLoginCoolOff());
	}

	[Fact]
	public void AWrongGameKeyIsRefusedAndCoolsOffUntilRetryLogin()
	{
		Sdk.Start("wrong");
		Assert.True(Scene.RunUntil(AdManager.IsLoginCoolOff));
		Assert.False(AdManager.IsLogin());
		Assert.Null(AdManager.LoginMachine.GetCurrent());

		// A new attempt during the cool-off waits for it to end.
		int logins = Count("LoginService.ashx");
		AdManager.Restart();
		// Runs 5 seconds of frames with no stop condition, only to let time pass; no login request
		// may be sent during that time.
		Scene.RunUntil(() => false, 5f);
		Assert.Equal(logins, Count("LoginService.ashx"));
		Assert.True(AdManager.IsLoginCoolOff());

		AdManager.RetryLogin();
		Assert.False(AdManager.IsLoginCoolOff());
		// The result is not checked; the assert below checks that exactly one new login was sent.
		Scene.RunUntil(() => Count("LoginService.ashx") > logins, 20f);
		Assert.Equal(logins + 1, Count("LoginService.ashx"));
	}

	[Fact]
	public void APingAnsweredWithCodeFourLogsInAgain()
	{
		Sdk.LoggedIn();
		string session = AdManager.GetPendingLoginId();
		// Once the server drops its sessions, the SDK must end up logged in again under a
		// different id within 40 seconds.
		server.ExpireSessions();
		Assert.True(Scene.RunUntil(() => AdManager.GetPendingLoginId() != session && AdManager.IsLogin(), 40f));
	}

	[Fact]
	public void SecondsWithoutInputAreCounted()
	{
		Sdk.LoggedIn();
		// Two seconds of frames with no input should bring the count near 2; the range allows for
		// frame steps. One frame with a key down then resets it to 0.
		Scene.RunUntil(() => false, 2f);
		Assert.InRange(AdManager.UserInactivity, 1.5f, 2.5f);
		Input.PressKey(KeyCode.Space);
		EngineLoop.Step(0.1f);
		Input.ReleaseKey(KeyCode.Space);
		Assert.Equal(0f, AdManager.UserInactivity);
	}

	[Fact]
	public void TheWebPlayerHandsThePageDetailsToThePlatformHelper()
	{
		// The platform is switched for this test only, and finally restores the player platform
		// the other tests expect.
		Application.platform = RuntimePlatform.WindowsWebPlayer;
		try
		{
			Sdk.Start();
			UpdateBehaviour connector = Object.FindObjectOfType<UpdateBehaviour>();
			EngineLoop.Step(0.1f);
			Assert.Contains(Application.Evaluated, script => script.Contains("('" + connector.gameObject.name + "'"));
			// The connector's setters are called directly here, and the next frame must pass their
			// values to the WebHelper.
			connector.SetContentUrl("TestBrowser/1.0");
			connector.SetTargetUrl("http://game.example/play");
			EngineLoop.Step(0.1f);
			WebHelper helper = (WebHelper)PlatformHelper.GetInstance();
			Assert.Equal("TestBrowser/1.0", helper.GetUserAgent());
			Assert.Equal("http://game.example/play", helper.GetPageAddress());
			Assert.True(Scene.RunUntil(AdManager.IsLogin));
		}
		finally
		{
			Application.platform = RuntimePlatform.WindowsPlayer;
		}
	}

	[Fact]
	public void SendQueueBatchesItemsForOneAddressUnderOneRequestId()
	{
		Sdk.Reset();
		// Items queued for the same address before a flush share one request id, and an item
		// queued after Flush gets a new id.
		SendQueue<LeadResponse> queue = new SendQueue<LeadResponse>(0f);
		List<ulong> answered = new List<ulong>();
		SendResponseCallback<LeadResponse> callback = (response, id) => answered.Add(id);
		ulong first = queue.Enqueue(new LeadRequest(), server.BaseUrl + "/lead", callback);
		Assert.Equal(first, queue.Enqueue(new LeadRequest(), server.BaseUrl + "/lead", callback));
		queue.Flush(1f);
		Assert.NotEqual(first, queue.Enqueue(new LeadRequest(), server.BaseUrl + "/lead", callback));
		Assert.True(Scene.RunUntil(() => { AdScheduler.UpdateSessions(Time.time); return answered.Count > 0; }, 30f));
		// Only the flushed batch is answered, with a single callback carrying the shared id; the
		// third item was never flushed.
		Assert.Equal(new List<ulong> { first }, answered);

		// An answer that is no JSON reaches the callback as a failed one.
		bool failed = false;
		queue.Enqueue(new LeadRequest(), server.BaseUrl + "/match/1", (response, id) => failed = response == null);
		queue.Flush(2f);
		Assert.True(Scene.RunUntil(() => { AdScheduler.UpdateSessions(Time.time); return failed; }, 30f));
	}
}
