// Stand-in for UnityImporter's model importer: ImportController declares a field of it and never calls it.
using UnityEngine;

namespace UnityImporter
{
	public class ModelImport : MonoBehaviour
	{
	}
}
