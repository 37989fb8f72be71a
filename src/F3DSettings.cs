/*
 * Holds the options handed to F3DExporter: animation frame range, hidden-object handling, texture
 * and lightmap conversion choices, and the output location. fullPath joins outputDirectory and
 * outputFileName with a forward slash, so directory "out" and name "scene.fbx" give
 * "out/scene.fbx".
 */
using UnityEngine;

public class F3DSettings {

	public bool							isOnlyAnimations = false;
	public int 							startAnimationFrame = 0;
	public int 							endAnimationFrame = 100;
	public int 							animationSkipFrames = 100;
	
	//Hidden Objects
	public bool							isHiddenChecked = true;
	public bool							isExportInvisible = true;
	public bool 						isExportInvisibleAsHidden = true;
	public bool	 						isViewportCamera = true;
	public bool							isExportAnimations = true;

	public string fullPath { get { return (outputDirectory + "/" + outputFileName); } }
	//Texture conversion flags
	public TextureMode					textureMode;
	public int 							textureQuality = 80;
	public LightmapMode 				lightmapMode = LightmapMode.ModeNone;
	public int 							lightmapQuality = 100;
	public int 							lightmapMinSize = 32;
	public int 							lightmapMaxSize = 1024;
	public string 						lightmapOutDirectory = string.Empty;
	public string 						outputFileName = string.Empty;
	public string 						outputDirectory = string.Empty;

	public CSUE.UniFBX.FBXSetting uniFBXSettings = null;

}
