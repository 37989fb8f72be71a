public enum F3DMaterialType {
	Standard,
	Multimaterial,
	Shell,
	Blend
}

public enum F3DModifierType {
	None,
	Skin
}

public enum F3DNodeClass {
	Unknown,
	Camera,
	TargetObject,
	DirectionalLight,
	SkyLight,
	TargetDirectionaLight,
	TargetSpot
}

public enum F3DNodeSuperClass {
	Unknown,
	Camera,
	GeometryClass,
	Light,
	Targetobject,
	Helper,
	Shape
}

public enum F3DNodeType {
	Unknown,
	Omni,
	FreeSpot,
	TargetDirect,
	FreeDirect,
	TargetPoint
}

// Bitmap comes first: F3DTextureMapData never sets its type, and only Bitmap maps export a texture.
public enum F3DTextureMapType {
	Bitmap,
	NormalBump,
	Flare3DCubeMapTexture,
	VertexColor
}

public enum TextureMode {
}

public enum LightmapMode {
	ModeNone
}
