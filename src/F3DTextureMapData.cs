/*
 * Describes one texture map for export: the texture, its owning object and its UV placement. The
 * constructor copies tiling and offset into coords and sets mapChannel to 1, e.g. tiling (2,1) and
 * offset (0.5,0) give uTiling 2, vTiling 1, uOffset 0.5 and vOffset 0.
 */
using UnityEngine;

public class F3DTextureCoords {
	public float	uOffset = 0f;
	public float	vOffset = 0f;
	public float	uTiling;
	public float	vTiling;
	public bool		uTilingAnimated = false;
	public bool		vTilingAnimated = false;
	public bool		uOffsetAnimated = false;
	public bool		vOffsetAnimated = false;
	public int 		mapChannel;
}

//---------------------------------------
public class F3DTextureMapData {
	public F3DTextureMapType 	type;
	public F3DTextureMapData 	normalMap;
	public GameObject			parentObject;
	public Texture				bitmap;
	public int					mapID;
	public F3DTextureCoords		coords = new F3DTextureCoords();
	public int					filtering = 0;
	public int					monoOutput = 1;

	public F3DTextureMapData(GameObject parentObj,F3DMaterialData mat,Material matRef,Texture texture,Vector2 tiling,Vector2 offset) {
		parentObject = parentObj;
		bitmap = texture;
		coords.uOffset = offset.x;
		coords.vOffset = offset.y;
		coords.uTiling = tiling.x;
		coords.vTiling = tiling.y;
		coords.mapChannel= 1;
	}
}
