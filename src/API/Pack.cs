/*
 * Defines two pack shapes: a global Pack that the app keeps and stores locally (ids, name,
 * remaining renders, animation list), and in the API namespace classes whose snake_case fields
 * mirror JSON keys so JsonUtility can fill them. The JSON side nests a data record (id, type,
 * attributes, and relationships listing animation ids and types) beside included records that
 * carry each animation's bundle URLs and versions. Inside the API namespace the name Pack resolves
 * to the JSON wrapper, not the global class.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Pack
{
    public string Id;
    public int PackId;
    public string Name;
    public int RendersLeft;
    public List<Anim> Animations;

    public Pack(string id, int packId, string name, int rendersLeft, List<Anim> animations)
    {
        Id = id;
        PackId = packId;
        Name = name;
        RendersLeft = rendersLeft;
        Animations = animations;
    }

    /// <summary>
    /// Starts with an empty list so code iterating Animations needs no null check; the other
    /// constructor keeps whatever list it is given, null included.
    /// </summary>
    public Pack()
    {
        Animations = new List<Anim>();
    }
}

namespace API
{
    [Serializable]
    public class Pack
    {
        public PacksData data;
    }

    [Serializable]
    public class PacksData
    {
        public string id;
        public string type;
        public PackAttributes attributes;
        public PackRelationships relationships;
    }

    [Serializable]
    public class PackAttributes
    {
        public int pack_id;
        public string pack_name;
        public string type;
        public int renders_left;
    }

    [Serializable]
    public class PackRelationships
    {
        public PackAnimationsShort animations;
    }

    [Serializable]
    public class PackAnimationsShort
    {
        public ShortAnimationData[] data = new ShortAnimationData[0];
    }

    [Serializable]
    public class ShortAnimationData
    {
        public string id;
        public string type;
    }

    [Serializable]
    public class PackIncluded
    {
        public string id;
        public string type;
        public PackIncludedAttributes attributes;
    }

    [Serializable]
    public class PackIncludedAttributes
    {
        public int animation_id;
        public string animation_name;
        public string anim_bundle_url;
        public string anim_bundle_version;
        public string ui_bundle_url;
        public string ui_bundle_version;
        public string settings_bundle_url;
        public string settings_bundle_version;
    }
}
