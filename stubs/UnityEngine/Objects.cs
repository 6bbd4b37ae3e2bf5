// Stand-in for the Unity engine's scene objects (not Unity's code): game objects, components,
// camera projection, meshes, materials and textures, with only the members the SDK and its
// example call. Nothing is rendered; textures hold their pixels bottom row first, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, DXT1 = 10 }

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

	public class Object
	{
		public string name = string.Empty;
		public HideFlags hideFlags = HideFlags.None;

		/// <summary>Takes effect at the end of the frame, as in Unity.</summary>
		public static void Destroy(Object obj) { EngineLoop.Destroy(obj); }

		public static T FindObjectOfType<T>() where T : Component { return EngineLoop.FindFirst<T>(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool destroyed = false;
		public bool active = true;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			AddComponent<Transform>();
			foreach (Type t in components) AddComponent(t);
			EngineLoop.Register(this);
		}

		public Transform transform { get { return GetComponent<Transform>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components) if (c is T) return c as T;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type) return c;
			return null;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Unknown script names add nothing and give null, as Unity does.</summary>
		public Component AddComponent(string type)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type t in Types(a))
					if (t.Name == type && typeof(Component).IsAssignableFrom(t)) return AddComponent(t);
			return null;
		}

		private static Type[] Types(System.Reflection.Assembly a)
		{
			try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException) { return new Type[0]; }
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		internal bool awoken, started;
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour { }

	/// <summary>Position, scale and an orthonormal frame (right, up, forward).</summary>
	public sealed class Transform : Component
	{
		public Vector3 position = Vector3.zero;
		public Vector3 localScale = Vector3.one;
		private Vector3 r = Vector3.right, u = Vector3.up, f = Vector3.forward;

		public Vector3 right { get { return r; } }
		public Vector3 up { get { return u; } }
		public Vector3 forward { get { return f; } }

		public void LookAt(Vector3 target)
		{
			f = (target - position).normalized;
			Vector3 side = Vector3.Cross(Vector3.up, f);
			r = side.sqrMagnitude > 1e-8f ? side.normalized : Vector3.right;
			u = Vector3.Cross(f, r);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return position + r * (p.x * localScale.x) + u * (p.y * localScale.y) + f * (p.z * localScale.z);
		}
	}

	/// <summary>A perspective camera; screen coordinates start at the bottom left.</summary>
	public sealed class Camera : Behaviour
	{
		public float fov = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main { get { return EngineLoop.FindFirst<Camera>(); } }
		/// <summary>
		/// In this stub it always gives the main camera; in Unity, Camera.current is only set while
		/// a camera is rendering and is null elsewhere, such as in Update.
		/// </summary>
		public static Camera current { get { return main; } }

		private float HalfHeight() { return Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad); }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 d = p - transform.position;
			float z = Vector3.Dot(d, transform.forward);
			float x = Vector3.Dot(d, transform.right) / (z * HalfHeight() * aspect);
			float y = Vector3.Dot(d, transform.up) / (z * HalfHeight());
			return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			float x = (s.x / Screen.width * 2f - 1f) * s.z * HalfHeight() * aspect;
			float y = (s.y / Screen.height * 2f - 1f) * s.z * HalfHeight();
			return transform.position + transform.right * x + transform.up * y + transform.forward * s.z;
		}
	}

	public sealed class Mesh : Object
	{
		/// <summary>
		/// Plain fields here, so changing an element of the read array changes the mesh; Unity's
		/// vertices and uv getters return copies.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0], uv1 = new Vector2[0], uv2 = new Vector2[0];
		private readonly List<int[]> submeshes = new List<int[]>();

		public void SetTriangles(int[] triangles, int submesh)
		{
			while (submeshes.Count <= submesh) submeshes.Add(new int[0]);
			submeshes[submesh] = triangles;
		}

		public int[] GetTriangles(int submesh) { return (int[])submeshes[submesh].Clone(); }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Returns the shared mesh itself; in Unity, reading mesh makes and assigns a copy of the
		/// shared mesh.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Component
	{
		private Material[] shared = new Material[0];
		private bool instanced = false;
		public bool enabled = true;
		public Material[] sharedMaterials { get { return shared; } set { shared = value; instanced = false; } }

		/// <summary>As in Unity, the first read makes instances named "... (Instance)".</summary>
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]);
					instanced = true;
				}
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); instanced = true; }
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public sealed class Shader : Object { }

	/// <summary>The texture properties are those named when it was made.</summary>
	public sealed class Material : Object
	{
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		private readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		public Shader shader = new Shader();
		public int passCount = 1;

		public Material(string contents, params string[] textureProperties)
		{
			name = contents;
			foreach (string p in textureProperties) textures[p] = null;
		}

		public Material(Material source)
		{
			name = source.name + " (Instance)";
			foreach (KeyValuePair<string, Texture> p in source.textures) textures[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in source.scales) scales[p.Key] = p.Value;
		}

		public bool HasProperty(string property) { return textures.ContainsKey(property); }
		public void SetTexture(string property, Texture t) { textures[property] = t; }
		public Texture GetTexture(string property) { Texture t; textures.TryGetValue(property, out t); return t; }
		public void SetTextureScale(string property, Vector2 s) { scales[property] = s; }
		public Vector2 GetTextureScale(string property) { Vector2 s; return scales.TryGetValue(property, out s) ? s : Vector2.one; }
		public bool SetPass(int pass) { return pass < passCount; }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		private Color32[] pixels;
		public TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			pixels = new Color32[width * height];
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public Color[] GetPixels() { return Array.ConvertAll(pixels, c => (Color)c); }
		public void SetPixels(Color[] colors) { pixels = Array.ConvertAll(colors, c => (Color32)c); }
		public Color32 GetPixel32(int x, int y) { return pixels[y * width + x]; }
		/// <summary>
		/// Empty here because the pixel array is the only copy and reads already see SetPixels; in
		/// Unity, Apply uploads changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		/// <summary>Decodes a PNG or JPG (through StbImageSharp) and takes its size.</summary>
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			// The format field is left as it was, whereas Unity's LoadImage changes the texture's
			// format to match the loaded image.
			width = img.Width;
			height = img.Height;
			pixels = new Color32[width * height];
			for (int row = 0; row < height; row++)
				for (int col = 0; col < width; col++)
				{
					int i = ((height - 1 - row) * width + col) * 4;
					pixels[row * width + col] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
				}
			return true;
		}
	}

	public sealed class AudioSource : Behaviour { }

	public sealed class AssetBundleCreateRequest { }
}
