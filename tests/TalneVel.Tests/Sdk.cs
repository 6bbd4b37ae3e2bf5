using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AdServer;
using TalneVel;
using TalneVel.Utils;
using UnityEngine;
using Xunit;

// The SDK and the Unity stand-in keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One ad service stand-in on loopback for the tests that run the SDK's jobs.</summary>
public sealed class ServerFixture : IDisposable
{
	public readonly AdService Server;

	public ServerFixture()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Server = AdService.Start(port, 42, "secret", Path.Combine(AppContext.BaseDirectory, "campaign.json"));
		Environment.SetEnvironmentVariable("http_proxy", Server.BaseUrl);
	}

	public void Dispose() { Server.DisposeAsync().AsTask().Wait(); }
}

[CollectionDefinition("sdk")]
public sealed class SdkCollection : ICollectionFixture<ServerFixture> { }

internal static class Sdk
{
	/// <summary>Ends the last test's scene and the SDK's static state, as a new process would have it.</summary>
	internal static void Reset()
	{
		foreach (AdSpace space in AdManager.AdSpaces.ToArray()) space.OnDestroy();
		EngineLoop.Reset();
		AdScheduler.SetSuspended(false);
		((System.Collections.IList)typeof(AdTracker).GetField("contents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		AdManager.IsInitialized = false;
		AdManager.HasStarted = false;
		AdManager.ResetLogin();
		AdManager.LoginAttempt.Reset();
		AdManager.HourlyContactCount = 0;
		AdManager.SessionContactCount = 0;
		AdManager.UserInactivity = 0;
		AdManager.CurrentDebugView = AdManager.DebugView.AD_SPACE_PERFORMANCE;
		AdManager.AdContentQueue = new SendQueue<AdContentResponse>(1f);
		AdManager.TrackingQueue = new SendQueue<TrackingResponse>(0f);
		AdManager.LeadQueue = new SendQueue<LeadResponse>(0f);
		Application.OpenedUrls.Clear();
	}

	/// <summary>A new scene whose components have woken up.</summary>
	internal static Scene Start(string gameKey = "secret")
	{
		Reset();
		Scene scene = Scene.Build(42, gameKey);
		EngineLoop.Step(0.1f);
		return scene;
	}

	internal static Scene LoggedIn()
	{
		Scene scene = Start();
		Assert.True(Scene.RunUntil(AdManager.IsLogin));
		return scene;
	}

	internal static bool Ready(params AdSpaceComponent[] spaces)
	{
		return Scene.RunUntil(() => Array.TrueForAll(spaces, s => s.GetAdSpace != null && s.GetAdSpace.Machine.GetCurrent() == s.GetAdSpace.ClickStep));
	}
}
