/*
 * Checks the prize launcher: the WinAPrize button appears only with enough coins, a launch that
 * can pay unlocks one slice of character 1, and a repeat piece only follows a new one. Launch puts
 * the coins in place and opens the launcher directly, then returns the screen text after 180
 * frames.
 */
using UnityEngine;
using Xunit;

public class LauncherTests
{
    static CharacterProperties Dot
    {
        get { return CharacterProperties.GetCharacterProperties(1); }
    }

    static string Launch(TestGame test, int coins)
    {
        Inventory.Instance.Coins.Value = coins;
        test.game.IsInLauncherSelect = true;
        return test.Run("frames 180", "show");
    }

    [Fact]
    public void WinAPrizeIsOfferedWithEnoughCoinsAndTheLaunchGivesAPiece()
    {
        var test = MenuTests.DeadAtTheMenu();
        Assert.DoesNotContain("button: WinAPrize", test.Run("show"));

        test.Run("option Give100Coins", "frames 30");
        Assert.Contains("button: WinAPrize", test.Run("show"));
        test.Run("click WinAPrize", "frames 180");
        var shown = test.Run("show");
        Assert.Contains("text: New piece!", shown);
        Assert.Contains("text: 1 of 3 unlocked", shown);
        Assert.Equal(0, Inventory.Instance.Coins.Value);
        Assert.Equal(1, Dot.numSlicesUnlocked);

        test.Run("hold 2", "frames 60");
        Assert.False(test.game.IsInLauncherSelect);
    }

    [Fact]
    public void LaunchSpendsTheCoinsAndUnlocksAPieceOnlyWithEnoughCoins()
    {
        var test = MenuTests.DeadAtTheMenu();
        var inventory = Inventory.Instance;
        // One coin short: the launcher closes with the coins, slices and purchase count untouched.
        Launch(test, MainButtons.coinsNeededForNextPrize - 1);
        Assert.False(test.game.IsInLauncherSelect);
        Assert.Equal(MainButtons.coinsNeededForNextPrize - 1, inventory.Coins.Value);
        Assert.Equal(0, Dot.numSlicesUnlocked);
        Assert.Equal(0, inventory.WinAPrizePurchaseCount.Value);

        // The stored seed for the next unlock must be replaced once a launch succeeds.
        int seed = inventory.RandomValueForNextCharacterUnlock.Value;
        Launch(test, MainButtons.coinsNeededForNextPrize + 5);
        // Worked: coinsNeededForNextPrize + 5 in, 5 left, so a launch costs exactly the price.
        Assert.Equal(5, inventory.Coins.Value);
        Assert.Equal(1, Dot.numSlicesUnlocked);
        Assert.Equal(1, inventory.CharacterUnlockCount.Value);
        Assert.Equal(1, inventory.WinAPrizePurchaseCount.Value);
        Assert.NotEqual(seed, inventory.RandomValueForNextCharacterUnlock.Value);
    }

    [Fact]
    public void ARepeatedPieceComesOnlyAfterANewOneAndPaysSomeCoinsBack()
    {
        var test = MenuTests.DeadAtTheMenu();
        var inventory = Inventory.Instance;
        Dot.GetPropertiesForSliceType(CharacterSlice.Type.Legs).Unlock();
        // Both counts at 1 mark the last repeat as already given at this unlock count, so this
        // launch must bring a new piece, making 2 of 3.
        inventory.CharacterUnlockCount.Value = 1;
        inventory.LastGotRepeatAtUnlockCount.Value = 1;
        Assert.Contains("text: New piece!", Launch(test, 100));
        Assert.Equal(2, Dot.numSlicesUnlocked);

        test.Run("hold 2", "frames 60");
        Dot.GetPropertiesForSliceType(CharacterSlice.Type.Body).Unlock();
        Dot.GetPropertiesForSliceType(CharacterSlice.Type.Head).Unlock();
        // With all three slices unlocked only a repeat can come; it moves
        // LastGotRepeatAtUnlockCount up to the current count and leaves 25 of the 100 coins after
        // the payback.
        Assert.Contains("text: You already have this", Launch(test, 100));
        Assert.Equal(inventory.CharacterUnlockCount.Value, inventory.LastGotRepeatAtUnlockCount.Value);
        Assert.Equal(25, inventory.Coins.Value);
    }
}
