// The Unity stand-in's own frame driver (not part of Unity's API): it plays the engine's part for
// a host program or test. It keeps the live GameObjects and, for each frame, sets Time, calls
// Awake/OnEnable, Start and Update, sends OnBecameVisible/OnBecameInvisible when a renderer's mesh
// enters or leaves the main camera's frustum, then calls OnRenderObject and OnGUI by name. As in
// Unity, an exception thrown by a message is logged and the frame goes on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private static readonly List<GameObject> live = new List<GameObject>();
		private static readonly List<Object> doomed = new List<Object>();
		private static readonly Dictionary<Renderer, bool> seen = new Dictionary<Renderer, bool>();

		internal static void Register(GameObject go) { live.Add(go); }
		internal static void Destroy(Object obj) { if (!doomed.Contains(obj)) doomed.Add(obj); }

		internal static T FindFirst<T>() where T : Component
		{
			foreach (GameObject go in live)
				if (go.active && !go.destroyed && go.GetComponent<T>() != null) return go.GetComponent<T>();
			return null;
		}

		/// <summary>Forgets every object and resets time, input and what was drawn.</summary>
		public static void Reset()
		{
			live.Clear();
			doomed.Clear();
			seen.Clear();
			Time.time = 0f;
			Time.deltaTime = 0f;
			Input.EndFrame();
			GUI.Textures.Clear();
			GUI.Labels.Clear();
			GL.Vertices.Clear();
		}

		/// <summary>Runs one frame, deltaTime seconds after the last one.</summary>
		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;

			foreach (Behaviour b in Behaviours(false))
				if (!b.awoken) { b.awoken = true; Send(b, "Awake"); Send(b, "OnEnable"); }
			foreach (Behaviour b in Behaviours(true))
				if (!b.started) { b.started = true; Send(b, "Start"); }
			foreach (Behaviour b in Behaviours(true)) Send(b, "Update");

			UpdateVisibility();
			GL.Vertices.Clear();
			foreach (Behaviour b in Behaviours(true)) Send(b, "OnRenderObject");
			GUI.Textures.Clear();
			GUI.Labels.Clear();
			foreach (Behaviour b in Behaviours(true)) Send(b, "OnGUI");
			Input.EndFrame();

			foreach (Object obj in doomed.ToArray())
			{
				GameObject go = obj as GameObject;
				if (go != null)
				{
					foreach (Component c in go.components.ToArray()) Send(c, "OnDestroy");
					go.destroyed = true;
					live.Remove(go);
				}
				else if (obj is Component)
				{
					Send((Component)obj, "OnDestroy");
					((Component)obj).gameObject.components.Remove((Component)obj);
				}
			}
			doomed.Clear();
		}

		private static List<Behaviour> Behaviours(bool enabledOnly)
		{
			List<Behaviour> result = new List<Behaviour>();
			foreach (GameObject go in live.ToArray())
				if (go.active && !go.destroyed)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour && (!enabledOnly || ((Behaviour)c).enabled)) result.Add((Behaviour)c);
			return result;
		}

		private static void Send(Component target, string message)
		{
			MethodInfo m = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null) return;
			try { m.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}

		private static void UpdateVisibility()
		{
			Camera cam = Camera.main;
			foreach (GameObject go in live.ToArray())
			{
				Renderer r = go.GetComponent<Renderer>();
				MeshFilter mf = go.GetComponent<MeshFilter>();
				if (r == null || mf == null || mf.sharedMesh == null) continue;
				bool visible = go.active && r.enabled && cam != null && InFrustum(cam, go.transform, mf.sharedMesh);
				bool was;
				seen.TryGetValue(r, out was);
				if (visible == was) continue;
				seen[r] = visible;
				foreach (Component c in go.components.ToArray()) Send(c, visible ? "OnBecameVisible" : "OnBecameInvisible");
			}
		}

		/// <summary>False when all of the mesh lies behind one of the frustum planes.</summary>
		private static bool InFrustum(Camera cam, Transform t, Mesh mesh)
		{
			foreach (Plane p in GeometryUtility.CalculateFrustumPlanes(cam))
			{
				bool anyInside = false;
				foreach (Vector3 v in mesh.vertices) anyInside |= p.GetSide(t.TransformPoint(v));
				if (!anyInside) return false;
			}
			return true;
		}
	}
}
