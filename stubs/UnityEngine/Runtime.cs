// Stand-in for the Unity engine's runtime services (not Unity's code): application, screen,
// input, time, logging and the immediate-mode GUI and GL calls. Nothing is drawn: what the SDK
// hands to GUI and GL is kept in lists so that a caller can see it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum KeyCode { None = 0, Space = 32, PageUp = 280, PageDown = 281, KeypadPlus = 270 }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public static string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Game_Data");
		public static readonly List<string> OpenedUrls = new List<string>();
		public static readonly List<string> Evaluated = new List<string>();

		public static bool isWebPlayer
		{
			get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; }
		}

		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); OpenedUrls.Add(url); }
		public static void ExternalEval(string script) { Console.WriteLine("ExternalEval: " + script); Evaluated.Add(script); }
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public struct AccelerationEvent
	{
		public Vector3 acceleration;
		public float deltaTime;
	}

	/// <summary>State is set by the host (EngineLoop's caller); "down" lasts for the next frame.</summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		private static bool mouseDown = false;
		public static Vector3 mousePosition = Vector3.zero;
		public static int touchCount = 0;
		/// <summary>
		/// Always 0 in this stub, unlike Unity, where it counts the accelerometer readings of the
		/// last frame; so GetAccelerationEvent has no valid index here.
		/// </summary>
		public static int accelerationEventCount { get { return 0; } }

		public static void PressKey(KeyCode key) { held.Add(key); down.Add(key); }
		public static void ReleaseKey(KeyCode key) { held.Remove(key); }
		public static void Click(Vector3 position) { mousePosition = position; mouseDown = true; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0 || mouseDown; } }
		public static AccelerationEvent GetAccelerationEvent(int index) { throw new IndexOutOfRangeException(); }

		internal static void EndFrame() { down.Clear(); mouseDown = false; }
	}

	public static class Debug
	{
		public static readonly List<string> Messages = new List<string>();
		/// <summary>
		/// Always true in this stub; Unity gives true only in the editor or in a development build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		private static void Keep(string text) { lock (Messages) Messages.Add(text); Console.WriteLine(text); }
		public static void Log(object message) { Keep(message.ToString()); }
		public static void LogWarning(object message) { Keep("Warning: " + message); }
		public static void LogError(object message) { Keep("Error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToString(); }
		}
	}

	/// <summary>There is no socket policy server outside the web player.</summary>
	public static class Security
	{
		/// <summary>
		/// Reports success with no network call at all; Unity's version contacts the host for its
		/// policy and can return false.
		/// </summary>
		public static bool PrefetchSocketPolicy(string ip, int atPort) { return true; }
	}

	public sealed class GUIStyle
	{
		public float lineHeight = 14f;
		public Vector2 contentOffset = Vector2.zero;
	}

	public sealed class GUISkin : Object
	{
		private readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle GetStyle(string styleName)
		{
			if (!styles.ContainsKey(styleName)) styles[styleName] = new GUIStyle();
			return styles[styleName];
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public struct Drawing { public Rect position; public Texture image; public Rect texCoords; }

		public static GUISkin skin = new GUISkin();
		public static readonly List<Drawing> Textures = new List<Drawing>();
		public static readonly List<string> Labels = new List<string>();

		/// <summary>
		/// Calls the window function at once and gives back the rectangle as passed; Unity's can
		/// return a moved rectangle when the window is dragged.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Labels.Add(text);
			func(id);
			return clientRect;
		}

		/// <summary>
		/// Returns the scroll position unchanged; Unity's returns it moved by the user's scrolling.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void Label(Rect position, string text, GUIStyle style) { Labels.Add(text); }
		public static void DragWindow(Rect position) { }

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
			Textures.Add(new Drawing { position = position, image = image, texCoords = texCoords });
		}
	}

	public static class GL
	{
		public const int LINES = 1;
		public static readonly List<Vector3> Vertices = new List<Vector3>();
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { Vertices.Add(v); }
	}
}
