/*
 * Keeps assets spawned under part of the hierarchy consistent by locking, per tag, the identifier
 * first chosen below each of these components. Components chain upward through parentRestrictions.
 * IdentifierWasChosenForTag records a choice at every level that has not chosen yet, and
 * GetActiveTagRestrictions gathers the current locks for asset matching. Disabling a component
 * unlocks its tags.
 */
using UnityEngine;

public class TaggedAssetIdentifierRestrictions : MonoBehaviour
{
	[System.Serializable]
	public class TagRestriction
	{
		public int tag;
		public int forceAlwaysToBeThisIdentifier;
		[System.NonSerialized]
		public int currentlyChosenIdentifier;
	}

	public TagRestriction[] ensureIdentifiersAreSameForTags = new TagRestriction[0];

	bool _hasCachedParent;
	TaggedAssetIdentifierRestrictions _cachedParent;
	
	public TaggedAssetIdentifierRestrictions parentRestrictions
	{
		get
		{
			if(_hasCachedParent == false)
			{
				_hasCachedParent = true;
				// The search starts at the parent because GetComponentInParent also checks the
				// object itself and would return this component.
				_cachedParent = transform.parent != null ? transform.parent.GetComponentInParent<TaggedAssetIdentifierRestrictions>() : null;
			}
				
			return _cachedParent;
		}
	}

	public static void IdentifierWasChosenForTag(Transform transform, int tag, int identifier)
	{
		var parentRestrictions = transform.GetComponentInParent<TaggedAssetIdentifierRestrictions>();
		while(parentRestrictions != null)
		{
			foreach(var restriction in parentRestrictions.ensureIdentifiersAreSameForTags)
			{
				if(restriction.tag == tag)
				{
					// Only the first identifier sticks; later choices leave it alone until
					// OnDisable resets it.
					if(restriction.currentlyChosenIdentifier == 0)
						restriction.currentlyChosenIdentifier = identifier;
					
					// matching restrictions only apply to the parent we are at
					break;
				}
			}
				
			parentRestrictions = parentRestrictions.parentRestrictions;
		}
	}
	
	static RestrictedTagIdentifiers s_singleRestrictionsResult = new RestrictedTagIdentifiers();
	public static RestrictedTagIdentifiers GetActiveTagRestrictions(Transform transform)
	{
		GetActiveTagRestrictions(transform, ref s_singleRestrictionsResult);
		// The returned object is shared and is overwritten by the next call.
		return s_singleRestrictionsResult;
	}

	public static void GetActiveTagRestrictions(Transform transform, ref RestrictedTagIdentifiers result)
	{
		// Rebuild the current ones
		result.Clear();
	
		if(transform != null)
		{
			var parentRestrictions = transform.GetComponentInParent<TaggedAssetIdentifierRestrictions>();
			while(parentRestrictions != null)
			{
				foreach(var restriction in parentRestrictions.ensureIdentifiersAreSameForTags)
				{
					// A forced restriction replaces an unforced one for the same tag found closer.
					// Otherwise the nearest restriction with a chosen identifier wins, and
					// unchosen ones, with identifier zero, are skipped so that a farther lock can
					// apply.
					bool wasForcedOnce = restriction.forceAlwaysToBeThisIdentifier != 0;
					if(wasForcedOnce)
						restriction.currentlyChosenIdentifier = restriction.forceAlwaysToBeThisIdentifier;

					result.AddTagIdentifier(restriction.tag, restriction.currentlyChosenIdentifier, wasForcedOnce);
				}
					
				parentRestrictions = parentRestrictions.parentRestrictions;
			}
		}
	}

	void OnDisable()
	{
		_hasCachedParent = false;
		_cachedParent = null;

		// We're deactivating - allow new ones to be chosen
		foreach(var restriction in ensureIdentifiersAreSameForTags)
			restriction.currentlyChosenIdentifier = 0;
	}
}
