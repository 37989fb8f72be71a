/*
 * Holds the Camera component that initialize finds on the given GameObject.
 */
using UnityEngine;

public class F3DCameraData {
	public Camera						camera;

	public void initialize(GameObject cameraObject) {
		camera = cameraObject.GetComponent<Camera>();
	}
}
