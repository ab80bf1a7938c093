/*
 * Places chunk clones under a map parent, moves a marker onto a level node, and resolves a global
 * level index to a node across chunks in order.
 */
using UnityEngine;
using System.Collections.Generic;

public static class MapUtil 
{
	public static MapChunk AddMapChunk(Transform parent, GameObject clone)
	{
		if(clone == null || parent == null)
			return null;

        clone.name = clone.name.Replace("(Clone)", string.Empty);
        clone.transform.SetParent(parent);
        clone.transform.ResetLocal();
        // Sibling index 0 puts each newly added chunk first among its siblings.
        clone.transform.SetSiblingIndex(0);

		return clone.GetComponent<MapChunk>();
	}

	public static void MoveMarkerToLevel(Transform marker, Transform levelNode)
	{
		if(levelNode == null || marker == null)
			return;
		// The marker takes the node's parent and local position, so it lands on the node in the
		// same local space, and being the last sibling draws it above the other nodes.
		marker.SetParent(levelNode.parent);
		marker.SetAsLastSibling();
		marker.localScale = Vector3.one;
		marker.localPosition = levelNode.localPosition;
    }

	/// <summary>
	/// Level indices run through the chunks in list order. For example, chunks of 15 and 20 nodes
	/// give level 18 as node 3 of the second chunk. A level past the total returns null.
	/// </summary>
	public static Transform GetLevelTransform(int level, List<MapChunk> chunks)
	{
		if(level < 0 || chunks == null)
			return null;

		Transform result = null;

		int count = 0;
		foreach(MapChunk m in chunks)
		{
			if(level >=count && level <count+m.NodeCount)
			{
				result = m.GetNode(level - count);
				break;
			}

			count += m.NodeCount;
		}
		return result;
	}
}
