// Working replacement for the FBX importer library (CSUE.UniFBX): Load reads the model with Assimp
// and builds one GameObject per node under a root at the top of the scene, with meshes, materials,
// textures from the texture folder, and, when the setting asks, cameras, lights and animations.
using System;
using System.IO;
using System.Linq;
using Assimp;
using StbImageSharp;
using UnityEngine;
using Camera = UnityEngine.Camera;
using Light = UnityEngine.Light;
using LightType = UnityEngine.LightType;
using Animation = UnityEngine.Animation;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;
using SN = System.Numerics;

namespace CSUE.UniFBX
{
	public enum Imported
	{
		No, Yes
	}

	public enum FBXStatus
	{
		None, Success, Error
	}

	public class FBXPaths
	{
		public string filename = string.Empty;
		public string urlModels = string.Empty;
		public string urlTextures = string.Empty;
	}

	public class FBXLights
	{
		public Imported lightImported;
	}

	public class FBXAnimations
	{
		public Imported animationImported;
	}

	public class FBXCameras
	{
		public Imported cameraImported;
	}

	public class FBXSetting
	{
		public FBXPaths paths = new FBXPaths();
		public FBXLights lights = new FBXLights();
		public FBXAnimations animations = new FBXAnimations();
		public FBXCameras cameras = new FBXCameras();
		public FBXStatus Status;
	}

	public class UniFBXImport : MonoBehaviour
	{
		public FBXSetting setting = new FBXSetting();

		private Scene mScene;
		private GameObject mRoot;
		private float mProcentage;

		public bool IsDone { get; private set; }

		public GameObject GetObject()
		{
			return mRoot;
		}

		public float GetProcentage()
		{
			return mProcentage;
		}

		// urlModels is a file:// URL or a plain folder; the file's own texture paths are looked up
		// by name in urlTextures.
		public void Load()
		{
			IsDone = false;
			mProcentage = 0;
			string folder = setting.paths.urlModels.StartsWith("file://") ? new Uri(setting.paths.urlModels).LocalPath : setting.paths.urlModels;
			try
			{
				using (AssimpContext context = new AssimpContext())
				{
					mScene = context.ImportFile(Path.Combine(folder, setting.paths.filename), PostProcessSteps.Triangulate | PostProcessSteps.GenerateNormals);
				}
				mRoot = addNode(mScene.RootNode, null);
				mRoot.name = Path.GetFileNameWithoutExtension(setting.paths.filename);
				if (setting.animations.animationImported == Imported.Yes && mScene.HasAnimations)
				{
					Animation animation = mRoot.AddComponent<Animation>();
					animation.states.AddRange(mScene.Animations.Select(a => new AnimationState { name = a.Name }));
				}
				setting.Status = FBXStatus.Success;
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message);
				setting.Status = FBXStatus.Error;
			}
			mProcentage = 100;
			IsDone = true;
		}

		private GameObject addNode(Node node, GameObject parent)
		{
			GameObject obj = new GameObject(node.Name);
			obj.transform.parent = parent != null ? parent.transform : null;
			SN.Vector3 scale;
			SN.Quaternion rotation;
			SN.Vector3 translation;
			SN.Matrix4x4.Decompose(SN.Matrix4x4.Transpose(node.Transform), out scale, out rotation, out translation);
			obj.transform.localPosition = Vector3.From(translation);
			obj.transform.localRotation = UnityEngine.Quaternion.From(rotation);
			obj.transform.localScale = Vector3.From(scale);

			foreach (int meshIndex in node.MeshIndices)
			{
				Assimp.Mesh source = mScene.Meshes[meshIndex];
				addMesh(node.MeshCount == 1 ? obj : new GameObject(source.Name) { transform = { parent = obj.transform } }, source);
			}
			Assimp.Camera camera = mScene.Cameras.FirstOrDefault(c => c.Name == node.Name);
			if (camera != null && setting.cameras.cameraImported == Imported.Yes)
			{
				Camera component = obj.AddComponent<Camera>();
				float aspect = camera.AspectRatio > 0 ? camera.AspectRatio : 1;
				component.fieldOfView = 2 * (float)Math.Atan(Math.Tan(camera.FieldOfview) / aspect) * Mathf.Rad2Deg;
				component.nearClipPlane = camera.ClipPlaneNear;
				component.farClipPlane = camera.ClipPlaneFar;
			}
			Assimp.Light light = mScene.Lights.FirstOrDefault(l => l.Name == node.Name);
			if (light != null && setting.lights.lightImported == Imported.Yes)
			{
				LightType type;
				obj.AddComponent<Light>().type = Enum.TryParse(light.LightType.ToString(), out type) ? type : LightType.Point;
			}
			foreach (Node child in node.Children)
			{
				addNode(child, obj);
			}
			return obj;
		}

		private void addMesh(GameObject obj, Assimp.Mesh source)
		{
			Mesh mesh = new Mesh();
			mesh.name = source.Name;
			mesh.vertices = source.Vertices.Select(Vector3.From).ToArray();
			mesh.normals = source.Normals.Select(Vector3.From).ToArray();
			Vector2[][] uvs = source.TextureCoordinateChannels.Take(4).Select(c => c.Select(v => new Vector2(v.X, v.Y)).ToArray()).ToArray();
			mesh.uv = uvs[0];
			mesh.uv2 = uvs[1];
			mesh.uv3 = uvs[2];
			mesh.uv4 = uvs[3];
			mesh.colors = source.VertexColorChannels[0].Select(c => new Color(c.X, c.Y, c.Z, c.W)).ToArray();
			mesh.triangles = source.Faces.SelectMany(f => f.Indices).ToArray();
			obj.AddComponent<MeshFilter>().mesh = mesh;
			obj.AddComponent<MeshRenderer>().materials = new[] { createMaterial(mScene.Materials[source.MaterialIndex]) };
		}

		// Sets the shader properties that the file holds values for.
		private Material createMaterial(Assimp.Material source)
		{
			Material material = new Material(source.Name);
			if (source.HasColorDiffuse)
			{
				Color diffuse = new Color(source.ColorDiffuse.X, source.ColorDiffuse.Y, source.ColorDiffuse.Z, source.HasOpacity ? source.Opacity : source.ColorDiffuse.W);
				material.SetColor("_Color", diffuse);
				material.SetColor("_diffuseColor", diffuse);
			}
			if (source.HasColorSpecular)
			{
				material.SetColor("_SpecColor", new Color(source.ColorSpecular.X, source.ColorSpecular.Y, source.ColorSpecular.Z));
			}
			if (source.HasColorEmissive)
			{
				material.SetColor("_selfIllumColor", new Color(source.ColorEmissive.X, source.ColorEmissive.Y, source.ColorEmissive.Z));
			}
			if (source.HasShininess)
			{
				material.SetFloat("_Shininess", source.Shininess);
			}
			if (source.HasShininessStrength)
			{
				material.SetFloat("_Glossiness", source.ShininessStrength);
			}
			foreach (TextureSlot slot in source.GetAllMaterialTextures())
			{
				string property = propertyOf(slot.TextureType);
				Texture2D texture = loadTexture(slot.FilePath);
				if (property != null && texture != null)
				{
					material.SetTexture(property, texture);
				}
			}
			return material;
		}

		private static string propertyOf(TextureType type)
		{
			switch (type)
			{
				case TextureType.Diffuse: return "_MainTex";
				case TextureType.Specular: return "_SpecGlossMap";
				case TextureType.Normals:
				case TextureType.Height: return "_BumpMap";
				case TextureType.Emissive: return "_selfIllumMap";
				case TextureType.Opacity: return "_opacityMap";
				case TextureType.Reflection: return "_Cube";
				case TextureType.Displacement: return "_displacementMap";
				case TextureType.Ambient: return "_ambientMap";
				default: return null;
			}
		}

		// A texture that is not in the texture folder leaves the property unset.
		private Texture2D loadTexture(string filePath)
		{
			string path = Path.Combine(setting.paths.urlTextures, Path.GetFileName(filePath.Replace('\\', '/')));
			if (!File.Exists(path))
			{
				Debug.LogWarning("Texture not found: " + path);
				return null;
			}
			ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
			Texture2D texture = new Texture2D(image.Width, image.Height);
			texture.name = Path.GetFileNameWithoutExtension(path);
			Color32[] pixels = new Color32[image.Width * image.Height];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = new Color32(image.Data[i * 4], image.Data[i * 4 + 1], image.Data[i * 4 + 2], image.Data[i * 4 + 3]);
			}
			texture.SetPixels32(pixels);
			return texture;
		}
	}
}
