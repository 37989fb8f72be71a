/*
 * The player's start: creates what the scene holds and sets the fields as the inspector does, then
 * runs frames until the program quits. With conversion arguments the conversion quits when it ends;
 * without, the form stays up until the program is ended.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		CreateScene();
		Player.Run();
	}

	// What the scene holds, with the fields set as the inspector sets them; gives the form.
	public static ConvertUI CreateScene()
	{
		new GameObject("CommandLineReader").AddComponent<CommandLineReader>();

		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.AddComponent<Camera>();
		mainCamera.AddComponent<CameraManager>();

		GameObject form = new GameObject("Form");
		Text resultedText = new GameObject("ResultedText").AddComponent<Text>();
		resultedText.gameObject.SetActive(false);
		SaveLoad saveLoad = form.AddComponent<SaveLoad>();
		saveLoad.status = new GameObject("Status").AddComponent<Text>();

		GameObject converter = new GameObject("Converter");
		ImportController importController = converter.AddComponent<ImportController>();
		importController.importer = converter.AddComponent<CSUE.UniFBX.UniFBXImport>();
		importController.windowsImporter = converter.AddComponent<UnityImporter.ModelImport>();
		importController.exporter = converter.AddComponent<ExportController>();
		importController.exporter.UI = saveLoad;
		importController.resultedText = resultedText;
		importController.UI = saveLoad;
		converter.AddComponent<LicenseController>();

		ConvertUI convertUI = form.AddComponent<ConvertUI>();
		convertUI.fbxDir = new GameObject("FbxDir").AddComponent<InputField>();
		convertUI.texDir = new GameObject("TexDir").AddComponent<InputField>();
		convertUI.fbxFile = new GameObject("FbxFile").AddComponent<InputField>();
		convertUI.outDir = new GameObject("OutDir").AddComponent<InputField>();
		convertUI.outFileName = new GameObject("OutFileName").AddComponent<InputField>();
		convertUI.controller = importController;
		return convertUI;
	}
}
