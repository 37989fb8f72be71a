/*
 * Sends the five path fields from the form to the import controller when the create button is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConvertUI : MonoBehaviour
{
	public InputField fbxDir;
	public InputField texDir;
	public InputField fbxFile;
	public InputField outDir;
	public InputField outFileName;

	public ImportController controller;

	public void onCreateClick()
	{
		controller.startImport(fbxDir.text, texDir.text, fbxFile.text, outDir.text, outFileName.text);
	}
}
