/*
 * Component for scene objects that sorts each one in Start as a camera, geometry or light, and
 * collects its material and mesh data for export when updateInfo is called. Start checks Camera
 * first, then mesh renderers, then Light, so an object that has both a camera and a renderer is
 * classed as a camera. Many light and attenuation properties return fixed values rather than
 * reading the scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class F3DNode : MonoBehaviour {
	public F3DMaterialData				material;
	public F3DMeshData					mesh;
	public F3DNodeClass 				nodeClass = F3DNodeClass.Unknown;
	public F3DNodeSuperClass 			superClass = F3DNodeSuperClass.Unknown;
	public F3DNodeType 					type = F3DNodeType.Unknown;
	public F3DCameraData				cameraData = null;
	public bool							isHiddenInVpt = false;
	public List<F3DModifier> 			modifiers = new List<F3DModifier>();
	public List<F3DMaterialData> 		matList = new List<F3DMaterialData>();
	
	public bool							nodeEnabled = true;
	public string						nodeName = string.Empty;
	public F3DNode() {
	}
	
	public void Start () {
		material = new F3DMaterialData();

		if(this.GetComponent<Camera>() != null) {
			nodeClass = F3DNodeClass.Camera;
			superClass = F3DNodeSuperClass.Camera;

		} else if(this.GetComponent<MeshRenderer>() != null || this.GetComponent<SkinnedMeshRenderer>() != null) {
			superClass = F3DNodeSuperClass.GeometryClass;
			nodeClass = F3DNodeClass.TargetObject;

		} else if(this.GetComponent<Light>() != null) {
			superClass = F3DNodeSuperClass.Light;
			Light light = this.GetComponent<Light>();
			// Only these four light types set nodeClass, and only directional lights set type; any
			// other light type keeps Unknown.
			switch(light.type) {
		 		case LightType.Directional :
					nodeClass = F3DNodeClass.DirectionalLight;
					type = F3DNodeType.FreeDirect;
					break;
				case LightType.Area :
					nodeClass = F3DNodeClass.SkyLight;
					break;
				case LightType.Point :
					nodeClass = F3DNodeClass.TargetDirectionaLight;
					break;
				case LightType.Spot:
					nodeClass = F3DNodeClass.TargetSpot;
					break;
			}
		}

		nodeName = this.gameObject.name;
	}
	
	/// <summary>
	/// Builds one F3DMaterialData per renderer material and passes the list to a new F3DMeshData.
	/// matList is appended to and not cleared, and material becomes its first entry, so the
	/// renderer needs at least one material.
	/// </summary>
	public void updateInfo(ref int surfaceID ,  string tempDirPath) {
		MeshRenderer renderer = this.GetComponent<MeshRenderer>();
	    if (renderer != null) {
			foreach(Material mat in renderer.materials) {
				F3DMaterialData matData = new F3DMaterialData();
				matData.updateTextureInfo(this.gameObject,mat);
				matList.Add(matData);
			}
			mesh = new F3DMeshData();
			mesh.initializeGameObject(this.gameObject,matList,ref surfaceID,tempDirPath);
			material = matList[0];
		}

		if(this.gameObject.GetComponent<Camera>() != null) {
			cameraData = new F3DCameraData();
			cameraData.initialize(this.gameObject);
		}
	}

	public void updateParentInfo(ref int surfaceID,string tempDirPath) {
		// Get information about this object
		updateInfo(ref surfaceID,tempDirPath);
	}
	
	
	/// <summary>
	/// rgb and wireColor both return the first material's color, or white when no materials were
	/// collected.
	/// </summary>
	public Color rgb { get { return (matList.Count > 0) ? matList[0].matRef.color : Color.white ; } }
	
	public Color wireColor { get { return (matList.Count > 0) ? matList[0].matRef.color : Color.white ; } }
	
	/// <summary>
	/// Reads the MeshRenderer on each call, so the object must have one; fov, nearclip and farclip
	/// below likewise need a Camera.
	/// </summary>
	public Material matRef  { get{ return this.gameObject.GetComponent<MeshRenderer>().material; } }
	
	public float multiplier { get { return 1.0f ; } }
	
	public int useNearAtten { get{ return 0; } }
	
	public float nearAttenStart { get{ return 0.0f; } }
	
	public float nearAttenEnd { get{ return 0.0f; } }
	
	public int useFarAtten { get{ return 0; } }
	
	public float farAttenStart { get{ return 0.0f; } }
	
	public float farAttenEnd { get{ return 0.0f; } }
	
	public float fov { get { return this.GetComponent<Camera>().fieldOfView;  } }
	
	public bool clipManually { get{ return false ; } }
	
	public float nearclip { get{ return this.GetComponent<Camera>().nearClipPlane; } }
	
	public float farclip { get { return this.GetComponent<Camera>().farClipPlane;} }
	
	/// <summary>
	/// True when an Animator or Animation exists on this object, on a child or on a parent.
	/// </summary>
	public bool isAnimated { get { return this.gameObject.GetComponentInChildren<Animator>() != null || this.gameObject.GetComponentInParent<Animator>() != null || this.gameObject.GetComponentInChildren<Animation>() != null || this.gameObject.GetComponentInParent<Animation>() != null; } }
	
	public float nodeAtTime(float time) {
		return 0.0f;
	}
}
