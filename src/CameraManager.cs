/*
 * Moves and turns the camera each frame in a free-fly style. While the right mouse button is held,
 * mouse motion steers it and the movement keys move it, with Shift for fast and Ctrl for slow. The
 * scroll wheel dollies it in every frame. Input only changes the target fields position and
 * rotation, and the transform then eases toward them.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
	/// <summary>
	/// Accumulated yaw and pitch in degrees, built up across frames while the right button is held.
	/// </summary>
	private float rotationX;
	private float rotationY;

	/// <summary>
	/// Target the transform eases toward. It starts at the world origin and only input adds to it.
	/// </summary>
	private Vector3 position = new Vector3();
	private Quaternion rotation = Quaternion.identity;
	/// <summary>
	/// Smoothed scroll dolly distance for each frame. It decays toward zero once scrolling stops.
	/// </summary>
	private float z;

	public float cameraSensitivity = 90f;
	public float climbSpeed = 4f;
	public float normalMoveSpeed = 10f;
	public float slowMoveFactor = 0.25f;
	public float fastMoveFactor = 3f;

	private void Start()
	{
	}

	private void Update()
	{
		if (Input.GetMouseButton(1))
		{
			Cursor.lockState = CursorLockMode.Locked;
			rotationX += Input.GetAxis("Mouse X") * cameraSensitivity * Time.deltaTime;
			rotationY += Input.GetAxis("Mouse Y") * cameraSensitivity * Time.deltaTime;
			// Keeping pitch within straight up and straight down stops the view from flipping over
			// the top.
			rotationY = Mathf.Clamp(rotationY, -90, 90);

			rotation = Quaternion.AngleAxis(rotationX, Vector3.up);
			// Yaw about world up comes first, so pitch is then applied in the already-yawed frame.
			rotation *= Quaternion.AngleAxis(rotationY, Vector3.left);

			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				// With the defaults this is 10 * 3 = 30 units per second at full axis, and Ctrl
				// gives 10 * 0.25 = 2.5. Directions come from the current eased orientation, not
				// the target rotation.
				position += (transform.forward * (normalMoveSpeed * fastMoveFactor) * Input.GetAxis("Vertical")) * Time.deltaTime;
				position += (transform.right * (normalMoveSpeed * fastMoveFactor) * Input.GetAxis("Horizontal")) * Time.deltaTime;
			}
			else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				position += (transform.forward * (normalMoveSpeed * slowMoveFactor) * Input.GetAxis("Vertical")) * Time.deltaTime;
				position += (transform.right * (normalMoveSpeed * slowMoveFactor) * Input.GetAxis("Horizontal")) * Time.deltaTime;
			}
			else
			{
				position += (transform.forward * normalMoveSpeed * Input.GetAxis("Vertical")) * Time.deltaTime;
				position += (transform.right * normalMoveSpeed * Input.GetAxis("Horizontal")) * Time.deltaTime;
			}

			if (Input.GetKey(KeyCode.Q)) { position += (transform.up * climbSpeed) * Time.deltaTime; }
			if (Input.GetKey(KeyCode.E)) { position -= (transform.up * climbSpeed) * Time.deltaTime; }
		}
		else
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		// A single scroll notch at 60 frames per second gives -100 * 1 / 60 ≈ -1.67.
		float newZ = -100f * Input.mouseScrollDelta.y * Time.deltaTime;
		z = Mathf.Lerp(z, newZ, 5f * Time.deltaTime);
		position += transform.forward * z;

		// Easing by 5 * deltaTime covers a fixed share of the remaining gap each frame, so motion
		// trails input smoothly.
		transform.position = Vector3.Lerp(transform.position, position, 5f * Time.deltaTime);
		transform.localRotation = Quaternion.Slerp(transform.localRotation, rotation, 5f * Time.deltaTime);
	}
}
