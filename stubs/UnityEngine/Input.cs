// Stand-in for the input device and the cursor: there is no device, so nothing is pressed unless
// code sets the state here.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		E, Q, LeftShift, RightShift, LeftControl, RightControl
	}

	public enum CursorLockMode
	{
		None, Locked
	}

	public static class Input
	{
		public static readonly HashSet<int> mouseButtons = new HashSet<int>();
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector2 mouseScrollDelta { get; set; }

		public static bool GetMouseButton(int button)
		{
			return mouseButtons.Contains(button);
		}

		public static bool GetKey(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}
}
