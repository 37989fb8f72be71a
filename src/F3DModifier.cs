/*
 * Describes a modifier on a node; its type starts as None, its bone and vertex counts are zero and
 * bone names are empty.
 */
using UnityEngine;

public class F3DModifier {
	public F3DModifierType 				type = F3DModifierType.None;
	public bool weightAllVertices;

	public F3DModifier()
	{
	}

	public int GetNumberBones()
	{
		return 0;
	}

	public int GetNumberVertices()
	{
		return 0;
	}

	public string GetBoneName(int index,int nameFlag)
	{
		return string.Empty;
	}
}
