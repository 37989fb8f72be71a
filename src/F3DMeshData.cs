/*
 * Turns the triangle submeshes of one object's mesh into a flat list of F3DSurface records, one
 * per triangle, and answers face and vertex queries from that list. initializeGameObject must run
 * first: it caches the node, mesh and material list, records which color and UV channels the mesh
 * has, and dispatches each submesh by topology. Only triangle submeshes produce surfaces; the
 * other topologies log a warning. A counter passed by ref gives each triangle the next surface ID,
 * so IDs stay distinct across every mesh analyzed with the same counter.
 */
using UnityEngine;
using System.Collections.Generic;

public class F3DMeshData {
	private List<F3DMaterialData>	mMaterials = new List<F3DMaterialData>();

	private List<F3DSurface>		mSurfaces = new List<F3DSurface>();

	public int						maxMatCount;

	public Mesh						mesh;

	public GameObject 				gameObject;

	private GameObject 				mParentObject;

	private int						mMapsCount;

	private F3DNode					mNode;

	public bool						useColor0;
	public bool						useUV0;
	public bool 					useUV1;
	public bool 					useUV2;
	public bool 					useUV3;

	/// <summary>
	/// Shares the source's mesh and the same material list instance; surfaces, node and channel
	/// flags are not copied, so the copy reports zero faces.
	/// </summary>
	public F3DMeshData(F3DMeshData source)
	{
		mParentObject = source.mParentObject;
		mesh = source.mesh;
		mMaterials = source.mMaterials;
		maxMatCount = source.maxMatCount;
	}

	public F3DMeshData()
	{
	}

	/// <summary>
	/// Precondition: parent has an F3DNode and a MeshFilter. mats is kept by reference, so later
	/// changes to that list show here.
	/// </summary>
	public void initializeGameObject(GameObject parent,List<F3DMaterialData> mats,ref int surfaceID,string tempDir) {
	
		mParentObject   = parent;
		mNode			= mParentObject.GetComponent<F3DNode>();
		mesh		    = mParentObject.GetComponent<MeshFilter>().mesh;
		// Each flag is true when that channel has at least one entry; Unity's uv2, uv3 and uv4 are
		// stored here as channels 1 to 3.
		useColor0 		= mesh.colors != null && mesh.colors.Length > 0 ? true : false;
		useUV0    		= mesh.uv != null && mesh.uv.Length > 0 ? true : false;
		useUV1    		= mesh.uv2 != null && mesh.uv2.Length > 0 ? true : false;
		useUV2    		= mesh.uv3 != null && mesh.uv3.Length > 0 ? true : false;
		useUV3    		= mesh.uv4 != null && mesh.uv4.Length > 0 ? true : false;
		mMaterials 		= mats;
		maxMatCount     = mMaterials.Count;
		
		//Analize mesh and gether all nescessary information
		for(int j=0;j<mesh.subMeshCount;j++) {
			switch(mesh.GetTopology(j)) {
			case MeshTopology.Lines:
				processLinesMesh(ref surfaceID,tempDir);
			break;
			case MeshTopology.LineStrip:
				processLinesTripMesh(ref surfaceID,tempDir);
			break;
			case MeshTopology.Points:
				processPointMesh(ref surfaceID,tempDir);
			break;
			case MeshTopology.Quads:
				processQuadMesh(ref surfaceID,tempDir);
			break;
			case MeshTopology.Triangles:
				processTrianglesMesh(j,ref surfaceID,tempDir);
			break;
			}
		}
	}

	/// <summary>
	/// channel is a material index; values outside 0 to Count-1 return false.
	/// </summary>
	public bool getMapSupport(int channel) {
		if (channel < mMaterials.Count && channel >= 0) {
				return mMaterials[channel].isMapSupport();
		}
		return false;
	}


	public int references { get{ return mesh.normals.Length; } }
	
	/// <summary>
	/// Counts materials with at least one enabled map, cached in mMapsCount, which only grows: with
	/// two such materials the first call raises it from 0 to 2 and later calls return 2 without
	/// raising it further.
	/// </summary>
	public int getNumMaps{
	    get{ 
			int cnt = 0;
			foreach(F3DMaterialData m in mMaterials) {
				if(m.isMapSupport()) {
					if(cnt+1 > mMapsCount) {
						cnt++;
						mMapsCount++;
					}
				}
			}
			return mMapsCount;
		}
	}

    public int numFaces{
		get {return mSurfaces.Count;}
	}

	#region Faces part
	/// <summary>
	/// Indexes at or past the surface count get null here; the getters below return zero vectors
	/// for them instead.
	/// </summary>
	public F3DSurface getFace(int index) {
		if(index < mSurfaces.Count) {
			return mSurfaces[index];
		} 
		return null;
	}

	public int getFaceMatID(int index) {
		if(index < mSurfaces.Count) {
			return mSurfaces[index].matID;
		} 
		return 0;
	}

	public Vector3[] getFaceRNormals(int index) {
		if(index < mSurfaces.Count) {
			return mSurfaces[index].normals;
		} 
		return new Vector3[3]{Vector3.zero,Vector3.zero,Vector3.zero};
	}
	#endregion

	#region Vertex part
	public Vector3[] getVert(int index)  {
		if(index < mSurfaces.Count)
			return mSurfaces[index].vertices;
		return new Vector3[3]{Vector3.zero,Vector3.zero,Vector3.zero};
	}

	public Vector3 getMapFace(int mapChannel,int index) {
		if(index < mSurfaces.Count) {
			return mSurfaces[index].pos;
		} 
		return Vector3.zero;
	}

	public Vector3 getMapVert(int mapChannel,int index) {
		if(index < mSurfaces.Count) {
			return mSurfaces[index].pos;
		} 
		return Vector3.zero;
	}
	#endregion

	#region Process part
	/// <summary>
	/// Reads the mesh arrays once before the loop, then builds one surface per index triple of this
	/// submesh, copying each per-corner attribute only when the mesh has that channel.
	/// </summary>
	void processTrianglesMesh(int submesh,ref int surfaceID,string tempDir) {
		Vector3[] 	vertices = mesh.vertices;
		Vector3[] 	normals  = mesh.normals;
		Color[]		colors   = mesh.colors;
		Vector2[]	uv0		 = mesh.uv;
		Vector2[]	uv1		 = mesh.uv2;
		Vector2[]	uv2		 = mesh.uv3;
		Vector2[]	uv3		 = mesh.uv4;
		int[]		triangles= mesh.GetTriangles(submesh);
		int 		triCount = triangles.Length/3;

		
		for(int i= 0;i<triCount;i++) {
			int fc0 = triangles[i*3];
			int fc1 = triangles[i*3+1];
			int fc2 = triangles[i*3+2];
			
			Vector3[] vert = new Vector3[3]{vertices[fc0],vertices[fc1],vertices[fc2]};
			Vector3[] norm;
			if(normals != null && normals.Length > 0) {
				norm = new Vector3[3]{normals[fc0],normals[fc1],normals[fc2]};
			} else {
				// Without stored normals, all three corners get the face normal, e.g. corners
				// (0,0,0), (1,0,0), (0,1,0) give Cross((1,0,0),(0,1,0)) = (0,0,1).
				Vector3 faceNormal = Vector3.Cross(vert[1] - vert[0], vert[2] - vert[0]).normalized;
				norm = new Vector3[3]{faceNormal,faceNormal,faceNormal};
			}
			
			// The constructor advances surfaceID, so each triangle takes the next ID.
			F3DSurface surf = new F3DSurface(mNode,submesh,ref surfaceID,tempDir,vert,norm);
			
			if(colors != null && colors.Length > 0) {
				surf.colors0 = new Color[3]{colors[fc0],colors[fc1],colors[fc2]};
			}
			
			if(uv0 != null && uv0.Length > 0) {
				surf.uv0 = new Vector2[3]{uv0[fc0],uv0[fc1],uv0[fc2]};
			}
			
			if(uv1 != null && uv1.Length > 0) {
				surf.uv1 = new Vector2[3]{uv1[fc0],uv1[fc1],uv1[fc2]};
			}
			
			if(uv2 != null && uv2.Length > 0) {
				surf.uv2 = new Vector2[3]{uv2[fc0],uv2[fc1],uv2[fc2]};
			}
			
			if(uv3 != null && uv3.Length > 0) {
				surf.uv3 = new Vector2[3]{uv3[fc0],uv3[fc1],uv3[fc2]};
			}

			mSurfaces.Add(surf);
		}
	}
	
	void processLinesMesh(ref int surfaceID,string tempDir) {
		Debug.LogWarning("Meshes with lines topology are not supported!");
	}
	
	void processLinesTripMesh(ref int surfaceID,string tempDir) {
		Debug.LogWarning("Meshes with lines trip topology are not supported!");
	}
	
	void processQuadMesh(ref int surfaceID,string tempDir) {
		Debug.LogWarning("Meshes with quad topology are not supported!");
	}
	
	void processPointMesh(ref int surfaceID,string tempDir) {
		Debug.LogWarning("Meshes with point topology are not supported!");
	}
	#endregion
}
