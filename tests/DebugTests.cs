/*
 * Drives the debug panel options and the debug keys through TestGame commands and checks what they
 * change in the static Inventory. The first test moves coins, distance, costume locks, language
 * and the free-gift timer one way and back, then resets progress. The second forces the revive
 * offer after a death and revives with Home. The third records steps, replays them from the
 * standing pose, and tries the coin, language and cursor keys.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class DebugTests
{
    /// <summary>
    /// The Legs slice of character 1, which the costume options unlock and lock along with the
    /// rest.
    /// </summary>
    static CharacterSliceProperties DotLegs
    {
        get { return CharacterProperties.GetCharacterProperties(1).GetPropertiesForSliceType(CharacterSlice.Type.Legs); }
    }

    [Fact]
    public void PanelActionsChangeTheProgress()
    {
        var test = new TestGame();
        test.Run("option Give100Coins", "option DistancePlus100", "option UnlockAllCostumes", "option CycleLanguage", "frames 10");
        Assert.Equal(100, Inventory.Instance.Coins.Value);
        Assert.Equal(100, Inventory.Instance.DistanceReached.Value);
        Assert.True(DotLegs.isUnlocked);
        Assert.Equal(1, Inventory.Instance.CurrentLanguage.Value);

        Inventory.Instance.TimeOfNextFreeGift.TimeUntil = TimeSpan.FromHours(1);
        test.Run("option MakeNextDeliveryAvailableIn10Seconds");
        // The range leaves up to a second for time passing between the option and the read.
        Assert.InRange(Inventory.Instance.TimeOfNextFreeGift.TimeUntil.TotalSeconds, 9, 10);
        test.Run("option MakeNextDeliveryAvailable", "option LockAllCostumes", "option DistanceMinus100", "frames 10");
        Assert.True(Inventory.CanOpenNextFreeGift);
        Assert.False(DotLegs.isUnlocked);
        Assert.Equal(0, Inventory.Instance.DistanceReached.Value);

        test.Run("option ResetProgress", "frames 10");
        Assert.Equal(0, Inventory.Instance.Coins.Value);
        Assert.Equal(-1, Inventory.Instance.CurrentLanguage.Value);
        Assert.False(test.game.HasPlayerDied);
    }

    [Fact]
    public void ForcedReviveOptionIsOfferedAndHomeRevives()
    {
        var test = new TestGame();
        Inventory.Instance.TimeOfLastAdWatch.TimeSince = TimeSpan.Zero; // no video revive, which would hide the coins 1 time in 6
        try
        {
            // Key C adds 100 coins, as the last test shows; the death the next check expects comes
            // from the long hold and the frames after it.
            test.Run("option ForceAlwaysShowReviveOption true", "option DistancePlus100", "key C", "frames 30", "hold 200", "frames 100");
            Assert.True(test.game.HasPlayerDied);
            Assert.Contains("button: RevivePay", test.Run("show"));

            test.Run("key Home", "frames 600");
            Assert.False(test.game.HasPlayerDied);
            Assert.Equal(1, Inventory.Instance.RevivesUsed.Value);
        }
        finally
        {
            // DebugOptions is static, so the flag is put back even when an assert fails, keeping
            // it out of later tests.
            DebugOptions.ForceAlwaysShowReviveOption = false;
        }
    }

    static Vector3[] Feet()
    {
        return BiPed.Instance.feet.Select(f => f.transform.position).ToArray();
    }

    [Fact]
    public void KeysRecordAndReplayStepsAndGiveCoinsLanguageAndCursor()
    {
        var test = new TestGame();
        var standing = Feet();
        test.Run("key R", "frames 30", "hold 15", "frames 10", "hold 15", "frames 10");
        Assert.NotEqual(standing, Feet());

        test.Run("key P", "frames 1");
        // Feet are compared with Vector3.Equals, which is exact, so one frame of replay must put
        // every foot back on its recorded standing position bit for bit.
        Assert.Equal(standing, Feet());
        test.Run("frames 60");
        Assert.NotEqual(standing, Feet());

        test.Run("key C", "key L", "key M");
        Assert.Equal(100, Inventory.Instance.Coins.Value);
        Assert.Equal(1, Inventory.Instance.CurrentLanguage.Value);
        Assert.False(Cursor.visible);
        test.Run("key M");
        Assert.True(Cursor.visible);
    }
}
