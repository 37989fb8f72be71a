/*
 * Collects, for one Unity material on one object, the colors, texture maps, enable flags,
 * strengths and scalar values that the exporter reads. updateTextureInfo fills the record: it
 * first assigns fixed amounts and flags, then probes named shader properties through the three
 * tryGet helpers. Each helper checks HasProperty before reading, so a shader without a property
 * leaves the value set earlier. Every texture found becomes an F3DTextureMapData carrying the
 * tiling and offset of that property, and isMapSupport reports whether any map flag ended up set.
 */
using UnityEngine;
using System.Collections.Generic;

public class F3DMaterialData {
	public F3DMaterialType                 type = F3DMaterialType.Standard;
	public Material                        matRef;
	/// <summary>
	/// Self-typed slots for a baked variant and two mixed sub-materials; updateTextureInfo sets all
	/// three to null, so they hold a value only if other code assigns one afterwards.
	/// </summary>
	public F3DMaterialData                 bakedMaterial;
	public F3DMaterialData                 mat1;
	public F3DMaterialData                 mat2;
	public Color                           diffuseColor = Color.white;
	
	//Self-Illumination Map
	public F3DTextureMapData               selfIllumMap;
	public Color                           selfIllumColor = Color.white;

	//Diffuse  Map
	public F3DTextureMapData               diffuseMap;

	//Specular Level Map
	public F3DTextureMapData               specularLevelMap;

	//Specular  Map
	public F3DTextureMapData               specularMap;
	public Color                           specularColor = Color.white;

	//Opacity  Map
	public F3DTextureMapData               opacityMap;

	//Bump  Map
	public F3DTextureMapData               bumpMap;

	//Reflection  Map
	public F3DTextureMapData               reflectionMap;

	//Refraction Map
	public F3DTextureMapData               refractionMap;
	
	//Displacement Map
	public F3DTextureMapData               displacementMap;

	//Ambient Map
	public F3DTextureMapData               ambientMap;


	//Filter Map
	public F3DTextureMapData               filterMap;
	
	public GameObject                      parentObject;

	public bool                            twoSided = false;

	/// <summary>
	/// Set from the alpha of the material's main color in updateTextureInfo, so an alpha of 0.5
	/// gives 0.5.
	/// </summary>
	public float                           opacity;
	public string 						   matName = string.Empty;
	
	//Self-Illumination Map options
	public bool                            selfIllumMapEnable = false;
	public float                           selfIllumMapAmount = 0f;
	public bool                            useSelfIllumColor = false;
	public float                           selfIllumAmount = 0f;
	
	//Diffuse  Map options
	public bool                            diffuseMapEnable   = false;
	public float                           diffuseMapAmount   = 0f;
	
	//Specular Level Map options
	public bool                            specularLevelMapEnable = false;
	public float                           specularLevelMapAmount;

	//Specular  Map options
	public bool                            specularMapEnable = false;
	public float                           specularMapAmount;
	public float                           specularLevel     = 0f;
	public float                           glossiness		 = 0f;
	
	//Opacity Map options
	public bool                            opacityMapEnable = false;
	public float                           opacityMapAmount;

	//Bump  Map options
	public bool                            bumpMapEnable   = false;
	public float                           bumpMapAmount;

	//Reflection  Map options
	public bool                            reflectionMapEnable = false;
	public float                           reflectionMapAmount;

	//Refraction Map options
	public bool                            refractionMapEnable = false;
	public float                           refractionMapAmount;
	public float                           ior = 0f;
	
	//Displacement Map options
	public bool                            displacementMapEnable   = false;
	public float                           displacementMapAmount;

	//Ambient Map options
	public bool                            ambientMapEnable        = false;
	public float                           ambientMapAmount;

	//Filter Map options
	public bool                            filterMapEnable        = false;
	public float                           filterMapAmount;
	
	private List<Material>                 mMaterialsList = new List<Material>();

	
	public int matCount { get { return mMaterialsList.Count; } }

	
	/// <summary>
	/// Keeps the field defaults: white diffuse, self-illumination and specular colors, every map
	/// null, every enable flag false and every amount 0 until updateTextureInfo runs.
	/// </summary>
	public F3DMaterialData() {
	}

	/// <summary>
	/// Field-by-field copy: map objects, referenced materials and parentObject are shared with the
	/// source, so changing a map's coords through one copy shows in the other, while colors and
	/// numbers are copied by value. The private material list is not carried over.
	/// </summary>
	public F3DMaterialData(F3DMaterialData data) {
		type				= data.type;
		matRef              = data.matRef;
		bakedMaterial       = data.bakedMaterial;
		mat1                = data.mat1;
		mat2                = data.mat2;
		diffuseColor        = data.diffuseColor;
		selfIllumMap        = data.selfIllumMap;
		selfIllumColor      = data.selfIllumColor;
		diffuseMap          = data.diffuseMap;
		specularLevelMap    = data.specularLevelMap;
		specularMap         = data.specularMap;
		specularColor       = data.specularColor;
		opacityMap          = data.opacityMap;
		bumpMap             = data.bumpMap;
		reflectionMap       = data.reflectionMap;
		refractionMap       = data.refractionMap;
		displacementMap     = data.displacementMap;
		ambientMap          = data.ambientMap;
		filterMap           = data.filterMap;
		parentObject        = data.parentObject;
		twoSided            = data.twoSided;
		opacity             = data.opacity;
		matName             = data.matName;
		selfIllumMapEnable  = data.selfIllumMapEnable;
		selfIllumMapAmount  = data.selfIllumMapAmount;
		useSelfIllumColor   = data.useSelfIllumColor;
		selfIllumAmount     = data.selfIllumAmount;
		diffuseMapEnable    = data.diffuseMapEnable;
		diffuseMapAmount    = data.diffuseMapAmount;
		specularLevelMapEnable = data.specularLevelMapEnable;
		specularLevelMapAmount = data.specularLevelMapAmount;
		specularMapEnable     = data.specularMapEnable;
		specularMapAmount     = data.specularMapAmount;
		specularLevel         = data.specularLevel;
		glossiness            = data.glossiness;
		opacityMapEnable      = data.opacityMapEnable;
		opacityMapAmount      = data.opacityMapAmount;
		bumpMapEnable         = data.bumpMapEnable;
		bumpMapAmount         = data.bumpMapAmount;
		reflectionMapEnable   = data.reflectionMapEnable;
		reflectionMapAmount   = data.reflectionMapAmount;
		refractionMapEnable   = data.refractionMapEnable;
		refractionMapAmount   = data.refractionMapAmount;
		ior                    = data.ior;
		displacementMapEnable  = data.displacementMapEnable;
		displacementMapAmount  = data.displacementMapAmount;
		ambientMapEnable       = data.ambientMapEnable;
		ambientMapAmount       = data.ambientMapAmount;
		filterMapEnable        = data.filterMapEnable;
		filterMapAmount        = data.filterMapAmount;
	}

	/// <summary>
	/// Precondition: mat is non-null, since its name and color are read at once. Fixed values are
	/// assigned first and the property probes run after them, so any value a probe finds overrides
	/// the default set above it.
	/// </summary>
	public void updateTextureInfo(GameObject parentObj,Material mat) {

		type			  = F3DMaterialType.Standard;
		parentObject      = parentObj;

		matRef = mat;
		matName = mat.name;
		// some exporters require baked textures
		bakedMaterial     = null; 
		
		// some exporters support mixed materials
		mat1              = null;
		mat2              = null;
		
		// optional settings (No UI for them)
		specularLevelMapAmount = 1f;
		specularMapAmount      = 1f;
		
		// optional settings (No UI for them)
		twoSided = false;
		
		// basic material parameters
		opacity = matRef.color.a;

		// These five flags are set false here, and none of the later probes for opacity,
		// refraction, displacement, ambient or filter textures sets them, so those maps are stored
		// but do not make isMapSupport return true.
		opacityMapEnable = false;
		opacityMapAmount = 1f;
		
		// Bump map
		bumpMapAmount = 1f;

		// Reflection
		reflectionMapAmount = 1f;
		
		//Refraction
		refractionMapEnable = false;
		refractionMapAmount = 1f;
		ior = 0f;

		//Displacement
		displacementMapEnable = false;
		displacementMapAmount = 1f;

		//Ambient
		ambientMapEnable = false;
		ambientMapAmount = 1f;
		
		//Filter
		filterMapEnable  = false;
		filterMapAmount  = 1f;

		// _color and _float are overwritten by each probe through the out parameter; a failed
		// probe returns Color.clear or 0, but no field receives it because every assignment sits
		// inside its if.
		Color 		_color = Color.white;
		float 		_float = 0f;
		Texture 	_texture;
		//Diffuse Color
		if(tryGetColorValue("_diffuseColor", out _color)) {
			diffuseColor = _color;
		} 
		
		//Self illumination map properties
		if(tryGetTextureValue("_selfIllumMap", out _texture)) {
			selfIllumMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_selfIllumMap"),matRef.GetTextureOffset("_selfIllumMap"));
			selfIllumMapEnable = true;
		}
		// Finding the color also turns on useSelfIllumColor, independently of whether a
		// self-illumination texture was found above.
		if(tryGetColorValue("_selfIllumColor", out _color))	{
			selfIllumColor = _color; 
			useSelfIllumColor = true;
		}

		//Diffuse map properties
		if(matRef.mainTexture != null) {
			diffuseMap = new F3DTextureMapData(parentObj,this,matRef,matRef.mainTexture,matRef.GetTextureScale("_MainTex"),matRef.GetTextureOffset("_MainTex"));
			diffuseMapEnable = true;
			diffuseMapAmount = 1;
		} 

		//Specular Level Map properties
		if(tryGetTextureValue("_SpecGlossMap", out _texture) ) {
			specularLevelMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_SpecGlossMap"),matRef.GetTextureOffset("_SpecGlossMap"));
			specularLevelMapEnable = true;
		} 

		//Specular Map properties
		if(tryGetTextureValue("_SpecGlossMap", out _texture)) {
			specularMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_SpecGlossMap"),matRef.GetTextureOffset("_SpecGlossMap"));
			specularMapEnable = true;
		}
		if(tryGetColorValue("_SpecColor", out _color)) {
			specularColor = _color;
		}

		//Opacity Map properties
		if(tryGetTextureValue("_opacityMap", out  _texture)) {
			opacityMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_opacityMap"),matRef.GetTextureOffset("_opacityMap"));
		} 

		//Bump map properties
		if(tryGetTextureValue("_BumpMap", out _texture)) {
			bumpMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_BumpMap"),matRef.GetTextureOffset("_BumpMap"));
			bumpMapEnable = true;
		} 

		//Reflection map properties
		if(tryGetTextureValue("_Cube", out _texture)) {
			reflectionMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_Cube"),matRef.GetTextureOffset("_Cube"));
			reflectionMapEnable = true;
		} 
		
		//Refraction map properties
		if(tryGetTextureValue("_GlossMap", out _texture)) {
			refractionMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_GlossMap"),matRef.GetTextureOffset("_GlossMap"));
		}
		if(tryGetTextureValue("_refractionMap", out _texture)) {
			refractionMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_refractionMap"),matRef.GetTextureOffset("_refractionMap"));
		} 

		//Dispacement map properties
		if(tryGetTextureValue("_displacementMap", out _texture)) {
			displacementMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_displacementMap"),matRef.GetTextureOffset("_displacementMap"));
		} 

		//Ambient map properties
		if(tryGetTextureValue("_ambientMap", out _texture)) {
			ambientMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_ambientMap"),matRef.GetTextureOffset("_ambientMap"));
		} 

		//Filter map properties
		if(tryGetTextureValue("_filterMap", out _texture)) {
			filterMap = new F3DTextureMapData(parentObj,this,matRef,_texture,matRef.GetTextureScale("_filterMap"),matRef.GetTextureOffset("_filterMap"));
		} 
		
		// The same _Shininess float feeds both selfIllumMapAmount and selfIllumAmount; when the
		// property is absent, both keep their previous values.
		if(tryGetFloatValue("_Shininess", out _float)) {
			selfIllumMapAmount = _float; 
		}
		
		if(tryGetFloatValue("_Shininess", out _float)) {
			selfIllumAmount = _float; 
		}
		
		// specularLevel takes whatever float _SpecularHighlights holds, and glossiness below takes
		// _Glossiness the same way.
		if(tryGetFloatValue("_SpecularHighlights", out _float)) {
			specularLevel = _float; 
		}
		
		if(tryGetFloatValue("_Glossiness", out _float)) {
			glossiness = _float; 
		}
	}

	/// <summary>
	/// Returns Standard for every argument, null included.
	/// </summary>
	public static F3DMaterialType typeFromMaterial(F3DMaterialData mat) {
		return F3DMaterialType.Standard;
	}

	//Check if The materials has at least one enabled map
	public bool isMapSupport() {
		// True if any of the eleven enable flags is set, e.g. a material with only a _BumpMap
		// texture returns true, while one with no textures found returns false.
		return ( selfIllumMapEnable || 
		         diffuseMapEnable 	|| 
		         specularLevelMapEnable || 
		         specularMapEnable || 
		         opacityMapEnable || 
		         bumpMapEnable || 
		         reflectionMapEnable || 
		         refractionMapEnable || 
		         displacementMapEnable || 
		         ambientMapEnable || 
		         filterMapEnable);
	}

	/// <summary>
	/// True only when the property exists and holds a non-null texture; an existing but empty slot
	/// yields false with outTexture null. Needs matRef to be set first.
	/// </summary>
	public bool tryGetTextureValue(string textureFieldName, out Texture outTexture) {
		bool IsPropertyExist = false; outTexture = null;
		if(matRef.HasProperty(textureFieldName)) {
			outTexture = matRef.GetTexture(textureFieldName);
			IsPropertyExist = outTexture != null;
		}
		return IsPropertyExist;
	}
	
	/// <summary>
	/// True whenever the property exists, whatever its value, so a stored 0 still counts as found;
	/// a missing property gives false and 0.
	/// </summary>
	public bool tryGetFloatValue(string floatFieldName, out float outFloatValue) {
		bool IsPropertyExist = false; outFloatValue = 0.0f;
		if(matRef.HasProperty(floatFieldName)) {
			outFloatValue = matRef.GetFloat(floatFieldName);
			IsPropertyExist = true;
		}
		return IsPropertyExist;
	} 
	
	/// <summary>
	/// A missing property gives false and Color.clear; a present one gives true and its color.
	/// </summary>
	public bool tryGetColorValue(string colorFieldName, out Color outColorValue) {
		bool IsPropertyExist = false;outColorValue = Color.clear;
		if(matRef.HasProperty(colorFieldName)) {
			outColorValue = matRef.GetColor(colorFieldName);
			IsPropertyExist = true;
		}
		return IsPropertyExist;
	}
}
