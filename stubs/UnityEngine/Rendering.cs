// Stand-in for the engine's meshes, materials, textures, cameras, lights and animations. There is no
// renderer: these hold the data that scripts read and write.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum MeshTopology
	{
		Triangles, Quads, Lines, LineStrip, Points
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Color[] colors = new Color[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Vector2[] uv3 = new Vector2[0];
		public Vector2[] uv4 = new Vector2[0];
		public int[] triangles = new int[0];

		/// <summary>
		/// Fixed at 1 in this stub, which keeps one triangle list; Unity reports the mesh's real
		/// submesh count.
		/// </summary>
		public int subMeshCount
		{
			get { return 1; }
		}

		public MeshTopology GetTopology(int submesh)
		{
			return MeshTopology.Triangles;
		}

		// The one submesh holds every triangle.
		public int[] GetTriangles(int submesh)
		{
			return triangles;
		}

		public Bounds bounds
		{
			get
			{
				if (vertices.Length == 0)
				{
					return new Bounds();
				}
				Vector3 min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z));
				Vector3 max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z));
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class MeshRenderer : Component
	{
		public Material[] materials = new Material[0];

		public Material material
		{
			get { return materials.FirstOrDefault(); }
		}
	}

	public class SkinnedMeshRenderer : Component
	{
	}

	// Named shader properties; color is _Color and mainTexture is _MainTex.
	public class Material : Object
	{
		private readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public Material(string name)
		{
			this.name = name;
		}

		public bool HasProperty(string name)
		{
			return mProperties.ContainsKey(name);
		}

		private T Get<T>(string name, T otherwise)
		{
			object value;
			return mProperties.TryGetValue(name, out value) ? (T)value : otherwise;
		}

		public Color GetColor(string name) { return Get(name, Color.clear); }
		public float GetFloat(string name) { return Get(name, 0f); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }

		// The importer sets no texture transform, so every texture keeps scale 1 and offset 0.
		public Vector2 GetTextureScale(string name) { return new Vector2(1, 1); }
		public Vector2 GetTextureOffset(string name) { return new Vector2(0, 0); }

		public void SetColor(string name, Color value) { mProperties[name] = value; }
		public void SetFloat(string name, float value) { mProperties[name] = value; }
		public void SetTexture(string name, Texture value) { mProperties[name] = value; }

		// The standard shader's _Color is white until set.
		public Color color
		{
			get { return Get("_Color", Color.white); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
		}
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public enum TextureFormat
	{
		ARGB32, RGBA32
	}

	public class Texture2D : Texture
	{
		private Color32[] mPixels;

		/// <summary>
		/// The format and mipChain arguments are ignored here and pixels are always held as
		/// Color32, whereas Unity stores the requested format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			mPixels = new Color32[width * height];
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])mPixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			mPixels = (Color32[])colors.Clone();
		}

		public byte[] EncodeToPNG()
		{
			byte[] data = mPixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
	}

	public class TextAsset : Object
	{
	}

	public class Camera : Component
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;

		// The first camera created.
		public static Camera main
		{
			// No MainCamera tag is checked, unlike Unity: this gives the first Camera on an active
			// GameObject in scene-list order.
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(); }
		}
	}

	public enum LightType
	{
		Spot, Directional, Point, Area
	}

	public class Light : Component
	{
		public LightType type = LightType.Point;
	}

	public class Animator : Component
	{
	}

	public class AnimationState
	{
		public string name;
		public float time;
	}

	public class Animation : Component, IEnumerable
	{
		internal readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name]
		{
			get { return states.FirstOrDefault(s => s.name == name); }
		}

		public IEnumerator GetEnumerator()
		{
			return states.GetEnumerator();
		}
	}
}
