// The example does the host's part: it builds a scene in the Unity stand-in (a camera, the
// AdManager component, a 3D ad space on a quad and two GUI ad spaces), runs its frames and prints
// what the SDK does. Start the ad service stand-in first and point http_proxy at it (README).
using System;
using System.Threading;
using TalneVel;
using UnityEngine;

/// <summary>
/// Holds the objects Build creates so Main can read them back. Each GameObject registers with the
/// engine loop as it is constructed, so nothing here has to be added to a scene separately.
/// </summary>
public sealed class Scene
{
	public Camera Camera;
	public AdManagerComponent Manager;
	public AdSpaceGameComponent Billboard;
	public AdSpaceGUIComponent Menu;
	public AdSpaceGUIComponent Shop;

	/// <summary>
	/// Runs frames of 0.1 s, ten times faster than real time, until the condition holds or the
	/// simulated seconds pass.
	/// </summary>
	public static bool RunUntil(Func<bool> done, float seconds = 60f)
	{
		// The condition is tested before every frame, so a condition that already holds runs no
		// frame at all. With the default 60 s the loop runs about 600 frames, and the final test
		// on return reports the state after the last of them even when time ran out.
		for (float t = 0f; t < seconds && !done(); t += 0.1f)
		{
			EngineLoop.Step(0.1f);
			// Ten milliseconds of real time for each 0.1 s frame gives the ad service wall-clock
			// time to answer between frames.
			Thread.Sleep(10);
		}
		return done();
	}

	/// <summary>A 2 x 2 quad facing the camera, uv (0,0)-(1,1), with one material.</summary>
	public static AdSpaceGameComponent Quad(string name, Vector3 position, AdFormat format)
	{
		// None of these components is awoken until the next EngineLoop.Step. The material, format
		// and texture property set below are therefore in place when AdSpaceGameComponent.Awake
		// builds its AdSpaceGame from its fields.
		GameObject quad = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(AdSpaceGameComponent));
		quad.transform.position = position;
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), new Vector3(-1, 1, 0) };
		mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		// Two triangles, split along the diagonal from vertex 0 at (-1,-1) to vertex 2 at (1,1),
		// both in submesh 0.
		mesh.SetTriangles(new int[] { 0, 3, 2, 0, 2, 1 }, 0);
		quad.GetComponent<MeshFilter>().sharedMesh = mesh;
		AdSpaceGameComponent space = quad.GetComponent<AdSpaceGameComponent>();
		// The material is made with the component's own texture property name, so the stub
		// material knows that property, and GetTexture on that name later finds what was set.
		space.advertisingMaterial = new Material(name + "Material", space.shaderPropertyTextureName);
		space.AdSpaceFormat = format;
		// The renderer's only material is the space's advertisingMaterial object itself, not a
		// copy of it.
		quad.renderer.sharedMaterials = new Material[] { space.advertisingMaterial };
		return space;
	}

	/// <summary>An on-screen space at a viewport position (0..1).</summary>
	public static AdSpaceGUIComponent Gui(string name, Vector2 viewport, AdFormat format, bool clickable)
	{
		AdSpaceGUIComponent space = new GameObject(name, typeof(AdSpaceGUIComponent)).GetComponent<AdSpaceGUIComponent>();
		// Here the transform position carries viewport coordinates from 0 to 1, not a world point;
		// the Vector2 widens to a Vector3 with z = 0.
		space.transform.position = viewport;
		space.AdSpaceFormat = format;
		space.clickable = clickable;
		space.texture = new Texture2D(1, 1);
		return space;
	}

	public static Scene Build(int gameId, string gameKey)
	{
		Scene scene = new Scene();
		scene.Camera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
		scene.Manager = new GameObject("AdManager", typeof(AdManagerComponent)).GetComponent<AdManagerComponent>();
		scene.Manager.gameId = gameId;
		scene.Manager.gameKey = gameKey;
		scene.Manager.debugging = true;
		// At z = 5 on the default camera's forward axis and inside its 0.3 to 1000 clip range, so
		// the first frame's visibility check finds the quad in the frustum.
		scene.Billboard = Quad("Billboard", new Vector3(0, 0, 5), AdFormat.BANNER_300x250);
		scene.Menu = Gui("Menu", new Vector2(0.1f, 0.1f), AdFormat.BANNER_180x150, true);
		scene.Shop = Gui("Shop", new Vector2(0.1f, 0.8f), AdFormat.BANNER_728x90, true);
		return scene;
	}

	public static int Main(string[] args)
	{
		// Without arguments, fixed defaults are used for the game id and key. They must equal the
		// id and key the ad service was started with, or its login answers code 3.
		Scene scene = Build(args.Length > 0 ? int.Parse(args[0]) : 42, args.Length > 1 ? args[1] : "secret");
		// This first frame runs every component's Awake, which is where adSpace is assigned, so
		// the spaces are read only after it.
		EngineLoop.Step(0.1f);
		foreach (AdSpaceComponent c in new AdSpaceComponent[] { scene.Billboard, scene.Menu, scene.Shop })
		{
			AdSpace space = c.GetAdSpace;
			// Each iteration's lambda captures its own c, so each message names the right space.
			space.InitDoneCallback = ok => Console.WriteLine(c.gameObject.name + ": content " + (ok ? "ready" : "failed"));
		}

		// Ends at whichever of the two login states comes first, or after 60 simulated seconds.
		RunUntil(() => AdManager.IsLogin() || AdManager.IsLoginCoolOff());
		Console.WriteLine("login: " + (AdManager.IsLogin() ? "logged in" : "failed") + ", cool-off: " + AdManager.IsLoginCoolOff());
		if (!AdManager.IsLogin()) return 1;

		// Waits at most 60 simulated seconds for all three spaces to have content; the lines below
		// run even if that time runs out.
		RunUntil(() => scene.Billboard.GetAdSpace.HasAdContent() && scene.Menu.GetAdSpace.HasAdContent() && scene.Shop.GetAdSpace.HasAdContent());
		// Reading materials replaces the renderer's shared material with a copy named with "
		// (Instance)", which keeps the original's textures and scales.
		Material material = scene.Billboard.GetComponent<Renderer>().materials[0];
		Texture texture = material.GetTexture(scene.Billboard.shaderPropertyTextureName);
		Console.WriteLine("Billboard: texture " + (texture == null ? "none" : texture.width + "x" + texture.height) + ", scale " + material.GetTextureScale(scene.Billboard.shaderPropertyTextureName));
		foreach (GUI.Drawing d in GUI.Textures)
			Console.WriteLine("GUI space drawn at " + d.position + " from " + d.image.width + "x" + d.image.height + " texture, texcoords " + d.texCoords);

		// The Menu space is the drawing 180 pixels wide, matching its BANNER_180x150 format.
		// GUI.Textures holds only what the last frame's OnGUI drew.
		Texture2D gif = (Texture2D)GUI.Textures.Find(d => d.position.width == 180).image;
		Color32 frame = gif.GetPixel32(0, 0);
		// Waits at most 2 simulated seconds for the green of the bottom-left pixel to change,
		// which is taken as the animation moving on to its next frame.
		RunUntil(() => gif.GetPixel32(0, 0).g != frame.g, 2f);
		Console.WriteLine("Menu GIF steps from frame " + frame + " to " + gif.GetPixel32(0, 0));

		// The count is taken before waiting, so only a contact counted from here on ends the wait.
		int contacts = AdManager.AdContactCountSession;
		scene.Billboard.GetAdSpace.AdContactCallback = ok => Console.WriteLine("Billboard: contact " + (ok ? "counted" : "failed"));
		RunUntil(() => AdManager.AdContactCountSession > contacts, 20f);
		Console.WriteLine("contacts this session: " + AdManager.AdContactCountSession + ", this hour: " + AdManager.AdContactCountHour);

		AdSpaceGUI menu = (AdSpaceGUI)scene.Menu.GetAdSpace;
		Rect r = menu.GetScreenRect();
		// Clicks the centre of the Menu's screen rectangle; for example, a rectangle at x 64 with
		// width 180 is clicked at x 154.
		Input.Click(new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0));
		RunUntil(() => Application.OpenedUrls.Count > 0, 1f);
		Console.WriteLine("click on Menu opened: " + (Application.OpenedUrls.Count > 0 ? Application.OpenedUrls[0] : "nothing"));

		// Stays null until the lead callback answers, so the wait below can tell no answer apart
		// from a false one.
		bool? lead = null;
		scene.Shop.GetAdSpace.CreateLead(ok => lead = ok);
		RunUntil(() => lead != null, 10f);
		Console.WriteLine("lead on Shop: " + lead);
		scene.Menu.GetAdSpace.CreateLead(ok => Console.WriteLine("lead on Menu: " + ok));

		// The billboard lies at z = 5 and the camera now faces -z. The next frame's check
		// therefore finds every vertex behind the near plane, and the billboard gets
		// OnBecameInvisible.
		scene.Camera.transform.LookAt(new Vector3(0, 0, -5));
		EngineLoop.Step(0.1f);
		Console.WriteLine("camera turned away, Billboard visible: " + scene.Billboard.GetAdSpace.IsVisible());

		// Each view is printed before the toggle key is pressed; the key is held down for one
		// frame and then released.
		for (int view = 0; view < 3; view++)
		{
			Console.WriteLine("debug view " + view + ":\n" + AdManager.GetDebugString());
			Input.PressKey(AdManager.ToggleDebugView);
			EngineLoop.Step(0.1f);
			Input.ReleaseKey(AdManager.ToggleDebugView);
		}
		return 0;
	}
}
