/*
 * Checks how ad spaces get, show and keep their content against the test ad server shared through
 * the "sdk" collection fixture: a 3D billboard's texture and scale, a GUI space's animated
 * drawing, one download shared by two spaces, the fallback when no ad exists, the report of a
 * failed download, and the formats a GUI space refuses. Each test starts a new scene with
 * Sdk.Start and drives frames through EngineLoop.Step or Scene.RunUntil. Because server.Requests
 * and server.Reports keep growing across tests, counts are taken before an action and compared
 * after it.
 */
using System.Linq;
using AdServer;
using TalneVel;
using UnityEngine;
using Xunit;

[Collection("sdk")]
public class ContentTests
{
	private readonly AdService server;
	public ContentTests(ServerFixture fixture) { server = fixture.Server; }

	[Fact]
	public void AGameSpaceShowsItsAdOnItsMaterial()
	{
		Scene scene = Sdk.Start();
		AdSpace space = scene.Billboard.GetAdSpace;
		bool? done = null, again = null;
		// A restart from the callback keeps the callback it hands in.
		space.InitDoneCallback = ok => { done = ok; space.Restart(b => again = b); };
		// Waiting for the restart's callback means that both the first load and the restart's load
		// have finished before the asserts run.
		Assert.True(Scene.RunUntil(() => again != null));
		Assert.True(done);
		Assert.True(again);
		Material material = scene.Billboard.GetComponent<Renderer>().materials[0];
		Texture2D texture = (Texture2D)material.GetTexture(scene.Billboard.shaderPropertyTextureName);
		// The 300 x 250 banner lies in a 512 x 256 texture, and the texture scale of 300/512 by
		// 250/256 (about 0.586 by 0.977) makes the material show only the image's part of it.
		Assert.Equal(512, texture.width);
		Assert.Equal(256, texture.height);
		Assert.Equal(new Vector2(300f / 512f, 250f / 256f), material.GetTextureScale(scene.Billboard.shaderPropertyTextureName));
		// Pixel (10, 240) lies within the image's 300 x 250 area, so it holds the ad's own colour
		// and not the unused rest of the texture.
		Assert.Equal(new Color32(255, 0, 0, 255), texture.GetPixel32(10, 240));

		// A space set to keep its content leaves it in memory when it is destroyed.
		AdContent content = space.CurrentContent;
		// The content is kept beforehand so that its status can still be read after the space is
		// destroyed.
		space.RemoveAdContentOnDestroy = false;
		space.OnDestroy();
		Assert.Equal(AdContent.ContentStatus.READY, content.GetStatus());
	}

	[Fact]
	public void AGuiSpaceDrawsItsAnimatedAd()
	{
		Scene scene = Sdk.Start();
		Assert.True(Sdk.Ready(scene.Menu));
		AdSpaceGUI menu = (AdSpaceGUI)scene.Menu.GetAdSpace;
		// One frame runs the GUI pass, which records the drawing in GUI.Textures; the menu's
		// drawing is the only one 180 wide.
		EngineLoop.Step(0.1f);
		GUI.Drawing drawn = GUI.Textures.Single(d => d.position.width == 180);
		Assert.Equal(menu.GetGUIScreenRect().y, drawn.position.y);
		// The texture coordinates of 180/256 by 150/256 cut the 180 x 150 frame out of its 256 x
		// 256 texture, and they must equal the content's scale.
		Assert.Equal(new Rect(0, 0, 180f / 256f, 150f / 256f).ToString(), drawn.texCoords.ToString());
		Assert.Equal(menu.CurrentContent.GetScale(), new Vector2(drawn.texCoords.width, drawn.texCoords.height));

		Texture2D texture = (Texture2D)drawn.image;
		Color32 first = texture.GetPixel32(0, 0);
		// This waits up to 2 seconds for the animation to reach a frame whose corner pixel is
		// fully green; the next assert checks that the pixel differs from the first frame's.
		Assert.True(Scene.RunUntil(() => texture.GetPixel32(0, 0).g == 255, 2f));
		Assert.NotEqual(first.g, texture.GetPixel32(0, 0).g);
	}

	[Fact]
	public void SpacesShowingOneAdShareOneDownload()
	{
		Scene scene = Sdk.Start();
		AdSpaceGameComponent twin = Scene.Quad("Billboard", new Vector3(3, 0, 5), AdFormat.BANNER_300x250);
		int downloads;
		// Counting before the spaces are ready lets the check below ask for exactly one more
		// download, whatever earlier tests fetched.
		lock (server.Requests) downloads = server.Requests.Count(p => p == "/ads/banner.png");
		Assert.True(Sdk.Ready(scene.Billboard, twin));
		Assert.Same(scene.Billboard.GetAdSpace.CurrentContent, twin.GetAdSpace.CurrentContent);
		lock (server.Requests) Assert.Equal(downloads + 1, server.Requests.Count(p => p == "/ads/banner.png"));
	}

	[Fact]
	public void ASpaceWithoutAdGoesOnWithTheNoneContent()
	{
		Scene scene = Sdk.Start();
		// The campaign has no ad for this name, so the space must carry on with the none content
		// and leave its material without a texture.
		AdSpaceGameComponent nowhere = Scene.Quad("Nowhere", new Vector3(3, 0, 5), AdFormat.BANNER_300x250);
		Assert.True(Sdk.Ready(nowhere));
		AdSpace space = nowhere.GetAdSpace;
		Assert.False(space.HasAdContent());
		Assert.True(space.IsForced());
		Assert.True(space.CurrentContent.IsNoneContent());
		Assert.Null(nowhere.GetComponent<Renderer>().materials[0].GetTexture(nowhere.shaderPropertyTextureName));
	}

	[Fact]
	public void AFailedDownloadIsReportedToTheClientErrorAddress()
	{
		// This adds to the campaign a space whose image the download is expected to fail on.
		server.Campaign["spaces"]["Broken"] = System.Text.Json.Nodes.JsonNode.Parse("{\"image\":\"broken.png\",\"category\":4,\"landing\":\"\"}");
		Scene scene = Sdk.Start();
		AdSpaceGameComponent broken = Scene.Quad("Broken", new Vector3(3, 0, 5), AdFormat.BANNER_300x250);
		bool? done = null;
		EngineLoop.Step(0.1f);
		broken.GetAdSpace.InitDoneCallback = ok => done = ok;
		// Taken now, so that reports from earlier tests cannot end the wait.
		int reports = server.Reports.Count;
		Assert.True(Scene.RunUntil(() => done != null && server.Reports.Count > reports));
		Assert.False(done);
		Assert.Contains("broken.png", server.Reports.Last());
		Assert.Equal(AdContent.ContentStatus.ERROR, broken.GetAdSpace.CurrentContent.GetStatus());
	}

	[Fact]
	public void AGuiSpaceRefusesTheWideBannerFormats()
	{
		Scene scene = Sdk.Start();
		// A 480 x 120 banner placed in a GUI space must not be registered after a frame, while
		// Menu still loads and a log message names the format.
		Scene.Gui("Wide", new Vector2(0.5f, 0.5f), AdFormat.BANNER_480x120, false);
		EngineLoop.Step(0.1f);
		Assert.Null(AdManager.GetAdSpace("Wide"));
		Assert.NotNull(AdManager.GetAdSpace("Menu"));
		Assert.True(Sdk.Ready(scene.Menu));
		Assert.Contains(Debug.Messages, m => m.Contains(AdFormat.BANNER_480x120.ToString()));
	}
}
