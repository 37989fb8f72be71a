/*
 * Drives one import-then-export cycle for a model file. Start reads command-line settings when
 * they exist and calls startImport, which fills the importer's settings with paths, turns on
 * lights, animations and cameras, and calls Load. FixedUpdate polls the importer on every physics
 * step, and mIsImported makes sure a finished import is handled only once. On success a coroutine
 * destroys earlier imported objects and passes the new root to the exporter with the joined output
 * path. On failure the UI is told the conversion has finished and the status is logged, and in
 * debug builds or with -verbose progress and results are also shown in the on-screen text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImportController : MonoBehaviour
{
	//use this for import
	public CSUE.UniFBX.UniFBXImport importer;
	public UnityImporter.ModelImport windowsImporter;
	//export
	public ExportController exporter;
    //UI
    public Text resultedText;
    public SaveLoad UI;
    /// <summary>
    /// Set in debug builds or by -verbose; it gates both the on-screen text and the progress logging.
    /// </summary>
    private bool mIsVerbose = false;

    /// <summary>
    /// Set when a finished import has been handled, so FixedUpdate starts at most one export per
    /// import; startImport resets it.
    /// </summary>
    private bool mIsImported = false;
    private bool mIsImportStarted = false;
    private string mStartText = String.Empty;

    private string mTextureDir;
    private string mFBXDir;
    private string mFBXFile;
    private string mOutDir = String.Empty;
    private string mOutFile = String.Empty;

    /// <summary>
    /// Keeps the roots of earlier imports so the next export can destroy them first.
    /// </summary>
    private List<GameObject> mImportedList = new List<GameObject>();

    void Start()
    {
        if (CommandLineReader.instance!=null && CommandLineReader.instance.settings.hasCommandLine)
        {
            // Keeps FixedUpdate polling while the window is unfocused during a command-line
            // conversion.
            Application.runInBackground = true;
            CommandLineSettings settings = CommandLineReader.instance.settings;
            mFBXDir = settings.filePath;
            mTextureDir = settings.texturePath;
            mFBXFile = settings.filename;
            mOutDir = settings.outDirectory;
            mOutFile = settings.outFileName;
            print("import from : "+mFBXDir+"; "+mTextureDir+"; "+mFBXFile+"; "+mOutDir+"; "+mOutFile);
            startImport(mFBXDir, mTextureDir, mFBXFile, mOutDir, mOutFile);
        }

        if (Debug.isDebugBuild || (CommandLineReader.instance != null && CommandLineReader.instance.settings.isVerbose))
        {
            mIsVerbose = true;
        }
        if (mIsVerbose)
        {
            resultedText.gameObject.SetActive(true);
        }
    }

	public void startImport(String pathToFBX, String textureDirectory, String filename, string outDir, string outFile)
	{
        // Without an active license, converting is allowed for the seven days after the first run.
        if (LicenseInfo.GetLicense() != 1)
        {
            LicenseInfo.DayOfValidation();
            if (LicenseInfo.IsSevenDaysPassed())
            {
                LicenseInfo.SetAppBlocked();
            }
            if (LicenseInfo.IsAppBlocked())
            {
                Debug.Log("The trial period has ended: register the application with a license key to convert.");
                UI.finishConvert();
                return;
            }
        }
        mIsImported = false;
        mOutDir = outDir;
        mOutFile = outFile;
        mIsImportStarted = true;
        // The settings are edited on a local variable and assigned back before Load, so the
        // importer holds the edited values whether the property hands out a copy or a reference.
        CSUE.UniFBX.FBXSetting setting = importer.setting;
        setting.paths.filename = filename;
        setting.paths.urlModels = pathToFBX;
        setting.paths.urlTextures = textureDirectory;
        setting.lights.lightImported = CSUE.UniFBX.Imported.Yes;
        setting.animations.animationImported = CSUE.UniFBX.Imported.Yes;
        setting.cameras.cameraImported = CSUE.UniFBX.Imported.Yes;
        importer.setting = setting;
        importer.Load();
    }

	void FixedUpdate()
	{
        // Until an import starts, the text shows mStartText, which the shown code leaves empty.
        if (!mIsImportStarted)
        {
            resultedText.text = mStartText;
            return;
        }
		// IsDone stays true after completion, so the mIsImported check is what stops a second
		// export on the next step.
		if (importer.IsDone && !mIsImported)
		{
            mIsImported = true;
            if (importer.setting.Status == CSUE.UniFBX.FBXStatus.Success)
			{
				if (mIsVerbose)
                {
                    logText("Import successfully finished.");
                    logText("imported object " + importer.GetObject().name);
                }
                // The export runs as a coroutine so its one-second wait does not stall the frame
                // loop.
                StartCoroutine(startExport());
            } else
			{
                UI.finishConvert();
				logText("Import failed: "+importer.setting.Status.ToString());
			}
		} else if (mIsVerbose && !mIsImported)
        {
            // append is false, so each progress message replaces the text and only the latest
            // percentage shows.
            logText("Current percentage for import :" + importer.GetProcentage()+"\n", false);
        }
	}

    /// <summary>
    /// Clears the previous results, waits one second, then exports the importer's object to outDir
    /// + "/" + outFile; for example "/tmp" and "scene" give "/tmp/scene".
    /// </summary>
    IEnumerator startExport()
    {
        foreach(GameObject importedObj in mImportedList)
        {
            // DestroyImmediate removes the old objects at once, before the new root is fetched and
            // tracked.
            DestroyImmediate(importedObj);
        }
        mImportedList.Clear();
        yield return new WaitForSeconds(1);
        GameObject obj = importer.GetObject();
        mImportedList.Add(obj);
        exporter.analizeRoot(obj, true, mOutDir+"/"+mOutFile, null);

    }

    /// <summary>
    /// Writes to the Unity console and to the on-screen text; append false overwrites the text
    /// instead of adding to it.
    /// </summary>
    private void logText(string text, bool append = true)
    {
        Debug.Log(text);
        if (append)
        {
           resultedText.text += text;
        } else
        {
          resultedText.text = text;
        }
        
    }
}
