/*
 * Builds a tree of tag conditions that scores how well a tagged asset matches. Leaves carry a
 * positive tag; the three negative ids mark any, all and not containers, whose children's scores
 * are combined.
 */
using System.Collections.Generic;
using UnityEngine;
public class TagCondition
{
    public const int containerId_any = -100;
    public const int containerId_all = -101;
    public const int containerId_not = -102;
    public int tag;
    public int identifier;
    public float amount = 1f;

    public List<TagCondition> childConditions = new List<TagCondition>();

    /// <summary>
    /// Every tag at or below −100 counts as a container, including values other than the three
    /// constants.
    /// </summary>
    public static bool IsContainerTag(int tag)
    {
        return tag <= containerId_any;
    }

    public bool IsValid()
    {
        if (IsContainerTag(tag))
        {
            return childConditions.Count > 0;
        }
        if (tag <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Leaves lose any children; non-container children that fail IsValid are removed, and the rest
    /// are cleaned recursively. Container children are kept even when they are empty.
    /// </summary>
    public void RemoveNasties()
    {
        if (!IsContainerTag(tag))
        {
            childConditions.Clear();
        }

        for (int i = 0; i < childConditions.Count;)
        {
            var condition = childConditions[i];
            bool invalid = false;
            if (!IsContainerTag(condition.tag))
            {
                invalid = !condition.IsValid();
            }

            if (invalid)
            {
                childConditions.RemoveAt(i);
            }
            else
            {
                condition.RemoveNasties();
                ++i;
            }
        }

    }

    private float GetChanceForAsset(TaggedAsset asset)
    {
        float result = 0f;

        // All: amount times the product of the child chances, stopping early at 0; with no
        // children the result is 0. Example: amount 2 with children 0.5 and 0.4 gives 0.4.
        if (tag == containerId_all)
        {
            result = childConditions.Count > 0 ? amount : 0f;
            foreach (var condition in childConditions)
            {
                result *= condition.GetChanceForAsset(asset);
                if (result == 0f)
                {
                    break;
                }
            }
        }
        else if (tag == containerId_any)
        {
            // Any: the sum of the child chances times amount, so the result is not capped.
            result = 0f;
            foreach (var condition in childConditions)
            {
                result += condition.GetChanceForAsset(asset);
            }
            result *= amount;
        }
        else if (tag == containerId_not)
        {
            // Not: amount when a child scores 0, otherwise 0; with no children the product stays 1
            // and the result is 0.
            result = 1f;
            foreach (var condition in childConditions)
            {
                result *= condition.GetChanceForAsset(asset);
            }
            if (result > 0f)
            {
                result = 0f;
            }
            else
            {
                result = amount;
            }
        }
        else if (tag > 0)
        {
            // Identifier 0 matches any identifier for the tag; other values must equal the
            // asset's.
            if (identifier == 0 || asset.GetIdentifierForTag(tag) == identifier)
            {
                result = asset.GetAmountForTag(tag) * amount;
            }
        }
        // Tags between −100 and 0, and container ids other than the three constants, fall through
        // to 0.
        return result;
    }
}
