/*
 * Tracks which camera in a list is the active viewport and exposes its camera data. initialize
 * stores the list and sets the index from IndexOf, which is -1 for an absent camera, without
 * setting the active camera. The activeViewport setter ignores out-of-range indexes and otherwise
 * reads cameraData from that camera's F3DNode.
 */
using UnityEngine;
using System.Collections.Generic;

public class F3DViewport {
	private int 						mActiveViewport = 0;
	private F3DCameraData 				mActiveCamera;

	private List<GameObject> 			mCameras;

	public int activeViewport {
		set { 
			if(value < mCameras.Count && value >= 0) {
				mActiveViewport = value;
				mActiveCamera = mCameras[mActiveViewport].GetComponent<F3DNode>().cameraData;
			} 
		}
		get { return mActiveViewport; }
	}

	public int numViews {
		get {return 1;}
	}

	public void initialize(List<GameObject> cameras,GameObject activeCamera) {
		mCameras = cameras;
		mActiveViewport = cameras.IndexOf(activeCamera);
	}

	//Viewport perspective check
	public bool isPerspView() {
		// False when no camera is active or the camera is orthographic, true otherwise.
		return (mActiveCamera == null || mActiveCamera.camera.orthographic) ? false : true;
	}

	//Get Camera obj
	public F3DCameraData getCamera() {
		return mActiveCamera;
	}
	
	//Set Camera obj
	public void setCamera(F3DCameraData cam) {
		mActiveCamera = cam;
	}
}
