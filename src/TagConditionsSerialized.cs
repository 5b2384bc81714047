/*
 * Stores a tree of tag conditions in a form Unity can serialize, and scores assets against it. The
 * tree is flattened depth first into serializedNodes: each node carries a childCount and is
 * followed by its children's subtrees, so list order alone encodes the shape. The tags property
 * rebuilds the tree lazily from that list, OnBeforeSerialize rewrites the list from the tree, and
 * OnAfterDeserialize drops the cached tree so the next read sees the loaded data. Scoring reads
 * the flat list directly rather than the rebuilt tree.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TagConditionsSerialized : UnityEngine.ISerializationCallbackReceiver
{
	[System.Serializable]
	public struct SerializedNode
	{
		public int tag;
		public float amount;
		public int identifier;
		public int childCount;
	}
	
	[UnityEngine.SerializeField]
	public List<SerializedNode> serializedNodes;
	
	[System.NonSerialized]
	private TagCondition m_tags;
	
	public TagConditionsSerialized() {}
	
	public TagCondition tags
	{
		get
		{
			if(m_tags == null)
			{
				if(serializedNodes != null && serializedNodes.Count > 0)
				{
					int index = 0;
					m_tags = ReadNodeFromSerializedNodes(ref index);
				}
				else
				{
					m_tags = new TagCondition();
				}
			}
				
			return m_tags;
		}
	}
	
	void AddNodeToSerializedNodes(TagCondition n)
	{
		SerializedNode serializedNode = new SerializedNode();
		serializedNode.tag = n.tag;
		serializedNode.amount = n.amount;
		serializedNode.identifier = n.identifier;
		serializedNode.childCount = n.childConditions.Count;
		serializedNodes.Add(serializedNode);
		
		// Children are appended right after their parent, in order, which is the layout
		// ReadNodeFromSerializedNodes walks back with its shared index.
		foreach(var c in n.childConditions)
			AddNodeToSerializedNodes(c);
	}
	
	TagCondition ReadNodeFromSerializedNodes(ref int index)
	{
		var serializedNode = serializedNodes[index++];
		var childConditions = new List<TagCondition>();
		for(int i = 0; i != serializedNode.childCount; i++)
			childConditions.Add(ReadNodeFromSerializedNodes(ref index));
	
		return new TagCondition{
			tag = serializedNode.tag,
			amount = serializedNode.amount,
			identifier = serializedNode.identifier,
			childConditions = childConditions,
		};
	}
	
	public void OnBeforeSerialize()
	{
		tags.RemoveNasties();

		serializedNodes = new List<SerializedNode>();
		AddNodeToSerializedNodes(tags);
	}
	
	public void OnAfterDeserialize()
	{
		m_tags = null;
	}

	public bool isValid
	{
		get
		{
			if(serializedNodes == null || serializedNodes.Count == 0)
				return false;
				
			// A container root only counts when it has children; any other root needs a positive
			// tag.
			if(TagCondition.IsContainerTag(serializedNodes[0].tag))
				return serializedNodes[0].childCount > 0;
			
			if(serializedNodes[0].tag <= 0)
				return false;
				
			return true;
		}
	}
	
	float GetChanceForAssetReadNodeFrom(TaggedAsset asset, ref int index)
	{
		float tagChance = 0;
		var serializedNode = serializedNodes[index++];
		int tag = serializedNode.tag;
		int childCount = serializedNode.childCount;
		float amount = serializedNode.amount;
		int serializedIdentifier = serializedNode.identifier;
		// Each branch consumes exactly its childCount subtrees through the shared index. For
		// example, an all node of amount 1 over leaves the asset holds at 0.5 and 0.8 scores 0.4,
		// while an any node over the same leaves sums them to 1.3 before multiplying by its
		// amount.
		if(tag == TagCondition.containerId_all)
		{
			if(childCount == 0)
				tagChance = 0;
			else
			{
				tagChance = amount;
				for(int i = 0; i != childCount; i++)
					tagChance *= GetChanceForAssetReadNodeFrom(asset, ref index);
			}
		}
		else if(tag == TagCondition.containerId_any)
		{
			tagChance = 0;
			for(int i = 0; i != childCount; i++)
				tagChance += GetChanceForAssetReadNodeFrom(asset, ref index);
			tagChance *= amount;
		}
		else if(tag == TagCondition.containerId_not)
		{
			tagChance = 1;
			for(int i = 0; i != childCount; i++)
				tagChance *= GetChanceForAssetReadNodeFrom(asset, ref index);
			// A not node yields its amount only when every child scores zero; with no children the
			// product stays 1, so it gives 0.
			tagChance = tagChance > 0 ? 0 : amount;
		}
		else if(tag > 0)
		{
			// A zero identifier on the node matches any identifier on the asset.
			if(serializedIdentifier == 0 || asset.GetIdentifierForTag(tag) == serializedIdentifier)
				tagChance = asset.GetAmountForTag(tag) * amount;
		}
		return tagChance;
	}
	
	public float GetChanceForAssetOrOneIfInvalid(TaggedAsset asset)
	{
		if(!isValid)
			return 1;
		
		return GetChanceForAsset(asset);
	}
	
	public float GetChanceForAsset(TaggedAsset asset)
	{
		int index = 0;
		return GetChanceForAssetReadNodeFrom(asset, ref index);
	}
}
