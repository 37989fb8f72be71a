/*
 * Exports a Unity GameObject hierarchy to a zipped package. It builds an XML tree of F3DXChunk
 * elements describing nodes, surfaces, materials, texture maps, skin modifiers, splines and
 * animations, and writes binary vertex and animation files plus PNG textures into a hidden
 * temporary directory. That directory is then archived with an external zip process. Callers run
 * analizeRootObject first so every object carries an F3DNode, then exportMesh, which drives the
 * whole pipeline in a fixed order and finally reports through onExportFinished. The dictionaries
 * act as caches keyed by source object, and each exported id is that object's position in the
 * cache, so ids depend on the order in which items are first written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class F3DExporter
{
	/// <summary>
	/// Number of bone influences stored per skinned vertex. It feeds the bonesPerVertex attribute
	/// and the format strings, giving "float4,float4" for weights and indices.
	/// </summary>
	private const int TOTAL_BONES = 4;
	
	/// <summary>
	/// Invoked with "success" at the end of exportMesh without a null check, so it must be assigned
	/// before exporting.
	/// </summary>
	public Action<string> onExportFinished;

	private F3DSettings mSettings;
	private F3DViewport mViewport;
	private GameObject mRootObject;
	private F3DNode mCameraNode;
	/// <summary>
	/// Set by createFileAsNeeded; every data file, texture and main.xml path is built from it, so
	/// it must be set before anything is written.
	/// </summary>
	private string mTempDirPath;
	/// <summary>
	/// Holds either an F3DCameraData (set by writeViewport) or an F3DNode (set by writeCamera).
	/// writeCamera marks a camera active only when this is null or already refers to that node.
	/// </summary>
	private object mActiveCamera;

	/// <summary>
	/// Registered surfaces in insertion order; a surface's exported id is its index among these
	/// keys.
	/// </summary>
	private Dictionary<F3DSurface, F3DXChunk> mSurfaces = new Dictionary<F3DSurface, F3DXChunk>();
	/// <summary>
	/// Maps a mesh to the surfaces already written for it, so a mesh met again reuses those
	/// surfaces instead of writing new vertex files.
	/// </summary>
	private Dictionary<F3DMeshData, List<F3DSurface>> mInstances = new Dictionary<F3DMeshData, List<F3DSurface>>();
	/// <summary>
	/// One animation entry per GameObject, shared by node animations and texture-parameter
	/// animations.
	/// </summary>
	private Dictionary<GameObject, F3DXChunk> mAnimations = new Dictionary<GameObject, F3DXChunk>();
	private Dictionary<F3DMaterialData, F3DXChunk> mMaterials = new Dictionary<F3DMaterialData, F3DXChunk>();
	private Dictionary<F3DTextureMapData, F3DXChunk> mMaps = new Dictionary<F3DTextureMapData, F3DXChunk>();
	private Dictionary<F3DModifier, F3DXChunk> mModifiers = new Dictionary<F3DModifier, F3DXChunk>();

	private List<F3DXChunk> mNodes = new List<F3DXChunk>();
	/// <summary>
	/// Collects the chunks of root-level nodes written by writeObject.
	/// </summary>
	private List<F3DXChunk> mChunks = new List<F3DXChunk>();
	private List<F3DXChunk> mSplines = new List<F3DXChunk>();
	/// <summary>
	/// Every GameObject found with an F3DNode during initialize. Skin targets and bone ids are
	/// indices into this list, so its order must stay fixed during an export.
	/// </summary>
	private List<GameObject> mObjects = new List<GameObject>();

	/// <summary>
	/// Passed by ref into F3DSurface constructors and updateParentInfo to number surfaces; reset to
	/// 0 at the start of writeContent.
	/// </summary>
	private int mSurfaceID;
	/// <summary>
	/// Incremented once per writeObject call, so node ids follow depth-first pre-order; reset in
	/// writeContent.
	/// </summary>
	private int mNodeID;
	/// <summary>
	/// Starts at -1; writeContent writes the main camera's viewport while it is -1.
	/// </summary>
	private int mActiveCameraIndex = -1;

	/// <summary>
	/// Only stores the settings, which supply the output directory, file name, animation frame
	/// range and the flags that choose what is exported.
	/// </summary>
	public F3DExporter(F3DSettings settings)
	{
		mSettings = settings;
	}

	/// <summary>
	/// Attaches F3DNode to the root and, through addChildren, to every descendant. writeObject
	/// later calls GetComponent&lt;F3DNode&gt; on each child, so this step must run before
	/// exportMesh.
	/// </summary>
	public void analizeRootObject(GameObject root)
	{
		mRootObject = root;
		root.AddComponent<F3DNode>();
		addChildren(root);
		Debug.Log("Objects to load : " + mObjects.Count);
	}

	/// <summary>
	/// Recurses depth-first through the transform hierarchy, adding one F3DNode to each child
	/// before visiting that child's own children.
	/// </summary>
	public void addChildren(GameObject obj)
	{
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			GameObject gameObject = obj.transform.GetChild(i).gameObject;
			gameObject.AddComponent<F3DNode>();
			addChildren(gameObject);
		}
	}

	/// <summary>
	/// Empties every cache and list so a later export starts fresh. Unity's Destroy is deferred, so
	/// the hierarchy disappears only at the end of the current frame. The id counters are not reset
	/// here; writeContent resets them.
	/// </summary>
	public void cleanup()
	{
		mSurfaces.Clear();
		mInstances.Clear();
		mAnimations.Clear();
		mMaterials.Clear();
		mMaps.Clear();
		mModifiers.Clear();
		mNodes.Clear();
		mChunks.Clear();
		mSplines.Clear();
		mObjects.Clear();
		// destroying hierarchy
		UnityEngine.Object.Destroy(mRootObject);
	}

	/// <summary>
	/// The order matters. writeContent needs the temp directory from createFileAsNeeded.
	/// writeXMLHeader rewrites the main.xml that writeContent produced. archivateFile zips the
	/// directory and then deletes it, so it must come last.
	/// </summary>
	public void exportMesh()
	{
		this.initialize();
		createFileAsNeeded();
		prepareViewport();
		writeContent();
		// finalize the export
		writeXMLHeader();
		archivateFile();
		// telling that export is finished
		onExportFinished("success");
	}

	/// <summary>
	/// Gathers every F3DNode in the loaded scene, including objects outside the analysed root.
	/// mObjects is appended to, not reset, so it relies on cleanup between exports. If several
	/// objects have a Camera, the last one found becomes mCameraNode.
	/// </summary>
	private void initialize()
	{
		F3DNode[] f3dnode_objs = GameObject.FindObjectsOfType<F3DNode>();
		foreach (var f3dnode_obj in f3dnode_objs)
		{
			this.mObjects.Add(f3dnode_obj.gameObject);

			if (f3dnode_obj.gameObject.GetComponent<Camera>()) 
			{ 
				mCameraNode = f3dnode_obj;
			}
		}
		if (mCameraNode == null)
		{
			// Camera.main is the camera tagged MainCamera; when no such camera exists it returns
			// null and this line throws.
			mCameraNode = Camera.main.gameObject.AddComponent<F3DNode>(); 
			mObjects.Add(Camera.main.gameObject);
		}
	}

	/// <summary>
	/// Creates a hidden .tempDir under the output directory, or deletes its top-level files if it
	/// already exists, so leftovers from an earlier run do not get zipped. Subdirectories are left
	/// alone.
	/// </summary>
	private void createFileAsNeeded()
	{
		mTempDirPath = mSettings.outputDirectory + "/.tempDir";
		if (!Directory.Exists(mTempDirPath))
		{
			DirectoryInfo tempDir = Directory.CreateDirectory(mTempDirPath);
			tempDir.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
		}
		else
		{
			string[] files = Directory.GetFiles(mTempDirPath);
			foreach (string f in files)
			{
				File.Delete(f);
			}
		}
		
		// main.xml was removed by the emptying step or never existed, so an empty file is created
		// here; writeContent overwrites it later.
		if (!File.Exists(mTempDirPath + "/" + "main.xml"))
		{
			StreamWriter fileStream = new StreamWriter(mTempDirPath + "/" + "main.xml", false);
			fileStream.Flush();
			fileStream.Close();
		}
	}

	/// <summary>
	/// Prepends the XML declaration by reading main.xml line by line and rewriting the whole file.
	/// File.OpenText throws if main.xml is missing, so writeContent must have run first.
	/// </summary>
	private void writeXMLHeader()
	{
		StringBuilder builder = new StringBuilder();
		builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> \n");

		string filepath = mTempDirPath + "/" + "main.xml";
		StreamReader reader = File.OpenText(filepath);
		if (File.Exists(filepath) && reader != null)
		{
			string[] lines = File.ReadAllLines(filepath);
			reader.Close();
			foreach (string line in lines)
			{
				builder.AppendLine(line);
			}
		}

		// File.Create truncates the existing main.xml before the combined text is written.
		using (System.IO.StreamWriter outfile = new System.IO.StreamWriter(File.Create(mTempDirPath + "/" + "main.xml")))
		{
			outfile.Write(builder.ToString());
		}
	}

	/// <summary>
	/// Runs zip inside the temp directory. -r recurses, -D omits directory entries, and the -x
	/// patterns leave out names starting with a dot. Quotes are stripped from the archive path so
	/// they cannot break the quoted argument. WaitForExit blocks the calling thread until zip
	/// finishes. Only after that does cleanupFolder delete the sources.
	/// </summary>
	private void archivateFile()
	{
		string executable = "zip";
		// The archive lands beside the temp directory, in the output directory itself. Example:
		// outputDirectory "/out" with outputFileName "scene.zf3d" gives "/out/scene.zf3d".
		string archivePath = Path.GetFullPath((mTempDirPath + "/../" + mSettings.outputFileName).Replace("\"", ""));
		string arguments = "-x \".*\" -x \"*/.*\" -D -r \"" + archivePath + "\" .";
		Debug.Log(arguments);

		ProcessStartInfo processInfo = new ProcessStartInfo(executable, arguments);
		processInfo.UseShellExecute = true;
		processInfo.WorkingDirectory = mTempDirPath;
		
		Process process = Process.Start(processInfo);
		process.WaitForExit();

		cleanupFolder();
	}

	/// <summary>
	/// Deletes the top-level files and then the directory. Directory.Delete without recursion
	/// throws if a subdirectory remains.
	/// </summary>
	private void cleanupFolder()
	{
		string[] filePath = Directory.GetFiles(mTempDirPath);
		foreach (string file in filePath)
		{
			File.Delete(file);
			Debug.Log("TO DELETE: " + file);
		}
		Directory.Delete(mTempDirPath);
	}

	/// <summary>
	/// Builds the full XML tree and writes it to main.xml. Node chunks are written first because
	/// writing them fills the material, map, surface and animation caches. Skins follow because
	/// they rely on mObjects indices. The front insertions below leave the final child order as
	/// modifiers, surfaces, splines, maps, materials, nodes, animations.
	/// </summary>
	private void writeContent()
	{
		mNodeID = 0;
		mSurfaceID = 0;

		F3DXChunk rootChunk = new F3DXChunk("f3d");
		rootChunk.addAtribute("version", "1");

		// Opened without append, so the empty main.xml from createFileAsNeeded is truncated.
		StreamWriter fileStream = new StreamWriter(mTempDirPath + "/" + "main.xml", false);

		// Viewport and Camera

		prepareViewport();
		// Rebuilds mViewport from mObjects; in a perspective view, the viewport's camera becomes
		// the initial active camera.
		if (mViewport.isPerspView())
		{
			mActiveCamera = mViewport.getCamera();
			if (mActiveCamera == null)
			{
				mActiveCameraIndex = -1;
			}
		}

		F3DXChunk chunk = new F3DXChunk("nodes");
		foreach (GameObject obj in mObjects)
		{
			// Only parentless objects start a recursion; writeObject descends into children
			// itself, so each descendant is written once through its root.
			if(obj.transform.parent == null) { chunk.addNode(writeObject(obj)); }
		}
		rootChunk.addNode(chunk);

		// writeViewport writes the camera as a node through writeObject, but the returned chunk is
		// not attached to rootChunk. It still consumes a node id and fills caches.
		if (mSettings.isViewportCamera)
		{
			if (mActiveCameraIndex == -1)
			{
				writeViewport(mCameraNode.gameObject);
			}

			// Reached only when no camera has been set. Each viewport is tried in turn, and
			// writeViewport sets mActiveCamera on success, so at most one camera is written here.
			// The index is restored afterwards so the viewport is left as it was found.
			if (mActiveCamera == null)
			{
				int currentViewport = mViewport.activeViewport;
				for (int i = 0; i < mViewport.numViews; i++)
				{
					mViewport.activeViewport = i;
					if (mViewport.isPerspView() && mActiveCamera == null)
					{
						writeViewport(mCameraNode.gameObject);
					}
				}
				mViewport.activeViewport = currentViewport;
			}
		}

		if (!mSettings.isOnlyAnimations)
		{
		    foreach (GameObject obj in mObjects)
			{
			    F3DNode node = obj.GetComponent<F3DNode>();
		        foreach (F3DModifier modifier in node.modifiers)
		        {
		            // Only Skin modifiers are exported. Hidden nodes are skipped unless invisible
		            // export is on; writeSkin itself ignores a modifier it has already registered.
		            if (modifier.type == F3DModifierType.Skin)
		            {
                        if (mSettings.isExportInvisible || !node.isHiddenInVpt)
                        {
                            writeSkin(node, modifier);
                        }
		            }
		        }
			}
		}

		// Materials
		if (mMaterials.Keys.Count > 0)
		{
			F3DXChunk dir_materials = new F3DXChunk("materials");
			foreach (F3DXChunk node_material in mMaterials.Values)
			{
				dir_materials.addNode(node_material);
			}
			// Each insertion at index 0 pushes earlier sections back, so the last section inserted
			// ends up first.
			rootChunk.addNodeAt(dir_materials, 0);
		}

		// Maps
		if(mMaps.Values.Count > 0)
		{
			F3DXChunk node_maps = new F3DXChunk("maps");
			foreach (F3DXChunk node_map in mMaps.Values)
			{
				node_maps.addNode(node_map);
			}
			rootChunk.addNodeAt(node_maps, 0);
		}

		// splines
		if (mSplines.Count > 0)
		{
			F3DXChunk node_splines = new F3DXChunk("splines");
			foreach (F3DXChunk node_spline in mSplines)
			{
				node_splines.addNode(node_spline);
			}
			rootChunk.addNodeAt(node_splines, 0);
		}

		// surfaces
		if (mSurfaces.Values.Count > 0)
		{
			F3DXChunk node_surfaces = new F3DXChunk("surfaces");
			foreach (F3DXChunk node_surface in mSurfaces.Values)
			{
				node_surfaces.addNode(node_surface);
			}
			rootChunk.addNodeAt(node_surfaces, 0);
		}

		// modifiers
		if (mModifiers.Values.Count > 0)
		{
			F3DXChunk node_modifiers = new F3DXChunk("modifiers");
			foreach (F3DXChunk node_mod in mModifiers.Values)
			{
				node_modifiers.addNode(node_mod);
			}
			rootChunk.addNodeAt(node_modifiers, 0);
		}

		// animations
		if(mAnimations.Values.Count > 0)
		{
			F3DXChunk node_animations = new F3DXChunk("animations");
			foreach (F3DXChunk node_anim in mAnimations.Values)
			{
				node_animations.addNode(node_anim);
			}
			// Animations are appended rather than inserted, so they always follow the nodes
			// section.
			rootChunk.addNode(node_animations);
		}

		rootChunk.write(fileStream, 0);
		fileStream.Flush();

		fileStream.Close();
	}

	/// <summary>
	/// Returns false and writes nothing in animation-only mode or outside a perspective view.
	/// Otherwise it wraps the camera in F3DCameraData, registers it with the viewport if the
	/// viewport has none, makes it the active camera, and writes its GameObject as a node.
	/// </summary>
	private bool writeViewport(GameObject camera)
	{
		if (mSettings.isOnlyAnimations) return false;
		if (!mViewport.isPerspView()) return false;
		F3DCameraData cameraData = new F3DCameraData();
		cameraData.initialize(camera);

		if (mViewport.getCamera() == null) 
		{
			mViewport.setCamera(cameraData);
		}
		mActiveCamera = cameraData;

		writeObject(cameraData.camera.gameObject);
		return true;
	}

	/// <summary>
	/// Builds the skin modifier chunk once per modifier and returns its index, including on repeat
	/// calls. While it runs, every object name in mObjects is prefixed with its index, for example
	/// "3_Hips", so bone lookups by name resolve to mObjects indices. The names are restored at the
	/// end. Vertex weights go to per-material surface files of 8 floats per vertex.
	/// </summary>
	private int writeSkin(F3DNode node, F3DModifier skin)
	{
		if (!mModifiers.ContainsKey(skin))
		{
			skin.weightAllVertices = true;
			List<GameObject> nodesList = mObjects;
			List<F3DNode> nodes = new List<F3DNode>();
			for (int i = 0; i < nodesList.Count; i++)
			{
				nodesList[i].name = i.ToString() + "_" + nodesList[i].name;
				F3DNode np = nodesList[i].GetComponent<F3DNode>();
				np.nodeName = nodesList[i].name;
				nodes.Add(np);
			}

            // Read before the Add, so it equals the index the modifier gets among the keys.
            // Example: two modifiers already registered gives id 2.
            int modifierID = mModifiers.Values.Count;
            int modifierTarget = mObjects.IndexOf(node.gameObject);
            F3DXChunk dir_skin = new F3DXChunk("modifier");
            mModifiers.Add(skin, dir_skin);
            dir_skin.addAtribute("id", modifierID.ToString());
            dir_skin.addAtribute("type", "skin");
            dir_skin.addAtribute("target", modifierTarget.ToString());
            dir_skin.addAtribute("bonesPerVertex", TOTAL_BONES.ToString());

			F3DMeshData meshNode = node.mesh;
			int numBones = skin.GetNumberBones();
            string bones = string.Empty;
            for (int j = 0; j < numBones; j++)
            {
                // Produces a comma-terminated list such as "4,7,". A bone name with no match
                // yields 0, the same as the first object.
                bones += getBoneIndex(nodes, skin.GetBoneName(j, 0)) + ",";
            }
            dir_skin.addAtribute("bones", bones);

	        List<F3DMeshData> meshes = getInstances(node);

			// Stays at 1 unless the node's material is a Multimaterial. getInstances returns only
			// the node's own mesh, so the result is that mesh's maxMatCount, for example 3, and
			// one surface is made per material slot.
			int maxMatCount = 1;
			foreach (F3DMeshData mesh in meshes)
			{
				if (getMatRef(meshNode.gameObject).type == F3DMaterialType.Multimaterial && meshNode.maxMatCount > maxMatCount)
				{
					maxMatCount = mesh.maxMatCount;
				}
			}

            string inputs = "SKIN_WEIGHTS,SKIN_INDICES";
            string formats = "float" + TOTAL_BONES + ",float" + TOTAL_BONES;
            
			List<F3DSurface> surfacesNodes = new List<F3DSurface>();
			for (int i = 0; i < maxMatCount; i++) 
			{
				surfacesNodes.Add(new F3DSurface(node, i, ref mSurfaceID, mTempDirPath));
			}

            // The face's material id selects the surface and must be below maxMatCount. Vertices
            // are written c, b, a to match the 2,1,0 order of writeSurface. Each vertex gets 4
            // weights, then 4 bone ids stored as floats.
            for (int i = 0; i < meshNode.numFaces; i++)
            {
                F3DSurface face = meshNode.getFace(i);
                int faceID = meshNode.getFaceMatID(i);
                BinaryWriter output_file = surfacesNodes[faceID].vertex;
                List<wtable> a = getVertexList(skin, face.pos.x);
                List<wtable> b = getVertexList(skin, face.pos.y);
                List<wtable> c = getVertexList(skin, face.pos.z);
                for (int j = 0; j < TOTAL_BONES; j++)
                {
                    writeFloat(output_file, c[j].weight);
                }
                for (int j = 0; j < TOTAL_BONES; j++)
                {
                    writeFloat(output_file, c[j].id);
                }
                for (int j = 0; j < TOTAL_BONES; j++)
                {
                    writeFloat(output_file, b[j].weight);
                }
                for (int j = 0; j < TOTAL_BONES; j++)
                {
                    writeFloat(output_file, b[j].id);
                }
                for (int j = 0; j < TOTAL_BONES; j++)
                {
                    writeFloat(output_file, a[j].weight);
                }
                for (int j = 0; j < TOTAL_BONES; j++)
                {
                    writeFloat(output_file, a[j].id);
                }
            }
            foreach (F3DSurface surface in surfacesNodes)
            {
				// Surfaces that received no bytes are closed but not registered, so they get no
				// surface chunk.
				if (surface.vertex.BaseStream.Length > 0)
				{
					F3DXChunk dir_surface = new F3DXChunk("surface");
					mSurfaces.Add(surface, dir_surface);
					// Right after the Add, this index is the surface count minus one.
					dir_surface.addAtribute("id", surfaceIndexInDictionary(mSurfaces, surface).ToString());
					dir_surface.addAtribute("name", surface.filename);
					dir_surface.addAtribute("sizePerVertex", surface.sizePerVertex.ToString());
					dir_surface.addAtribute("inputs", inputs);
					dir_surface.addAtribute("formats", formats);
					dir_surface.addAtribute("source", surface.filename);		
				}
				surface.close();
            }
			string surfs = string.Empty;
			foreach (F3DSurface currentSurface in surfacesNodes)
			{
				if (currentSurface.vertex != null)
				{
					// A surface that was never registered yields -1 here.
					surfs += surfaceIndexInDictionary(mSurfaces, currentSurface) + ",";
				}
			}
			dir_skin.addAtribute("surfaces", surfs);
			for (int i = 0; i < nodesList.Count; i++)
			{
				string s = nodesList[i].name;
				// Strips everything up to the first underscore. "3_Left_Arm" becomes "Left_Arm",
				// so names that already contain underscores survive intact.
				s = s.Remove(0, s.IndexOf("_") + 1);
				nodesList[i].name = s;
				nodesList[i].GetComponent<F3DNode>().nodeName = s;
			}
		}
		
		return modifierIndexInDictionary(mModifiers, skin);
	}

	/// <summary>
	/// Writes one node chunk and, recursively, its children. Ids are given in pre-order: a root
	/// gets 0, its first child 1, that child's child 2, and the root's second child 3. Every
	/// descendant must carry an F3DNode, because the component is read without a null check.
	/// </summary>
	private F3DXChunk writeObject(GameObject nodeObject)
	{
		string node_type = "pivot";

		F3DNode node = nodeObject.GetComponent<F3DNode>();

		switch (node.superClass)
		{
			case F3DNodeSuperClass.Targetobject: node_type = "pivot"; break;
			case F3DNodeSuperClass.Helper: node_type = "helper"; break;
			case F3DNodeSuperClass.Camera: node_type = "camera"; break;
			case F3DNodeSuperClass.Light: node_type = "light"; break;
			case F3DNodeSuperClass.Shape: node_type = "shape"; break;
			case F3DNodeSuperClass.GeometryClass: node_type = "mesh"; break;
			default: break;
		}

		// Animation-only mode exports every node as a joint. The hidden check that follows runs
		// after this, so a hidden node still becomes a pivot.
		if(mSettings.isOnlyAnimations) node_type = "joint";

		if(!mSettings.isExportInvisible && node.isHiddenInVpt) 
		{
			// Hidden nodes stay in the tree as pivots, so their transforms and children keep the
			// hierarchy intact.
			node_type = "pivot";
		}

		F3DXChunk resultChunk = new F3DXChunk("node");
		resultChunk.addAtribute("id", mNodeID.ToString());
		mNodeID++;
		resultChunk.addAtribute("name", node.nodeName);
		resultChunk.addAtribute("type", node_type);

		// The visible attribute appears only when invisible nodes are exported. It reflects the
		// hidden flag only when isExportInvisibleAsHidden is set; otherwise it is always "true".
		if (mSettings.isExportInvisible)
		{
			if (mSettings.isExportInvisibleAsHidden)
			{
				resultChunk.addAtribute("visible", node.isHiddenInVpt == true ? "false" : "true");
			}
			else
			{
				resultChunk.addAtribute("visible", "true");
			}
		}

		if (!mSettings.isOnlyAnimations)
		{
			if (node_type == "mesh")
			{
				writeMesh(node.gameObject, resultChunk);
			}
			else if (node_type == "light")
			{
				writeLight(node.gameObject, resultChunk);
			}
			else if (node_type == "camera")
			{
				writeCamera(node.gameObject, resultChunk);
			}
			else if (node_type == "helper")
			{
				writeHelper(node.gameObject, resultChunk);
			}
			else if (node_type == "shape")
			{
				writeShape(node.gameObject, resultChunk);
			}
		}

		// Written for every node type, including joints and hidden pivots.
		resultChunk.addAtribute("transform", writeMatrix3D(nodeObject.transform, node));

		if (mSettings.isExportAnimations)
		{
			int index = writeAnimation(node.gameObject, resultChunk);
			// writeAnimation returns -1 for nodes that are not animated, and such nodes get no
			// animation attribute.
			if (index != -1) resultChunk.addAtribute("animation", index.ToString());
		}

		for (int i = 0; i < nodeObject.transform.childCount; i++)
		{
			GameObject child = nodeObject.transform.GetChild(i).gameObject;
			if (child != null)
			{
				resultChunk.addNode(writeObject(child));
			}
		}
		// Only parentless objects are collected in mChunks; children live inside their parent's
		// chunk.
		if (nodeObject.transform.parent == null) mChunks.Add(resultChunk);

		return resultChunk;
	}
	
	
	/// <summary>
	/// Extends the vertex layout for optional channels. Example with UV0 and COLOR0: inputs
	/// "POSITION,NORMAL,UV0,COLOR0", formats "float3,float3,float2,float3", size 6+2+3 = 11 floats.
	/// writeVertice chooses channels by the surface's arrays being non-null, so those must agree
	/// with these mesh flags.
	/// </summary>
	private void calculateFormat(F3DMeshData nodeMesh, ref string formats, ref string inputs, ref int size)
	{
		if (nodeMesh.useUV0 == true) { formats += ",float2"; inputs += ",UV0"; size += 2; }
		if (nodeMesh.useUV1 == true) { formats += ",float2"; inputs += ",UV1"; size += 2; }
		if (nodeMesh.useUV2 == true) { formats += ",float2"; inputs += ",UV2"; size += 2; }
		if (nodeMesh.useUV3 == true) { formats += ",float2"; inputs += ",UV3"; size += 2; }
		if (nodeMesh.useColor0 == true) { formats += ",float3"; inputs += ",COLOR0"; size += 3; }
	}

	/// <summary>
	/// Writes each mesh's vertex data only once. The first time a mesh is seen, it creates one
	/// surface per material slot, streams each face into the surface of its material id, registers
	/// the non-empty surfaces, and caches the list for every instance. Later nodes sharing the mesh
	/// reuse the cached list. Each surface then adds a surface id and a material id,
	/// comma-terminated, to the node chunk.
	/// </summary>
	private void writeMesh(GameObject nodeObject, F3DXChunk chunk)
	{
		F3DNode node = nodeObject.GetComponent<F3DNode>();
		node.updateParentInfo(ref mSurfaceID, mTempDirPath + "/");
		F3DMeshData mesh = node.mesh;
		List<F3DMeshData> meshes = getInstances(node);
		int maxMatCount = mesh.maxMatCount;
		
		List<F3DSurface> surfacesNodes = new List<F3DSurface>();

		if (!mInstances.ContainsKey(mesh))
		{
			// if parentMesh does not have an existing surface, deal with it
			F3DMeshData parentMesh = mesh;
			string inputs = "POSITION,NORMAL";
			string formats = "float3,float3";
			int size = 6;
			calculateFormat(parentMesh, ref formats, ref inputs, ref size);

			for (int i = 0; i < maxMatCount; i++)
			{
				surfacesNodes.Add(new F3DSurface(node, i, ref mSurfaceID, mTempDirPath));
			}

			// Write the vertices for each surface
			for (int i = 0; i < parentMesh.numFaces; i++)
			{
				F3DSurface face = parentMesh.getFace(i);
				// Faces returned as null are skipped, so they add no data.
				if (face != null)
				{
					int faceID = parentMesh.getFaceMatID(i);
					// The face's material id indexes the list directly and must be below
					// maxMatCount.
					F3DSurface surfaceNode = surfacesNodes[faceID];
					BinaryWriter outfile = surfaceNode.vertex;
					writeSurface(outfile, face);
				}

			}

			foreach (F3DSurface surface in surfacesNodes)
			{
				if (surface.vertex.BaseStream.Length > 0)
				{
					F3DXChunk dir_surface = new F3DXChunk("surface");
					mSurfaces.Add(surface, dir_surface);
					dir_surface.addAtribute("id", surfaceIndexInDictionary(mSurfaces, surface).ToString());
					// The source attribute here drops the extension, unlike writeSkin, which
					// writes the full filename.
					string fileName = Path.GetFileNameWithoutExtension(surface.filename);
					dir_surface.addAtribute("source", fileName);
					dir_surface.addAtribute("sizePerVertex", size.ToString());
					dir_surface.addAtribute("inputs", inputs);
					dir_surface.addAtribute("formats", formats);
				}
				surface.close();
			}
			// generating instance surfaces
			foreach (F3DMeshData meshItem in meshes)
			{
				mInstances.Add(meshItem, surfacesNodes);
			}
		}
		else
		{
			surfacesNodes = mInstances[mesh];
		}

		string surfs = string.Empty;
		string mtrs = string.Empty;
		foreach (F3DSurface currentSurface in surfacesNodes)
		{
			// Standard materials take their diffuse color from the referenced material's color
			// before being exported.
			F3DMaterialData material = node.matList[currentSurface.matID];
			if (material.type == F3DMaterialType.Standard)
			{
				material.diffuseColor = material.matRef.color;
			}
			surfs += surfaceIndexInDictionary(mSurfaces, currentSurface) + ",";
			mtrs += writeMaterial(material, material, node) + ",";
		}
		chunk.addAtribute("surfaces", surfs);
		chunk.addAtribute("materials", mtrs);

		writeBounds(node, chunk, mesh);
	}
	
	/// <summary>
	/// Reverses the vertex order of each triangle. writeVertice swaps y and z, which mirrors the
	/// geometry, and the reversed order compensates so faces keep their facing.
	/// </summary>
	private void writeSurface(BinaryWriter writer, F3DSurface surface)
	{
		for (int vertNum = 2; vertNum >= 0; vertNum--)
		{
			writeVertice(writer, surface, vertNum);
		}
	}

	/// <summary>
	/// Each vertex is written as 32-bit floats through BinaryWriter: position and normal with y and
	/// z swapped, then each present UV set flipped to 1 minus the value, then RGB color with alpha
	/// dropped. Example: a UV of (0.25, 0.8) is written as (0.75, 0.2).
	/// </summary>
	private void writeVertice(BinaryWriter fileStream, F3DSurface surface, int verticeIndex)
	{
		// write position
		Vector3 point = surface.vertices[verticeIndex];
		writeFloat(fileStream, point.x);
		writeFloat(fileStream, point.z);
		writeFloat(fileStream, point.y);

		// Write normals
		Vector3 normal = surface.normals[verticeIndex];
		writeFloat(fileStream, normal.x);
		writeFloat(fileStream, normal.z);
		writeFloat(fileStream, normal.y);

		// Write any possible UVs
		if (surface.uv0 != null)
		{
			Vector2 uv0 = surface.uv0[verticeIndex];
			writeFloat(fileStream, 1.0f - uv0.x);
			writeFloat(fileStream, 1.0f - uv0.y);
		}

		if (surface.uv1 != null)
		{
			Vector2 uv1 = surface.uv1[verticeIndex];
			writeFloat(fileStream, 1.0f - uv1.x);
			writeFloat(fileStream, 1.0f - uv1.y);
		}

		if (surface.uv2 != null)
		{
			Vector2 uv2 = surface.uv2[verticeIndex];
			writeFloat(fileStream, 1.0f - uv2.x);
			writeFloat(fileStream, 1.0f - uv2.y);
		}

		if (surface.uv3 != null)
		{
			Vector2 uv3 = surface.uv3[verticeIndex];
			writeFloat(fileStream, 1.0f - uv3.x);
			writeFloat(fileStream, 1.0f - uv3.y);
		}

		if (surface.colors0 != null)
		{
			Color colors0 = surface.colors0[verticeIndex];
			writeFloat(fileStream, colors0.r);
			writeFloat(fileStream, colors0.g);
			writeFloat(fileStream, colors0.b);
		}
	}

	/// <summary>
	/// Uses the mesh's local-space bounds with y and z swapped like the vertices. Radius is the
	/// full diagonal length: a box from (0,0,0) to (2,2,1) gives 3.
	/// </summary>
	private void writeBounds(F3DNode node, F3DXChunk chunk, F3DMeshData mesh)
	{
		Bounds bbox = mesh.mesh.bounds;
		string min = bbox.min.x.ToString()+ "," + bbox.min.z.ToString() + "," + bbox.min.y.ToString();
		string max = bbox.max.x.ToString() + "," + bbox.max.z.ToString() + "," + bbox.max.y.ToString();
		string center = bbox.center.x.ToString() + "," + bbox.center.z.ToString() + "," + bbox.center.y.ToString();

		chunk.addAtribute("min", min);
		chunk.addAtribute("max", max);
		chunk.addAtribute("center", center);
		chunk.addAtribute("radius", Vector3.Distance(bbox.min, bbox.max).ToString());
	}

	/// <summary>
	/// Only SkyLight maps to "ambient". TargetObject gets an empty class and no further attributes.
	/// The listed node types map to "directional", and anything else stays "point". Ambient lights
	/// write only color and multiplier. The attenuation values come from bool and float ToString,
	/// so flags appear as "True" or "False".
	/// </summary>
	private void writeLight(GameObject nodeObject, F3DXChunk chunk)
	{
		string type = "point";
		F3DNode node = nodeObject.GetComponent<F3DNode>();
		if(node.nodeClass == F3DNodeClass.SkyLight) 
		{
			type = "ambient";
		}
		else if(node.nodeClass == F3DNodeClass.TargetObject) 
		{
			type = string.Empty;
		}
		else if(node.type == F3DNodeType.Omni) 
		{
			type = "directional";
		}
		else if(node.type == F3DNodeType.FreeSpot) 
		{
			type = "directional";
		}
		else if(node.type == F3DNodeType.TargetDirect) 
		{
			type = "directional";
		}
		else if(node.type == F3DNodeType.FreeDirect) 
		{
			type = "directional";
		}
		else if(node.type == F3DNodeType.TargetPoint) 
		{
			type = "directional";
		}
		chunk.addAtribute("class", type);
		chunk.addAtribute("enabled", node.nodeEnabled ? "true" : "false");
		if(type != string.Empty)
		{
			chunk.addAtribute("color", writeXColor(node.rgb));
			chunk.addAtribute("multiplier", node.multiplier.ToString());
			if(type != "ambient")
			{
				chunk.addAtribute("useNearAtten", node.useNearAtten.ToString());
				chunk.addAtribute("nearAttenStart", node.nearAttenStart.ToString());
				chunk.addAtribute("nearAttenEnd", node.nearAttenEnd.ToString());
				chunk.addAtribute("useFarAtten", node.useFarAtten.ToString());
				chunk.addAtribute("farAttenStart", node.farAttenStart.ToString());
				chunk.addAtribute("farAttenEnd", node.farAttenEnd.ToString());
			}
		}
	}

	/// <summary>
	/// The class is the lower-cased node class name. When clipManually is set, fixed clip planes of
	/// 0.1 and 10000 are written instead of the node's values. The first camera written while no
	/// camera is active becomes the active one.
	/// </summary>
	private void writeCamera(GameObject nodeObject, F3DXChunk chunk)
	{
		F3DNode node = nodeObject.GetComponent<F3DNode>();
		chunk.addAtribute("class", node.nodeClass.ToString().ToLower());
		chunk.addAtribute("fov", node.fov.ToString());
		chunk.addAtribute("nearclip", (node.clipManually != false ? 0.1f : node.nearclip).ToString());
		chunk.addAtribute("farclip", (node.clipManually != false ? 10000f : node.farclip).ToString());
		if (mActiveCamera == null || mActiveCamera == (object)node)
		{
			chunk.addAtribute("active", "true");
			mActiveCamera = node;
		}
		else
		{
			chunk.addAtribute("active", "false");
		}
	}

	private void writeHelper(GameObject nodeObject, F3DXChunk chunk)
	{
		F3DNode node = nodeObject.GetComponent<F3DNode>();
		chunk.addAtribute("class", node.nodeClass.ToString().ToLower());
	}

	/// <summary>
	/// One spline chunk is written per spline index, and the returned ids are listed
	/// comma-terminated. numSplines returns 0, so the splines attribute is empty.
	/// </summary>
	private void writeShape(GameObject nodeObject, F3DXChunk chunk)
	{
		F3DNode node = nodeObject.GetComponent<F3DNode>();
		F3DMeshData meshNode = node.mesh;
		convertToSplineShape(meshNode);
		string splineList = string.Empty;
		// Shape, so we use Splines. Splines are stored per node, so there is not a per-surface value
		// Mesh, so we use surfaces. Surfaces are split upon materials in a mesh

		int numSplines = this.numSplines(meshNode);
		for (int i = 0; i < numSplines; i++)
		{
			splineList += this.writeSpline(node, i) + ",";
		}
		chunk.addAtribute("color", writeXColor(node.wireColor));
		chunk.addAtribute("splines", splineList);
	}

	/// <summary>
	/// Returns -1 for nodes that are not animated. Otherwise it creates "&lt;n&gt;.animation",
	/// where n is the animation count before insertion, so the first file is "0.animation". It
	/// samples frames from start to end inclusive, writing 12 floats per frame. When the object has
	/// no Animation component, the file stays empty but the index is still returned. The first
	/// state's clip is driven, so at least one state must exist.
	/// </summary>
	private int writeAnimation(GameObject nodeObject, F3DXChunk chunk)
	{
		F3DNode node = nodeObject.GetComponent<F3DNode>();
		if (!node.isAnimated)
		{
			return -1;
		}
		int numAnimations = mAnimations.Count;
		string animationPath = mTempDirPath + "/" + numAnimations.ToString() + ".animation";
		
		F3DXChunk currentXChunk = new F3DXChunk("animation");
		if (!mAnimations.ContainsKey(nodeObject))
		{
			mAnimations.Add(nodeObject, currentXChunk);
		}
		
		List<F3DXChunk> chunkList = chunkListFromGameObjectDictionary(mAnimations);
		int index = chunkList.IndexOf(currentXChunk);
		
		currentXChunk.addAtribute("id", index.ToString());
		currentXChunk.addAtribute("source", Path.GetFileNameWithoutExtension(animationPath));
		currentXChunk.addAtribute("format", "float3x4");
		
		BinaryWriter output_file = createDataFile(animationPath);
		
		Animation animationClip = node.GetComponentInChildren<Animation>();
		if (animationClip != null)
		{
			List<string> allStates = new List<string>();
			foreach (AnimationState state in animationClip)
			{
				allStates.Add(state.name);
			}
			
			for (int frame = mSettings.startAnimationFrame; frame <= mSettings.endAnimationFrame; frame++)
			{
				// Maps a frame to a time of |1 - frame|, and a result of exactly 1 becomes 0.99.
				// Example: frame 0 gives 0.99 and frame 3 gives 2.
				float currentTime = Mathf.Abs(1 - frame);
				currentTime = currentTime == 1.0f ? 0.99f : currentTime;
				animationClip[allStates[0]].time = currentTime;
				writeTransform(nodeObject, node, output_file);
			}
		}

		output_file.Flush();
		output_file.Close();
		return index;
	}

	/// <summary>
	/// Writes 12 floats, the first three columns of rows 0, 2, 1 and 3 in that order, taken from
	/// the world matrix. This matches the "float3x4" format declared in writeAnimation.
	/// </summary>
	private void writeTransform(GameObject transformObject, F3DNode node, BinaryWriter stream)
	{
		Matrix4x4 matrix = transformObject.transform.localToWorldMatrix;

		writeFloat(stream, matrix.m00);
		writeFloat(stream, matrix.m01);
		writeFloat(stream, matrix.m02);
		writeFloat(stream, matrix.m20);
		writeFloat(stream, matrix.m21);
		writeFloat(stream, matrix.m22);
		writeFloat(stream, matrix.m10);
		writeFloat(stream, matrix.m11);
		writeFloat(stream, matrix.m12);
		writeFloat(stream, matrix.m30);
		writeFloat(stream, matrix.m31);
		writeFloat(stream, matrix.m32);
	}

	/// <summary>
	/// Flushes after every value, so data reaches the stream immediately at the cost of one flush
	/// per float.
	/// </summary>
	private void writeFloat(BinaryWriter stream, float value)
	{
		stream.Write(value);
		stream.Flush();
	}

	/// <summary>
	/// Produces 12 comma-separated numbers: the world-space right, up and forward axes followed by
	/// the local position, without the y/z swap used for geometry.
	/// </summary>
	private string writeMatrix3D(Transform transform, F3DNode node)
	{
		string outputString = vectorToString(transform.right) + ","
			+ vectorToString(transform.up) + ","
			+ vectorToString(transform.forward) + ","
			+ vectorToString(transform.localPosition);

		return outputString;
	}

	private string vectorToString(Vector3 vector)
	{
		return string.Format("{0},{1},{2}", vector.x, vector.y, vector.z);
	}

	/// <summary>
	/// Converts knots into the node's local space with the inverse world matrix. The spline counts
	/// as closed when its segment count equals its knot count. The stream holds 9 numbers per knot
	/// (point, in vector, out vector, each with y and z swapped) and ends with a comma. The id is
	/// the spline's index in mSplines.
	/// </summary>
	private string writeSpline(F3DNode node, int index)
	{
		int knotCount = numKnots(node, index);
		bool isClosed = numSegments(node, index) == knotCount;

		Matrix4x4 mtr = node.gameObject.transform.localToWorldMatrix.inverse;

		F3DXChunk currentSpline = new F3DXChunk("spline");
		mSplines.Add(currentSpline);
		currentSpline.addAtribute("id", (mSplines.Count - 1).ToString());
		currentSpline.addAtribute("closed", isClosed ? "true" : "false");

		string stream = string.Empty;

		for (int i = 0; i < knotCount; i++)
		{
			Vector3 p1 = mtr.MultiplyPoint(getKnotPoint(node, index, i));
			Vector3 p2 = mtr.MultiplyPoint(getInVec(node, index, i));
			Vector3 p3 = mtr.MultiplyPoint(getOutVec(node, index, i));
			// write point
			stream += p1.x + ",";
			stream += p1.z + ",";
			stream += p1.y + ",";
			// write inVec
			stream += p2.x + ",";
			stream += p2.z + ",";
			stream += p2.y + ",";
			// write outVec
			stream += p3.x + ",";
			stream += p3.z + ",";
			stream += p3.y + ",";
		}

		currentSpline.addAtribute("stream", stream);

		return (mSplines.Count - 1).ToString();
	}

	/// <summary>
	/// Scales 0–1 channels to 0–255 without rounding, so a red of 0.5 is written as "127.5".
	/// </summary>
	private string writeXColor(Color color)
	{
		string colorStr = (color.r * 255).ToString() + ",";
		colorStr += (color.g * 255).ToString() + ",";
		colorStr += (color.b * 255).ToString();

		return colorStr;
	}

	/// <summary>
	/// Registers a material chunk once and returns its index. A Shell or Blend material that is
	/// already registered is copied, so it gets a separate entry. A Standard material is replaced
	/// by a copy before registration, so the cached key is that copy, not the argument. Fractional
	/// amounts are written as percentages, for example an opacity of 0.5 becomes "50".
	/// </summary>
	private int writeMaterial(F3DMaterialData material, F3DMaterialData source, F3DNode node)
	{
		F3DMaterialData actualMat = material;
		if (mMaterials.ContainsKey(material))
		{
			if (material.type == F3DMaterialType.Shell)
			{
				actualMat = new F3DMaterialData(material);
			}	     	
			else if (material.type == F3DMaterialType.Blend)
			{
				actualMat = new F3DMaterialData(material);
			}
		}
		
		if (!mMaterials.ContainsKey(actualMat))
		{
			F3DMaterialData bakedMaterial = null;
			// For Shell sources whose baked material is Standard, that baked material's diffuse
			// map becomes the lightmap below.
			if (source.type == F3DMaterialType.Shell)
			{
				if (source.bakedMaterial.type == F3DMaterialType.Standard) 
				{
					bakedMaterial = source.bakedMaterial;
				}
				else if (source.type == F3DMaterialType.Blend && source.mat2.type == F3DMaterialType.Standard) 
				{
					bakedMaterial = source.mat2;
				}
			}
			if (actualMat.type == F3DMaterialType.Standard)
			{
				actualMat = new F3DMaterialData(material);
				actualMat.matName = material.matName;
				actualMat.diffuseColor = material.diffuseColor;
			}
			
			F3DXChunk materialChunk = new F3DXChunk("material");
			mMaterials.Add(actualMat, materialChunk);
			materialChunk.addAtribute("id", materialIndexInDictionary(mMaterials, actualMat).ToString());
			materialChunk.addAtribute("name", actualMat.matName);
			materialChunk.addAtribute("twosided", actualMat.twoSided ? "true" : "false");
			materialChunk.addAtribute("opacity", (actualMat.opacity * 100f).ToString());
			
			F3DXChunk selfIllumination = new F3DXChunk("selfIllumination");
			// Self-illumination priority: an enabled map, then a color, then a positive amount.
			// When none applies, no selfIllumination element is added.
			if (actualMat.selfIllumMapEnable && actualMat.selfIllumMap != null)
			{
				selfIllumination.addAtribute("map", writeMap(actualMat.selfIllumMap, node));
				selfIllumination.addAtribute("level", (actualMat.selfIllumMapAmount * 100.0).ToString());
				materialChunk.addNode(selfIllumination);
			}
			else if (actualMat.useSelfIllumColor)
			{
				selfIllumination.addAtribute("color", writeXColor(actualMat.selfIllumColor));
				materialChunk.addNode(selfIllumination);
			}
			else if (actualMat.selfIllumAmount > 0)
			{
				selfIllumination.addAtribute("level", (actualMat.selfIllumAmount * 100.0).ToString());
				materialChunk.addNode(selfIllumination);
			}
			
			F3DXChunk diffuse = new F3DXChunk("diffuse");
			diffuse.addAtribute("color", writeXColor(actualMat.diffuseColor));
			
			if (actualMat.diffuseMapEnable && actualMat.diffuseMap != null)
			{
				diffuse.addAtribute("map", writeMap(actualMat.diffuseMap, node));
				diffuse.addAtribute("level", (actualMat.diffuseMapAmount * 100.0).ToString());
			}
			materialChunk.addNode(diffuse);
			
			F3DXChunk specular = new F3DXChunk("specular");
			// Specular uses the level map first, then the specular map, and otherwise falls back
			// to color and level. Glossiness is always written.
			if (actualMat.specularLevelMapEnable && actualMat.specularLevelMap != null)
			{
				specular.addAtribute("map", writeMap(actualMat.specularLevelMap, node));
				specular.addAtribute("level", (actualMat.specularLevelMapAmount * 100.0).ToString());
			}
			else if (actualMat.specularMapEnable && actualMat.specularMap != null)
			{
				specular.addAtribute("map", writeMap(actualMat.specularMap, node));
				specular.addAtribute("level", (actualMat.specularMapAmount * 100.0).ToString());
			}
			else
			{
				specular.addAtribute("color", writeXColor(actualMat.specularColor));
				specular.addAtribute("level", (actualMat.specularLevel * 100.0).ToString());
			}
			specular.addAtribute("glossiness", (actualMat.glossiness * 100.0f).ToString());
			materialChunk.addNode(specular);
			
			if (actualMat.opacityMapEnable && actualMat.opacityMap != null)
			{
				F3DXChunk opacity = new F3DXChunk("opacity");
				opacity.addAtribute("map", writeMap(actualMat.opacityMap, node));
				opacity.addAtribute("level", (actualMat.opacityMapAmount * 100.0).ToString());
				// A bitmap opacity map with monoOutput equal to 1 is flagged as a mask.
				if (actualMat.opacityMap.type == F3DTextureMapType.Bitmap && actualMat.opacityMap.monoOutput == 1)
				{
					opacity.addAtribute("mask", "true");
				}
				materialChunk.addNode(opacity);
			}
			
			if (actualMat.bumpMapEnable && actualMat.bumpMap != null)
			{
				F3DXChunk bump = new F3DXChunk("bump");
				bump.addAtribute("map", writeMap(actualMat.bumpMap, node));
				bump.addAtribute("level", (actualMat.bumpMapAmount * 100.0).ToString());
				materialChunk.addNode(bump);
			}
			
			if (actualMat.reflectionMapEnable && actualMat.reflectionMap != null)
			{
				F3DXChunk reflection = new F3DXChunk("reflection");
				reflection.addAtribute("map", writeMap(actualMat.reflectionMap, node));
				reflection.addAtribute("level", (actualMat.reflectionMapAmount * 100.0).ToString());
				materialChunk.addNode(reflection);
			}
			
			if (actualMat.refractionMapEnable && actualMat.refractionMap != null)
			{
				F3DXChunk refraction = new F3DXChunk("refraction");
				refraction.addAtribute("map", writeMap(actualMat.refractionMap, node));
				refraction.addAtribute("level", (actualMat.refractionMapAmount * 100.0).ToString());
				refraction.addAtribute("ior", actualMat.ior.ToString());
				materialChunk.addNode(refraction);
			}
			
			if (actualMat.displacementMapEnable && actualMat.displacementMap != null)
			{
				F3DXChunk displacement = new F3DXChunk("displacement");
				displacement.addAtribute("map", writeMap(actualMat.displacementMap, node));
				displacement.addAtribute("level", (actualMat.displacementMapAmount * 100.0).ToString());
				materialChunk.addNode(displacement);
			}

			F3DXChunk lightmap = new F3DXChunk("lightmap");
			
			// Lightmap priority: the baked material, then the ambient map, then the filter map.
			if(bakedMaterial != null)
			{
				lightmap.addAtribute("map", writeMap(bakedMaterial.diffuseMap, node));
				lightmap.addAtribute("level", (bakedMaterial.diffuseMapAmount * 100.0).ToString());
				materialChunk.addNode(lightmap);
			}
			else if (actualMat.ambientMapEnable && actualMat.ambientMap != null)
			{
				lightmap.addAtribute("map", writeMap(actualMat.ambientMap, node));
				lightmap.addAtribute("level", (actualMat.ambientMapAmount * 100.0).ToString());
				materialChunk.addNode(lightmap);
			}
			else if (actualMat.filterMapEnable && actualMat.filterMap != null)
			{
				lightmap.addAtribute("map", writeMap(actualMat.filterMap, node));
				lightmap.addAtribute("level", (actualMat.filterMapAmount * 100.0).ToString());
				materialChunk.addNode(lightmap);
			}
		}
		
		return materialIndexInDictionary(mMaterials, actualMat);
	}

	/// <summary>
	/// Registers a texture map once, keyed by the map passed in, and returns its id as a string. A
	/// NormalBump map is exported using its inner normal map but cached under the outer one.
	/// Registration happens before the attributes are filled, so the id is the count minus one.
	/// </summary>
	private string writeMap(F3DTextureMapData mapSource, F3DNode node)
	{
		F3DTextureMapData map = mapSource;
		if (map.type == F3DTextureMapType.NormalBump)
		{
			map = map.normalMap;
		}
		if (!mMaps.ContainsKey(mapSource))
		{
			Texture bitmap = null;
			
			F3DXChunk mapNode = new F3DXChunk("map");
			mMaps.Add(mapSource, mapNode);
			int mapID = textureMapIndexInDictionary(mMaps, mapSource);
			mapNode.addAtribute("id", mapID.ToString());
			
			
			if (map.type == F3DTextureMapType.Bitmap)
			{
				F3DTextureCoords current_mapping = map.coords;
				F3DXChunk paramNode = new F3DXChunk("uOffset");
				mapNode.addNode(paramNode);
				
				paramNode.addAtribute("value", current_mapping.uOffset.ToString());
				if (current_mapping.uOffsetAnimated)
				{
					paramNode.addAtribute("animation", writeParamAnimation(map, node));
				}
				paramNode = new F3DXChunk("vOffset");
				mapNode.addNode(paramNode);
				
				paramNode.addAtribute("value", current_mapping.vOffset.ToString());
				if (current_mapping.vOffsetAnimated)
				{
					paramNode.addAtribute("animation", writeParamAnimation(map, node));
				}
				
				paramNode = new F3DXChunk("uRepeat");
				mapNode.addNode(paramNode);
				
				paramNode.addAtribute("value", current_mapping.uTiling.ToString());
				if (current_mapping.uTilingAnimated)
				{
					paramNode.addAtribute("animation", writeParamAnimation(mapSource, node));
				}
				
				paramNode = new F3DXChunk("vRepeat");
				mapNode.addNode(paramNode);
				
				paramNode.addAtribute("value", current_mapping.vTiling.ToString());
				if (current_mapping.vTilingAnimated)
				{
					paramNode.addAtribute("animation", writeParamAnimation(mapSource, node));
				}
				
				bitmap = map.bitmap;
				
				mapNode.addAtribute("type", "rgba");
				
				mapNode.addAtribute("channel", map.coords.mapChannel.ToString());
				// Filtering values 0 and 1 map to linear and 2 to nearest; any other value writes
				// no filter attribute.
				if (map.filtering == 0 || map.filtering == 1)
				{
					mapNode.addAtribute("filter", "linear");
				}
				else if (map.filtering == 2)
				{
					mapNode.addAtribute("filter", "nearest");
				}
			}
			else if (map.type == F3DTextureMapType.Flare3DCubeMapTexture)
			{
				bitmap = map.bitmap;
				mapNode.addAtribute("type", "cubemap");
			}
			else if (map.type == F3DTextureMapType.VertexColor)
			{
				mapNode.addAtribute("type", "vertexColors");
				mapNode.addAtribute("channel", map.mapID.ToString());
			}

			// Write the map here:
			if (bitmap != null)
			{
				// Copies the pixels into a fresh ARGB32 texture and encodes it as PNG named
				// "<id>.png". The source must be a Texture2D, because of the cast, and must be
				// readable for GetPixels32.
				Texture2D currentMap = new Texture2D(bitmap.width, bitmap.height, TextureFormat.ARGB32, false);
				Color32[] a_col32 = ((Texture2D)bitmap).GetPixels32();
				currentMap.SetPixels32(a_col32);

				byte[] b_array = currentMap.EncodeToPNG();
				string out_file = mTempDirPath + "/" + mapID + ".png";
				
				StreamWriter fstream = new StreamWriter(out_file, false);
				BinaryWriter bstream = new BinaryWriter(fstream.BaseStream);
				bstream.Write(b_array);
				// Closing the StreamWriter closes the base stream that the BinaryWriter wrote
				// into, which ends the PNG file.
				fstream.Close();
				
				mapNode.addAtribute("source", Path.GetFileName(out_file));
			}
		}
		return textureMapIndexInDictionary(mMaps, mapSource).ToString();
	}



	/// <summary>
	/// Writes one float per sampled frame for an animated texture parameter into
	/// "&lt;outputFileName&gt;_&lt;count&gt;.animation". The node's GameObject is registered in
	/// mAnimations only once. Frames run from start up to but excluding end, stepping by
	/// animationSkipFrames. Example: start 0, end 10, step 2 samples frames 0, 2, 4, 6, 8. The step
	/// must be positive for the loop to end.
	/// </summary>
	private string writeParamAnimation(F3DTextureMapData mapSource, F3DNode node)
	{
		string animationPath = mTempDirPath + "/" + mSettings.outputFileName + "_" + mAnimations.Values.Count;

		F3DXChunk currentXChunk = new F3DXChunk("animation");
		if (!mAnimations.ContainsKey(node.gameObject))
		{
			mAnimations.Add(node.gameObject, currentXChunk);
		}

		List<GameObject> uniqueAnimationsObjects = gameObjectListFromGameObjectDictionary(mAnimations);

		currentXChunk.addAtribute("id", uniqueAnimationsObjects.IndexOf(node.gameObject).ToString());
		currentXChunk.addAtribute("source", Path.GetFileNameWithoutExtension(animationPath));
		currentXChunk.addAtribute("format", "float1");

		BinaryWriter output_file = createDataFile(animationPath + ".animation");
		for (int frame = mSettings.startAnimationFrame; frame < mSettings.endAnimationFrame; frame+=mSettings.animationSkipFrames)
		{
			writeFloat(output_file, node.nodeAtTime(frame));
		}
		output_file.Close();
		return uniqueAnimationsObjects.IndexOf(node.gameObject).ToString();
	}

	/// <summary>
	/// FileMode.Create overwrites any existing file of the same name.
	/// </summary>
	private BinaryWriter createDataFile(string filepath)
	{
		return new BinaryWriter(File.Open(filepath, FileMode.Create));
	}

	/// <summary>
	/// Copies the dictionary values into a list in enumeration order, so list positions line up
	/// with the keys' positions.
	/// </summary>
	private List<F3DXChunk> chunkListFromGameObjectDictionary(Dictionary<GameObject, F3DXChunk> dict)
	{
		List<F3DXChunk> chunkList = new List<F3DXChunk>();
		foreach (F3DXChunk chunk in dict.Values)
		{
			chunkList.Add(chunk);
		}
		return chunkList;
	}

	private List<GameObject> gameObjectListFromGameObjectDictionary(Dictionary<GameObject, F3DXChunk> dict)
	{
		List<GameObject> gameObjectList = new List<GameObject>();
		foreach (GameObject gameObject in dict.Keys)
		{
			gameObjectList.Add(gameObject);
		}
		return gameObjectList;
	}

	/// <summary>
	/// Finds a key's position by copying all keys into a list, which costs linear time per lookup.
	/// It returns -1 for a key that is not registered. The three helpers below work the same way.
	/// </summary>
	private int materialIndexInDictionary(Dictionary<F3DMaterialData, F3DXChunk> dict, F3DMaterialData mat)
	{
		List<F3DMaterialData> materialList = new List<F3DMaterialData>();
		foreach (F3DMaterialData material in dict.Keys)
		{
			materialList.Add(material);
		}
		return materialList.IndexOf(mat);
	}
	private int textureMapIndexInDictionary(Dictionary<F3DTextureMapData, F3DXChunk> dict, F3DTextureMapData textureMap)
	{
		List<F3DTextureMapData> textureMapList = new List<F3DTextureMapData>();
		foreach (F3DTextureMapData map in dict.Keys)
		{
			textureMapList.Add(map);
		}
		return textureMapList.IndexOf(textureMap);
	}
	private int modifierIndexInDictionary(Dictionary<F3DModifier, F3DXChunk> dict, F3DModifier modifier)
	{
		List<F3DModifier> modifierList = new List<F3DModifier>();
		foreach (F3DModifier map in dict.Keys)
		{
			modifierList.Add(map);
		}
		return modifierList.IndexOf(modifier);
	}
	private int surfaceIndexInDictionary(Dictionary<F3DSurface, F3DXChunk> dict, F3DSurface surface)
	{
		List<F3DSurface> surfaceList = new List<F3DSurface>();
		foreach (F3DSurface key in dict.Keys)
		{
			surfaceList.Add(key);
		}
		return surfaceList.IndexOf(surface);
	}

	// F3DMesh and F3DMeshExporter
	private void convertToSplineShape(F3DMeshData mesh)
	{
	}

	/// <summary>
	/// Returns 0, so writeShape writes no spline chunks.
	/// </summary>
	private int numSplines(F3DMeshData mesh)
	{
		return 0;
	}

	private int numKnots(F3DNode nodeObject, int index = 0)
	{
		return 0;
	}

	/// <summary>
	/// Returns 0; since numKnots also returns 0, writeSpline would mark any spline as closed.
	/// </summary>
	private int numSegments(F3DNode nodeObject, int index = 0)
	{
		return 0;
	}

	/// <summary>
	/// Returns the origin; getInVec and getOutVec below do the same.
	/// </summary>
	private Vector3 getKnotPoint(F3DNode nodeObject, int index, int i)
	{
		return Vector3.zero;
	}
	private Vector3 getInVec(F3DNode nodeObject, int index, int i)
	{
		return Vector3.zero;
	}

	private Vector3 getOutVec(F3DNode nodeObject, int index, int i)
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Returns the node's own material; writeSkin uses it to test for a Multimaterial.
	/// </summary>
	private F3DMaterialData getMatRef(GameObject nodeObject)
	{
		F3DNode f3dNode = nodeObject.GetComponent<F3DNode>();
		return f3dNode.material;
	}

	/// <summary>
	/// Returns a one-element list holding the node's own mesh, so writeMesh caches the surfaces
	/// under that mesh alone.
	/// </summary>
	private List<F3DMeshData> getInstances(F3DNode node)
	{
		List<F3DMeshData> result = new List<F3DMeshData>();

		result.Add(node.mesh);

		return result;
	}

	/// <summary>
	/// Builds a new viewport from every object in mObjects that has a Camera, with mCameraNode as
	/// the main one. initialize must have run first so mCameraNode is set.
	/// </summary>
	private void prepareViewport()
	{
		List<GameObject> cameras = new List<GameObject>();
		foreach (GameObject obj in mObjects)
		{
			if (obj.GetComponent<Camera>() != null)
			{
				cameras.Add(obj);
			}
		}

		mViewport = new F3DViewport();
		mViewport.initialize(cameras, mCameraNode.gameObject);
	}

   /// <summary>
   /// Compares the F3DNode's name, which is its GameObject's name and carries the index prefix
   /// during writeSkin, and returns that object's index in mObjects. When nothing matches it
   /// returns 0.
   /// </summary>
   private int getBoneIndex(List<F3DNode> arr, string name)
	{
		int id = 0;
		for (int i=0; i<arr.Count; i++)
		{
			if (arr[i].name == name) { id = mObjects.IndexOf(arr[i].gameObject); break; }
		}
		return id;
	}

	/// <summary>
	/// Creates a new empty list and returns it; neither the skin nor the vertex argument is read.
	/// </summary>
	private List<wtable> getVertexList(F3DModifier skin, float vert)
	{
		List<wtable> tmparr = new List<wtable>();
		
		return tmparr;
	}
}
