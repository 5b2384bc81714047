/*
 * Checks that the selected character, Pip, has two feet, shoulders and a head, and that an
 * unlocked slice of character 1 survives a prefs reload.
 */
using UnityEngine;
using Xunit;

public class CharacterTests
{
    [Fact]
    public void SelectedCharacterIsBuiltFromItsDataOnThePlaceholderModels()
    {
        new TestGame();
        var legs = BiPed.Instance;
        Assert.Equal(2, legs.feet.Length);
        Assert.NotNull(legs.desiredBodySlice.Shoulders);
        Assert.NotNull(legs.desiredHeadSlice.Head);
        Assert.Equal("Pip", legs.properties.characterProperties.name);
    }

    [Fact]
    public void UnlockedSliceIsSavedAndReadBackAfterANewGeneration()
    {
        var test = new TestGame();
        var prize = CharacterProperties.GetCharacterProperties(1);
        var legs = prize.GetPropertiesForSliceType(CharacterSlice.Type.Legs);
        Assert.False(legs.isUnlocked);

        legs.Unlock();
        // Goes through the PlayerPrefsPath setter and reloads the inventory; afterwards the slice
        // must still read as unlocked, and Head, never unlocked, must not.
        EngineHost.PlayerPrefsPath = EngineHost.PlayerPrefsPath;
        Inventory.Instance.Reload();
        Assert.True(legs.isUnlocked);
        Assert.False(prize.GetPropertiesForSliceType(CharacterSlice.Type.Head).isUnlocked);
    }
}
