using System;

/// <summary>
/// What one slice (legs, body or head) of a character is: its body properties, where its model
/// loads from, and whether the player has unlocked it, which is kept as an Inventory item.
/// </summary>
[Serializable]
public abstract class CharacterSliceProperties
{
    public float nameTagHeightOffset;

    /// <summary>
    /// Properties of the model's bodies; an entry's name matches every body whose name starts with
    /// it ("Foot" covers FootL and FootR). Transforms with no entry are not bodies.
    /// </summary>
    public Character.NamedBodyProperties[] bodies;

    [NonSerialized]
    public CharacterProperties characterProperties;

    /// <summary>
    /// This slice's place in the turn table's sorted character list.
    /// </summary>
    [NonSerialized]
    public int unlockedIndex;

    public abstract int TypeIndex { get; }

    /// <summary>
    /// The name the model's root body gets, which is also the body the slice joins from.
    /// </summary>
    public abstract string BaseBodyName { get; }

    public abstract CharacterSlice ConstructSlice();

    public string TypeName
    {
        get { return ((CharacterSlice.Type)TypeIndex).ToString(); }
    }

    public int characterIndex
    {
        get { return characterProperties.characterIndex; }
    }

    /// <summary>
    /// 0 while locked; any other value is unlocked (a purchase writes -1, Unlock writes 1).
    /// </summary>
    public InventoryItem unlockedValue
    {
        get { return Inventory.Instance.GetItem("Unlocked_" + characterProperties.name + "_" + TypeName); }
    }

    /// <summary>
    /// Unlocked by default, by its own item, or by owning the character's premium item.
    /// </summary>
    public bool isUnlocked
    {
        get
        {
            InventoryItem premium = Inventory.Instance.GetItem(characterProperties.premiumProductName);
            return characterProperties.unlockedByDefault || unlockedValue.Value != 0 || (premium != null && premium.Bool);
        }
    }

    public void Unlock()
    {
        unlockedValue.Bool = true;
    }

    /// <summary>
    /// "Characters/" + character name + "/" + TypeName, with "_Female" added for the female model.
    /// </summary>
    public string GetPathToModelFile(bool female)
    {
        return "Characters/" + characterProperties.name + "/" + TypeName + (female ? "_Female" : "");
    }

    /// <summary>
    /// The first entry whose name starts the body's name, or null. Male and female models share
    /// the list; a body only one of them has just gets its own entry.
    /// </summary>
    public Character.BodyProperties GetPropertiesForBody(string bodyName, bool female)
    {
        for (int i = 0; bodies != null && i < bodies.Length; i++)
        {
            if (bodyName.StartsWith(bodies[i].name))
            {
                return bodies[i].properties;
            }
        }
        return null;
    }

    public static CharacterSliceProperties GetPropertiesForCharacterAndType(int characterIndex, int sliceTypeIndex)
    {
        CharacterProperties character = CharacterProperties.GetCharacterProperties(characterIndex);
        return character != null ? character.GetPropertiesForSliceType((CharacterSlice.Type)sliceTypeIndex) : null;
    }
}
