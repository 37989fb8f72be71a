// The material and mesh data that the export reads off a model, in this process.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the Player collection because Player.Reset clears the static scene that the API tests
/// also use.
/// </summary>
[Collection("Player")]
public class ExportDataTests
{
	[Fact]
	public void EmptyTextureSlotEnablesNoMap()
	{
		Player.Reset();
		Material material = new Material("Mat");
		// The slot exists but holds null, so HasProperty gives true while GetTexture gives null.
		material.SetTexture("_BumpMap", null);
		F3DMaterialData data = new F3DMaterialData();
		data.updateTextureInfo(new GameObject("Plane"), material);

		Assert.False(data.bumpMapEnable);
		Assert.False(data.isMapSupport());
	}

	[Fact]
	public void MeshWithoutNormalsGetsFaceNormals()
	{
		Player.Reset();
		GameObject plane = new GameObject("Plane");
		// No normals are given; the edges from the first vertex, (0,0,1) and (1,0,0), have the
		// cross product (0,1,0), the normal asserted below.
		plane.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0) }, triangles = new[] { 0, 1, 2 } };
		F3DMeshData data = new F3DMeshData();
		int surfaceID = 0;
		data.initializeGameObject(plane, new List<F3DMaterialData> { new F3DMaterialData() }, ref surfaceID, "");

		Assert.Equal(1, data.numFaces);
		Assert.All(data.getFaceRNormals(0), n => Assert.True(n.x == 0 && n.y == 1 && n.z == 0));
	}
}
