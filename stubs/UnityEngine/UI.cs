// Stand-ins for the engine's UI components, which hold the text they show, and its UnityAction.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = string.Empty;
	}

	public class InputField : MonoBehaviour
	{
		public string text = string.Empty;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.Networking
{
	// The namespace need only exist: CommandLineReader imports it.
	internal static class Networking
	{
	}
}
