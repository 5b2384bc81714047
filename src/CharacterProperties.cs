using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// One character of GlobalReferences.characters: its legs, body and head, rarity, names, unlock
/// rules and store products. A "locked combination" is a bit mask of slice types (bit 0 legs,
/// bit 1 body, bit 2 head) still locked; lockedCombinationProductNames[mask] sells those slices.
/// </summary>
public class CharacterProperties : ScriptableObject
{
    public int rarity;
    public LegsSliceProperties legs;
    public BodySliceProperties body;
    public HeadSliceProperties head;
    public TranslationReference translatedNameKey;
    public TranslationReference translatedPurchaseDescriptionKey;
    public bool unlockedByDefault;
    public bool canBeUnlockedInLauncher;
    public bool dontShowIfFullyLocked;

    /// <summary>
    /// Prefix of every combination product of this character.
    /// </summary>
    public string baseProductName;

    /// <summary>
    /// One product that unlocks the whole character; names starting with "unlock." are never
    /// sold and unlock through their inventory item instead.
    /// </summary>
    public string premiumProductName;
    public string[] lockedCombinationProductNames;

    /// <summary>
    /// The asset's file name, which names its model folder and save keys; JSON data sets the
    /// object name through this.
    /// </summary>
    [SerializeField]
    private string assetName;

    private int index;

    /// <summary>
    /// Set by GlobalReferences when the characters load; it also links the slices back to this
    /// character.
    /// </summary>
    public int characterIndex
    {
        get { return index; }
        set
        {
            index = value;
            if (!string.IsNullOrEmpty(assetName))
            {
                name = assetName;
            }
            for (int i = 0; i < CharacterSlice.NumSliceTypes; i++)
            {
                CharacterSliceProperties slice = GetPropertiesForSliceType((CharacterSlice.Type)i);
                if (slice != null)
                {
                    slice.characterProperties = this;
                }
            }
        }
    }

    public static int NumCharacters
    {
        get { return GlobalReferences.Instance.characters.Length; }
    }

    public static CharacterProperties GetCharacterProperties(int characterIndex)
    {
        return GlobalReferences.Instance.characters.GetElementOrDefault(characterIndex);
    }

    public CharacterSliceProperties GetPropertiesForSliceType(CharacterSlice.Type type)
    {
        switch (type)
        {
            case CharacterSlice.Type.Legs:
                return legs;
            case CharacterSlice.Type.Body:
                return body;
            case CharacterSlice.Type.Head:
                return head;
            default:
                return null;
        }
    }

    /// <summary>
    /// Bit mask of the unlocked slice types; the turn table lists fuller characters first.
    /// </summary>
    public int unlockedCombinationIndex
    {
        get
        {
            int mask = 0;
            for (int i = 0; i < CharacterSlice.NumSliceTypes; i++)
            {
                CharacterSliceProperties slice = GetPropertiesForSliceType((CharacterSlice.Type)i);
                if (slice != null && slice.isUnlocked)
                {
                    mask |= 1 << i;
                }
            }
            return mask;
        }
    }

    public int numSlicesUnlocked
    {
        get
        {
            int count = 0;
            for (int mask = unlockedCombinationIndex; mask != 0; mask >>= 1)
            {
                count += mask & 1;
            }
            return count;
        }
    }

    /// <summary>
    /// The premium product when the character has one (none for "unlock." names), otherwise the
    /// product for that combination; null when there is none or the store has not started.
    /// </summary>
    public Product GetPurchaseProductForLockedCombination(int lockedCombinationIndex)
    {
        string productName = lockedCombinationIndex > 0 ? lockedCombinationProductNames.GetElementOrDefault(lockedCombinationIndex) : null;
        if (Utils.IsNotNullOrEmpty(premiumProductName))
        {
            productName = premiumProductName.StartsWith("unlock.") ? null : premiumProductName;
        }
        return Utils.IsNotNullOrEmpty(productName) ? Inventory.GetProduct(productName) : null;
    }

    public string GetLocalizedPriceForLockedCombination(int lockedCombinationIndex)
    {
        Product product = GetPurchaseProductForLockedCombination(lockedCombinationIndex);
        return product != null ? product.metadata.localizedPriceString : null;
    }
}
