/*
 * Describes one exported triangle: owning node, material index, a unique ID, corner positions and
 * normals, optional per-corner colors and UV sets, and a temporary vertex file named after the ID.
 * Each constructor takes the current counter value and advances it, so ID 7 names the file
 * tempDir/7.vertex. The vertex writer opens that file on first access, and close deletes the file
 * again if nothing was written.
 */
using UnityEngine;
using System.IO;

public class F3DSurface {
	//Unique surface ID
	public F3DNode						node;
	public int							matID;
	public int							surfID;
	public Vector3[]					vertices = new Vector3[3];
	public Vector3[]					normals = new Vector3[3];
	// Temp file storage
	public string						filename;
	
	
	public int							count;
	public Vector3						pos;
	public Color[]						colors0;
	public Vector2[]					uv0;
	public Vector2[]					uv1;
	public Vector2[]					uv2;
	public Vector2[]					uv3;
	
	public int							sizePerVertex;

	private BinaryWriter				mVertex;
	
	public F3DSurface(F3DNode node, int materialID,ref int ID, string tempDirPath)
	{
		this.node = node;
		this.matID = materialID;
		this.surfID = ID++;
		init(tempDirPath);
	}

	public F3DSurface(F3DNode node, int materialID,ref int ID, string tempDirPath,Vector3[] vert,Vector3[] norm)
	{
		this.node = node;
		this.matID = materialID;
		this.surfID = ID++;
		vertices = vert;
		normals = norm;
		init(tempDirPath);
	}

	public void init(string tmpPath) {
		filename = tmpPath+"/"+surfID.ToString()+".vertex";
	}

	#region BinaryWriter
	/// <summary>
	/// Opens with FileMode.Create, so an existing file of the same name is truncated; every get
	/// flushes before returning.
	/// </summary>
	public BinaryWriter vertex {
		get {
			if(mVertex == null) {
				mVertex = new BinaryWriter(File.Open(filename,FileMode.Create));
			}
			mVertex.Flush();
			return mVertex;
		}
		set { mVertex = value;}
	}
	#endregion

	#region BinaryWriter methods
	/// <summary>
	/// Precondition: vertex must have been read at least once, since close uses the writer
	/// directly.
	/// </summary>
	public void close() {
		mVertex.Flush();
		mVertex.Close();
		FileInfo info = new FileInfo(filename);
		long fileSize = info.Length;
		if(fileSize == 0) {
			File.Delete(filename);
			vertex = null;
		}
	}
	#endregion
}
