/*
 * Exercises the store, premium packs, the onesie offer, revives, rewarded ads, free gifts,
 * leaderboards, achievements, nearby scores and the run recorder. The tests steer the test doubles
 * directly: CompleteNextPurchaseForTest makes the next purchase paid, HZIncentivizedAd.Fetch makes
 * an ad available and DebugOptions.ForceAlwaysShowReviveOption forces the revive menu. Because
 * that option is static it is always reset in a finally block, so a failed assertion does not
 * leave it on for later tests. Died, given an existing game or making a new one through NewGame,
 * ends a run by a forced stretch death and waits for the end menu before the test acts.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServicesTests
{
    /// <summary>
    /// Read each time, so it refers to whichever Inventory instance exists at that moment.
    /// </summary>
    static Inventory inventory { get { return Inventory.Instance; } }

    // Inventory outlives a test, and registers its premium products with the store only once.
    static TestGame NewGame(string scoresPath = null)
    {
        inventory.premiumItems.Clear();
        return new TestGame(scoresPath: scoresPath);
    }

    // Past the tutorial, one step, then the game's own stretch death, and on to the end menu.
    static TestGame Died(TestGame test = null)
    {
        test = test ?? NewGame();
        // Skips the tutorial, steps once and lets five frames pass.
        test.Run("option DistancePlus100", "frames 30", "hold 20", "frames 5");
        BiPed.Instance.FallOver(BiPed.DeathType.Stretch);
        // Lets the death play out and the end menu come up.
        test.Run("frames 300");
        return test;
    }

    [Fact]
    public void StoreListsPricesAndRefusesAnUnpaidPurchase()
    {
        NewGame();
        var product = Inventory.GetProduct("character.moss.1");
        // The store double reports a localized price for each product.
        Assert.Equal("$0.99", product.metadata.localizedPriceString);

        inventory.PurchaseProduct(product);
        // An unpaid purchase changes nothing, and the purchase UI can be used again.
        Assert.True(inventory.canInteractWithPurchaseUI);
        Assert.False(CharacterProperties.GetCharacterProperties(2).GetPropertiesForSliceType(CharacterSlice.Type.Legs).isUnlocked);
    }

    [Fact]
    public void CompletedPurchasesUnlockTheirCombinationOrPremiumItem()
    {
        NewGame();
        var moss = CharacterProperties.GetCharacterProperties(2);
        UnityPurchasing.CompleteNextPurchaseForTest();
        inventory.PurchaseProduct(Inventory.GetProduct("character.moss.5"));
        // This product unlocks Moss's legs and head but not its body.
        Assert.True(moss.GetPropertiesForSliceType(CharacterSlice.Type.Legs).isUnlocked);
        Assert.False(moss.GetPropertiesForSliceType(CharacterSlice.Type.Body).isUnlocked);
        Assert.True(moss.GetPropertiesForSliceType(CharacterSlice.Type.Head).isUnlocked);

        UnityPurchasing.CompleteNextPurchaseForTest();
        inventory.PurchaseProduct(Inventory.GetProduct("character.moneybags"));
        Assert.True(Game.CoinDoublerOwned);
        int bags = 0;
        // Counts coin bags on every crack from just behind 0 to the end of the list.
        for (var crack = Ground.Instance.ClosestCrackAfterPosition(-0.01f); crack != null; crack = crack.nextCrack)
        {
            bags += crack.isCoinBag ? 1 : 0;
        }
        // Buying moneybags turns on the coin doubler and puts from one to three coin bags on the
        // ground.
        Assert.InRange(bags, 1, 3);

        UnityPurchasing.CompleteNextPurchaseForTest();
        inventory.PurchaseProduct(Inventory.GetProduct("packs.onesiestarter"));
        // The starter pack adds 300 coins to a balance that starts at 0.
        Assert.Equal(300, inventory.Coins.Value);
    }

    [Fact]
    public void OnesieOfferOpensClosesAndSellsThePack()
    {
        var test = Died();
        // Two character unlocks make the offer eligible, as the next test shows.
        inventory.CharacterUnlockCount.Value = 2;
        test.Run("click CharacterSelect", "frames 120", "click Back", "frames 120", "click Play", "frames 60", "click OnesieOffer", "frames 120");
        Assert.Equal(InGameUpsellState.OnesiePack, test.game.inGameUpsellState);
        // Opening the offer counts one view.
        Assert.Equal(1, inventory.OnesiePackViews.Value);

        // An unpaid buy leaves the offer open, showing its price, and the pack unowned.
        Assert.Contains("text: $0.99", test.Run("click OnesieBuy", "show"));
        Assert.False(inventory.OnesieStarterPackOwned.Bool);
        test.Run("click OnesieBack", "frames 120");
        Assert.Equal(InGameUpsellState.None, test.game.inGameUpsellState);

        test.Run("click OnesieOffer", "frames 120");
        UnityPurchasing.CompleteNextPurchaseForTest();
        test.Run("click OnesieBuy", "frames 120");
        Assert.True(inventory.OnesieStarterPackOwned.Bool);
        // A paid buy grants the pack and its 300 coins and closes the offer.
        Assert.Equal(300, inventory.Coins.Value);
        Assert.Equal(InGameUpsellState.None, test.game.inGameUpsellState);
    }

    [Fact]
    public void OnesieOfferNeedsUnlocksAndAPauseBetweenViews()
    {
        new TestGame();
        // No offer with too few character unlocks.
        Assert.False(OnesieUpsell.ShowOnesieUpsell());
        inventory.CharacterUnlockCount.Value = 2;
        Assert.True(OnesieUpsell.ShowOnesieUpsell());
        UnityEngine.Object.DestroyImmediate(OnesieUpsell.ActiveInstance.gameObject);
        // Just after a view the offer is refused again.
        Assert.False(OnesieUpsell.ShowOnesieUpsell());
        inventory.OnesiePackLastViewedAtTime.TimeSince = TimeSpan.FromMinutes(1);
        // A minute since the last view is enough for it to show again.
        Assert.True(OnesieUpsell.ShowOnesieUpsell());
        UnityEngine.Object.DestroyImmediate(OnesieUpsell.ActiveInstance.gameObject);
        inventory.OnesiePackViews.Value = 8;
        inventory.OnesiePackLastViewedAtTime.TimeSince = TimeSpan.FromHours(1);
        // After 8 views it stays refused even an hour after the last one.
        Assert.False(OnesieUpsell.ShowOnesieUpsell());
    }

    [Fact]
    public void PayingForAReviveRewindsThePlayerToLife()
    {
        var test = NewGame();
        test.Run("key C");
        inventory.TimeOfLastAdWatch.TimeSince = TimeSpan.Zero; // no video revive, which would hide the coins 1 time in 6
        DebugOptions.ForceAlwaysShowReviveOption = true;
        try
        {
            Died(test);
            Assert.Contains("button: RevivePay", test.Run("show"));
            // Pays for the revive and gives the rewind 900 frames to bring the player back.
            test.Run("click RevivePay", "frames 900");
        }
        finally
        {
            DebugOptions.ForceAlwaysShowReviveOption = false;
        }
        Assert.False(test.game.HasPlayerDied);
        // The revive takes coins from the balance, leaving 60 here, and is counted once.
        Assert.Equal(60, inventory.Coins.Value);
        Assert.Equal(1, inventory.RevivesUsed.Value);
        // The crack ahead of the back heel is filled in after the revive.
        Assert.True(Ground.Instance.ClosestCrackAfterPosition(BiPed.Instance.backFoot.heelPos.z).isFilledIn);
    }

    [Fact]
    public void ReviveCostsMoreForHigherScoresAndTooFewCoinsPayNothing()
    {
        var test = NewGame();
        var buttons = test.game.mainButtons;
        Assert.Equal(40, buttons.GetReviveCoinCostForScore(100));
        Assert.Equal(40, buttons.GetReviveCoinCostForScore(149));
        // Cost follows the score: 100 and 149 both cost 40, 250 costs 100.
        Assert.Equal(100, buttons.GetReviveCoinCostForScore(250));

        DebugOptions.ForceAlwaysShowReviveOption = true;
        try
        {
            Died(test);
            // An ad is made available so the revive menu is offered.
            Heyzap.HZIncentivizedAd.Fetch();
            Assert.True(buttons.shouldShowReviveMenu);
            test.Run("click RevivePay", "frames 10");
            // With no coins RevivePay does nothing and the death is not reversed.
            Assert.False(BiPed.Instance.isReversingDeath);
            test.Run("click ReviveSkip", "frames 10");
            // Skip closes the revive menu.
            Assert.False(buttons.shouldShowReviveMenu);
        }
        finally
        {
            DebugOptions.ForceAlwaysShowReviveOption = false;
        }
    }

    [Fact]
    public void ReviveByVideoPlaysTheAdAtTheNextEndOfRunWithoutCoins()
    {
        var test = NewGame();
        Heyzap.HZIncentivizedAd.Fetch();
        DebugOptions.ForceAlwaysShowReviveOption = true;
        try
        {
            Died(test);
            test.Run("click ReviveVideo", "frames 900");
        }
        finally
        {
            DebugOptions.ForceAlwaysShowReviveOption = false;
        }
        Assert.False(test.game.HasPlayerDied);
        // The video revive brings the player back without counting the ad yet.
        Assert.Equal(0, inventory.AdsWatched.Value);

        BiPed.Instance.FallOver(BiPed.DeathType.Stretch);
        test.Run("frames 400");
        // The ad is counted at the next end of a run, and no coins are paid for it.
        Assert.Equal(1, inventory.AdsWatched.Value);
        Assert.Equal(0, inventory.Coins.Value);
    }

    [Fact]
    public void WatchingARewardedAdAddsItsCoins()
    {
        var test = NewGame();
        // These counts and the gift due in an hour are set before the run ends; the test then
        // clicks WatchAd on the end menu.
        inventory.WinAPrizePurchaseCount.Value = 1;
        inventory.GiftsOpened.Value = 1;
        inventory.TimeOfNextFreeGift.TimeUntil = TimeSpan.FromHours(1);
        Heyzap.HZIncentivizedAd.Fetch();
        Died(test);
        test.Run("click WatchAd", "frames 200");
        Assert.Equal(20, inventory.Coins.Value);
        Assert.Equal(1, inventory.AdsWatched.Value);
        // One ad pays 20 coins and stamps the time of the last watch as now.
        Assert.InRange(inventory.TimeOfLastAdWatch.TimeSince.TotalMinutes, 0, 1);
    }

    [Fact]
    public void FreeGiftDeliveryPaysOutAndStartsTheNextCountdown()
    {
        var test = Died();
        test.Run("click FreeGift", "frames 300");
        // The first delivery pays 100 coins and counts one gift opened.
        Assert.Equal(100, inventory.Coins.Value);
        Assert.Equal(1, inventory.GiftsOpened.Value);
        var shown = test.Run("show");
        Assert.Contains("text: Next delivery in 1:5", shown);
        // After delivery the countdown shows instead of the FreeGift button.
        Assert.DoesNotContain("button: FreeGift", shown);
    }

    [Fact]
    public void GiftTimerStepsUpAndTheReminderIsOfferedOnce()
    {
        var test = Died();
        var truck = test.game.mainButtons.deliveryTruck;
        // Countdown in minutes after each delivery; it stops growing at 360.
        double[] minutes = { 2, 20, 60, 180, 360, 360 };
        foreach (var expected in minutes)
        {
            truck.AwardCoins();
            // Each delivery sets the next one up to 0.1 minutes below the expected countdown.
            Assert.InRange(inventory.TimeOfNextFreeGift.TimeUntil.TotalMinutes, expected - 0.1, expected);
            int opened = inventory.GiftsOpened.Value;
            truck.AwardCoins();
            // A second AwardCoins before the delivery is due opens no gift.
            Assert.Equal(opened, inventory.GiftsOpened.Value);
            // The debug option makes the next delivery due at once.
            test.Run("option MakeNextDeliveryAvailable");
        }
        Assert.True(inventory.HasRegisteredForNotifications.Bool);
        Assert.True(test.game.mainButtons.shouldShowSetReminderMenu);
        // The reminder question is answered No, and the menu then stays closed.
        test.Run("frames 400", "click ReminderNo");
        Assert.False(test.game.mainButtons.shouldShowSetReminderMenu);
    }

    [Fact]
    public void ScoresGoToTheSocialPlatformAndAKeptBetterScoreBringsAGhost()
    {
        var board = Leaderboards.GetLeaderboardID(Leaderboards.DistanceReached);
        var scores = Path.Combine(Path.GetTempPath(), "scores-" + Guid.NewGuid() + ".json");
        // The fake score store is a JSON file holding one friend's score of 610 on the distance
        // board.
        File.WriteAllText(scores, "[{\"board\": \"" + board + "\", \"userID\": \"friend\", \"userName\": \"Robin\", \"value\": 610}]");
        var test = NewGame(scores);
        inventory.DistanceReached.Value = 500;
        Died(test);
        Assert.True(Leaderboards.IsAuthenticated);
        long kept = 0;
        // kept is read right after LoadScores, so the callback must have run by then; it picks the
        // local user's entry.
        Social.LoadScores(board, scores => kept = Array.Find(scores, s => s.userID == Social.localUser.id).value);
        // The local user's kept score is at least the distance of 500 reached.
        Assert.True(kept >= inventory.DistanceReached.Value);

        test.game.otherPlayers.CheckShouldSpawnNextDancer();
        // After the check, a ghost labelled with the friend's name and a best of 0 is shown.
        Assert.Contains("text: Robin\nBest: 0", test.Run("frames 2", "show"));
    }

    [Fact]
    public void AchievementsUnlockWhenTheirRequirementsHoldAndAreSaved()
    {
        Died();
        var play10 = Array.Find(Achievements.Instance.achievements, a => a.id == "Play10Games");
        inventory.Games.Value = 9;
        Achievements.Instance.CheckAchievements();
        // Nine games are not enough; at ten the achievement is saved to PlayerPrefs as 1.
        Assert.False(play10.unlockedSaveValue.Bool);
        inventory.Games.Value = 10;
        Achievements.Instance.CheckAchievements();
        Assert.Equal(1, PlayerPrefs.GetInt("AchievementUnlocked_Play10Games"));
    }

    [Fact]
    public void NearbyScoresAreAdvertisedAndHeard()
    {
        // A fresh temporary folder stands for the radio, so packets from other tests are not read.
        BluetoothLE.NearbyRadio.Folder = Path.Combine(Path.GetTempPath(), "radio-" + Guid.NewGuid());
        var test = Died();
        var own = Directory.GetFiles(BluetoothLE.NearbyRadio.Folder);
        Assert.Single(own);
        // The run writes one packet whose first two bytes, read as a little-endian Int16, hold the
        // score.
        Assert.Equal(Score.Instance.score, BitConverter.ToInt16(File.ReadAllBytes(own[0]), 0));

        File.WriteAllBytes(Path.Combine(BluetoothLE.NearbyRadio.Folder, "other.packet"), new byte[] { 42, 0, 0, 0, 0 });
        // A packet from another player beginning with 42 is shown as a nearby score of 42.
        Assert.Contains("text: Player nearby got 42", test.Run("frames 2", "show"));
        // A packet with different leading bytes is shown as the nearby player's distance instead.
        File.WriteAllBytes(Path.Combine(BluetoothLE.NearbyRadio.Folder, "other.packet"), new byte[] { 0xF6, 0xFF, 0, 0, 0 });
        Assert.Contains("text: Player nearby is on 10", test.Run("frames 2", "show"));
    }

    [Fact]
    public void RunIsRecordedFromItsFirstStepAndSavedAsAGif()
    {
        var test = NewGame();
        var recorder = test.game.mainButtons.gameplayRecorder;
        // Nothing is recorded until the first step.
        Assert.False(recorder.IsRecording);
        test.Run("option DistancePlus100", "frames 30", "hold 20");
        Assert.True(recorder.IsRecording);

        var path = Path.Combine(Path.GetTempPath(), "tmp.gif");
        File.Delete(path);
        BiPed.Instance.FallOver(BiPed.DeathType.Stretch);
        // Upload is asked for while the run is ending; recording still goes on 60 frames later.
        recorder.Upload();
        test.Run("frames 60");
        Assert.True(recorder.IsRecording);
        test.Run("frames 240");
        Assert.True(recorder.HasSaved);
        // Saved to tmp.gif in the temporary folder, which must begin with the GIF signature.
        Assert.Equal("GIF8", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 4));
    }
}
