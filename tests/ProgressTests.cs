/*
 * Checks what a player's progress looks like after the game starts again and how saved data is
 * read back. Restart clears Inventory's private static _instance by reflection and then builds a
 * TestGame on the same PlayerPrefs file, so the Inventory used afterwards is a new one that reads
 * that file. The tests cover a full restart with coins, best score, unlocks and character, a wipe
 * when the saved version is below 2, item caching until Reload, and a gift link with an unknown
 * prefix being discarded.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    /// <summary>
    /// Ends the game and starts it again on the same PlayerPrefs file, as a new process would: a
    /// new Inventory reads the file.
    /// </summary>
    static TestGame Restart()
    {
        typeof(Inventory).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return new TestGame(prefsPath: EngineHost.PlayerPrefsPath);
    }

    [Fact]
    public void ProgressIsThereWhenTheGameStartsAgain()
    {
        var test = new TestGame();
        test.Run("key C", "option DistancePlus100", "option UnlockAllCostumes", "frames 30", "hold 200", "frames 400");
        test.Run("click CharacterSelect", "frames 120", "tap 200 600", "frames 120", "click Accept", "frames 60", "key L");
        var userId = Inventory.Instance.UserID;
        // The ID is four letter-digit pairs, for example A1B2C3D4, and must be the same after the
        // restart.
        Assert.Matches("^([A-Z][0-9]){4}$", userId);

        var again = Restart();
        var shown = again.Run("show");
        Assert.Contains("counter: CoinCounter 100", shown);
        Assert.Contains("text: Untranslated French BestScore", shown);
        Assert.Equal(100, Inventory.Instance.DistanceReached.Value);
        Assert.True(CharacterProperties.GetCharacterProperties(1).GetPropertiesForSliceType(CharacterSlice.Type.Head).isUnlocked);
        Assert.Equal("Dot", BiPed.Instance.properties.characterProperties.name);
        Assert.Equal(userId, Inventory.Instance.UserID);
    }

    [Fact]
    public void ASavedVersionBelowTwoIsWipedOnStart()
    {
        new TestGame();
        var userId = Inventory.Instance.UserID;
        // Written straight to PlayerPrefs, so only a new Inventory that reads the file will see
        // 50.
        PlayerPrefs.SetInt("Coins", 50);
        Restart();
        Assert.Equal(50, Inventory.Instance.Coins.Value);
        Assert.Equal(userId, Inventory.Instance.UserID);

        // A saved Version of 1 makes the next start wipe coins, write Version 2 and make a new
        // user ID.
        PlayerPrefs.SetInt("Version", 1);
        Restart();
        Assert.Equal(0, Inventory.Instance.Coins.Value);
        Assert.Equal(2, Inventory.Instance.Version.Value);
        Assert.NotEqual(userId, Inventory.Instance.UserID);
    }

    [Fact]
    public void AnItemIsReadFromPlayerPrefsAgainOnlyAfterANewGeneration()
    {
        new TestGame();
        var coins = Inventory.Instance.Coins;
        coins.Value = 5;
        // The item keeps its cached 5 even though the stored value is now 9.
        PlayerPrefs.SetInt("Coins", 9);
        Assert.Equal(5, coins.Value);

        // Reload reads 9 back into the same item and leaves the stored 9 in place rather than
        // writing 5 over it.
        Inventory.Instance.Reload();
        Assert.Equal(9, coins.Value);
        Assert.Equal(9, PlayerPrefs.GetInt("Coins"));
    }

    [Fact]
    public void AGiftLinkWithAnotherPrefixIsDroppedAndChangesNothing()
    {
        var test = new TestGame();
        var gift = "{\"userid\":\"" + Inventory.Instance.UserID + "\",\"uniqueGift\":\"g1\",\"Coins\":\"100\"}";
        // The payload is a Base64 JSON gift for this user, behind a prefix other than the game's
        // own.
        PlayerPrefs.SetString("url", "otherapp://" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(gift)));
        test.Run("frames 2");
        // The url key is removed and no g1 key is written, so the gift is neither applied nor
        // marked as used.
        Assert.False(PlayerPrefs.HasKey("url"));
        Assert.False(PlayerPrefs.HasKey("g1"));
        Assert.Equal(0, Inventory.Instance.Coins.Value);
    }
}
