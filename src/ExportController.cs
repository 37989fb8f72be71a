/*
 * Runs one export of a root object as a coroutine. After a one-second wait it fills in the output
 * name and folder from the target path, creates a fresh F3DExporter, cleans it up and analyzes the
 * root. After two more seconds it exports, but only if isExport is set. exportFinished is
 * subscribed just before exportMesh starts; when it fires it notifies the UI, unsubscribes, drops
 * the exporter and quits when run from the command line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;

public class ExportController : MonoBehaviour {
	public SaveLoad UI;
	
	private F3DExporter						exporter;
	
	public void analizeRoot(GameObject go,bool isExport,string pathToFile,F3DSettings settings=null) {
		StartCoroutine(runAnalize(go,isExport,pathToFile,settings));
	}

	private IEnumerator runAnalize(GameObject go,bool isExport,string pathToFile,F3DSettings settings=null) {
		yield return new WaitForSeconds(1);

		//Settings
		F3DSettings sett = settings;
		if(sett == null) {
			sett = new F3DSettings();
		} 
		// A settings object passed in by the caller is changed in place, e.g. pathToFile
		// "out/scene.fbx" sets outputFileName "scene.fbx" and outputDirectory "out".
		sett.outputFileName = Path.GetFileName(pathToFile);
		sett.outputDirectory = Path.GetDirectoryName(pathToFile);
	
		exporter = new F3DExporter(sett);
		exporter.cleanup();
		exporter.analizeRootObject(go);
		yield return new WaitForSeconds(2);
		if(isExport)
			exportMesh();
	}
	
	private void exportMesh() {
		exporter.onExportFinished += exportFinished;
		exporter.exportMesh();
	}
	
	//-----------------------
	public void exportFinished(string error) {
		UI.finishConvert();
		// error must be non-null; an empty string counts as success and logs "Successfully".
		Debug.Log("Export finished :" + ((error.Length > 0) ? error : "Successfully"));
		exporter.onExportFinished -= exportFinished;
		exporter = null;
		
		if(CommandLineReader.instance != null) {
			if(CommandLineReader.instance.settings.hasCommandLine) {
				Application.Quit();
			}
		}
	}
}
