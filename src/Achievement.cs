using System;

/// <summary>
/// One achievement. It unlocks once every requirement's inventory item has reached its minimum and,
/// when Achievements has a static "id + IsUnlocked" method, that method returns true.
/// </summary>
[Serializable]
public class Achievement
{
    public delegate bool IsUnlocked();

    [Serializable]
    public class Requirement
    {
        public string inventoryItemName;
        public int minimumValue;
        public InventoryItem inventoryItem { get { return Inventory.Instance.GetItem(inventoryItemName); } }
    }

    public string id;
    public string androidId;
    public Requirement[] requirements = new Requirement[0];

    [NonSerialized]
    public IsUnlocked isUnlockedMethod;
    [NonSerialized]
    public InventoryItem unlockedSaveValue;
    [NonSerialized]
    public bool hasUnlockedThisSession;
}
