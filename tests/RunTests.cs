/*
 * Plays runs frame by frame and checks stepping, scoring, the coins paid past the tutorial, deaths
 * on cracks, by stretching and by cars, TNT cracks and the New best message. Step acts like a
 * player: it holds Space, predicts each frame where the lifted foot would land, and lets go once
 * that landing is on the next slab or, with onCrack, past the middle of the crack ahead.
 * WalkPastTheTutorial repeats Step until the distance passes 20, and AddCar builds a car for the
 * crossing tests. Most checks read the BiPed, Ground, Score and Inventory singletons right after a
 * run of frames.
 */
using System.Globalization;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;
using Xunit;

public class RunTests
{
    /// <summary>
    /// Steps as a player does: holds the step input until the lifted foot would land on the slab
    /// after the other foot's (or, onCrack, across the next crack ahead of it), lets go and waits for
    /// it to land.
    /// </summary>
    static void Step(bool onCrack = false)
    {
        var legs = BiPed.Instance;
        var ground = Ground.Instance;
        Input.SetKey(KeyCode.Space, true);
        // At most 120 frames of holding; if no release point is found in that time the foot is let
        // go anyway.
        for (int frame = 0; frame < 120; frame++)
        {
            EngineHost.Frame();
            var foot = legs.currentFoot;
            // While the lifted foot is still on the ground there is no landing to predict.
            if (foot.isAttachedToGround)
            {
                continue;
            }
            // Predicted landing of the lifted foot if it were released now.
            float z = Foot.CalculateLanding(foot).solePos.z;
            float other = foot.otherFoot.solePos.z;
            // The crack to land on is the first one past the other foot's toe, taken as its sole
            // plus one foot length.
            var hole = ground.ClosestCrackAfterPosition(other + foot.footLength);
            var on = ground.FurthestCrackBeforePosition(other);
            // The slab starts at the far edge of the first crack ahead of the other foot: the
            // crack behind it gives that through nextCrack, or, with none behind, the first crack
            // after it.
            var slab = on == null ? ground.ClosestCrackAfterPosition(other) : on.nextCrack;
            // Worked example: with slab.maxPos 4 and length 2 the foot is released for a landing
            // between 4.25 and 5.75; with a crack from 6.0 to 6.4, onCrack releases once the
            // landing passes 6.1.
            if (onCrack ? z > (hole.minPos + hole.maxPos) * 0.5f - 0.1f : z > slab.maxPos + 0.25f && z < slab.maxPos + slab.length - 0.25f)
            {
                break;
            }
        }
        Input.SetKey(KeyCode.Space, false);
        // Waits up to 60 frames until both feet are down or the player has fallen.
        for (int frame = 0; frame < 60 && !legs.hasFallenOver && !(legs.feet[0].isAttachedToGround && legs.feet[1].isAttachedToGround); frame++)
        {
            EngineHost.Frame();
        }
        EngineHost.Frame();
    }

    static void WalkPastTheTutorial()
    {
        // At most 40 steps; stops as soon as the distance reached is above 20.
        for (int step = 0; step < 40 && Inventory.Instance.DistanceReached.Value <= 20; step++)
        {
            Step();
        }
    }

    [Fact]
    public void HoldingLiftsAFootAndLettingGoPutsItDownAhead()
    {
        var test = new TestGame();
        var legs = BiPed.Instance;
        float start = legs.inFrontFoot.solePos.z;
        // Two holds with pauses between them make two steps.
        test.Run("hold 20", "frames 20", "hold 30", "frames 20");

        Assert.False(legs.hasFallenOver);
        Assert.True(legs.feet[0].isAttachedToGround && legs.feet[1].isAttachedToGround);
        Assert.True(legs.inFrontFoot.solePos.z > start + 1f);
        Assert.True(legs.backFoot.solePos.z > start);
        Assert.True(Inventory.Instance.DistanceReached.Value >= 1);
        Assert.Contains("DistanceReached = ", test.Run("prefs"));
        var shown = test.Run("show");
        Assert.Contains("text: Tap to take a step", shown);
        // The show output prints sole positions with two decimals in the invariant culture, back
        // foot first.
        Assert.Contains(string.Format(CultureInfo.InvariantCulture, "feet: {0:0.00} {1:0.00}", legs.backFoot.solePos.z, legs.inFrontFoot.solePos.z), shown);
        var ahead = Ground.Instance.ClosestCrackAfterPosition(legs.inFrontFoot.solePos.z);
        Assert.Contains(string.Format(CultureInfo.InvariantCulture, "crack: {0:0.00} to {1:0.00}", ahead.minPos, ahead.maxPos), shown);
    }

    [Fact]
    public void PastTheStartStepsScoreAndTheCheckpointPays()
    {
        var test = new TestGame();
        WalkPastTheTutorial();
        test.Run("frames 60");

        var inventory = Inventory.Instance;
        Assert.False(BiPed.Instance.hasFallenOver);
        Assert.True(Score.Instance.score > 0);
        // With no earlier best, the best score follows the current score.
        Assert.Equal(Score.Instance.score, inventory.BestScore.Value);
        // The checkpoint past the tutorial pays at least one coin.
        Assert.True(inventory.Coins.Value >= 1);
        var shown = test.Run("show");
        Assert.Contains("text: Start", shown);
        Assert.Contains("counter: CoinCounter " + inventory.Coins.Value, shown);
        Assert.Contains("counter: Counter " + Score.Instance.score, shown);
        Assert.Contains("LastLevelRank = ", test.Run("prefs"));
    }

    [Fact]
    public void ACrackEndsTheRunAndPlayStartsTheNextAtTheSavedChunk()
    {
        var test = new TestGame();
        WalkPastTheTutorial();
        // Maximum edge of the first crack in the ground's list before the death.
        float firstCrack = Ground.Instance.crackListSentinel.next.maxPos;
        Step(onCrack: true);
        test.Run("frames 10");

        var legs = BiPed.Instance;
        Assert.Equal(BiPed.DeathType.Crack, legs.deathType);
        Assert.Equal(1, Inventory.Instance.GetItem("DeathCount_Crack").Value);
        Assert.Equal(1, Inventory.Instance.Games.Value);
        // A short hold after the death does not start a new run.
        test.Run("hold 2");
        Assert.True(BiPed.Instance.hasFallenOver);

        var menu = test.Run("frames 300", "show");
        Assert.Contains("button: Play", menu);
        test.Run("click Play", "frames 30");
        Assert.False(BiPed.Instance.hasFallenOver);
        Assert.True(BiPed.Instance.inFrontFoot.solePos.z < 0f);
        // The next run starts at the saved chunk with the ground moved back by 20: a first crack
        // ending at 23.5 now ends at 3.5.
        Assert.Equal(firstCrack - 20f, Ground.Instance.crackListSentinel.next.maxPos, 3);
    }

    [Fact]
    public void HoldingOnStretchesTheLegsToDeathAndTheTutorialRunReloadsItself()
    {
        var test = new TestGame();
        // Holding this long stretches the legs until they die.
        test.Run("hold 200");

        Assert.Equal(1, Inventory.Instance.GetItem("DeathCount_Stretch").Value);
        // A death in the tutorial is not counted as a game, and the tutorial run restarts by
        // itself, leaving the player standing again behind 0.
        Assert.Equal(0, Inventory.Instance.Games.Value);
        Assert.False(BiPed.Instance.hasFallenOver);
        Assert.True(BiPed.Instance.inFrontFoot.solePos.z < 0f);
    }

    [Fact]
    public void ATntCrackExplodesUnderTheFootThatStepsOnIt()
    {
        var test = new TestGame();
        var tnt = Ground.Instance.crackListSentinel.next;
        // The first crack is turned into a TNT crack before the step.
        tnt.isCrackExplosive = true;
        Step(onCrack: true);
        test.Run("frames 10");

        Assert.Same(tnt, BiPed.Instance.killedByCrack);
        Assert.True(tnt.explosionStartedAtTime > 0f);
        // The explosion has begun but its particle only comes later, within the next 65 frames.
        Assert.False(tnt.hasSpawnedExplosionParticle);
        test.Run("frames 65");
        Assert.True(tnt.hasSpawnedExplosionParticle);
    }

    static GameObject AddCar(TestGame test, Vector3 position, float heading)
    {
        var car = new GameObject("Car");
        car.SetActive(false);
        car.transform.SetParent(test.game.carsRoot, false);
        car.transform.position = position;
        car.transform.rotation = Quaternion.Euler(0f, heading, 0f);
        car.AddComponent<Rigidbody>();
        car.AddComponent<CarController>();
        car.AddComponent<Car>();
        car.SetActive(true);
        return car;
    }

    [Fact]
    public void ACarHitReportedToTheCarKnocksThePlayerDown()
    {
        var test = new TestGame();
        // Heading 0 drives along +z, so after 10 frames the car has moved forward from -10.
        var car = AddCar(test, new Vector3(3f, 0f, -10f), 0f);
        test.Run("frames 10");
        Assert.True(car.transform.position.z > -10f);

        var foot = BiPed.Instance.feet[0].transform;
        // A collision with one foot's collider is handed straight to the car's OnCollisionEnter
        // rather than made by physics.
        car.SendMessage("OnCollisionEnter", new Collision(foot.GetComponent<Collider>(), Vector3.forward, new ContactPoint(foot.position, Vector3.back)));

        Assert.Equal(BiPed.DeathType.HitByCar, BiPed.Instance.deathType);
        Assert.Equal(1, Inventory.Instance.GetItem("DeathCount_HitByCar").Value);
    }

    [Fact]
    public void ACarWaitsAtTheCrossingWhileThePlayersFeetAreOnItForItsTimeOnly()
    {
        var test = new TestGame();
        // Steps, at most 10, until the feet are inside the crossing region between 6 and 10.
        for (int step = 0; step < 10 && !BiPed.Instance.AreFeetWithinRegion(6f, 10f); step++)
        {
            Step();
        }
        // Other cars are removed so only the added car comes to the crossing.
        Car.RemoveAllCars();
        // Placed at x = -5 on z = 8 facing +x, so it drives across the player's path.
        var car = AddCar(test, new Vector3(-5f, 0f, 8f), 90f).GetComponent<Car>();
        car.stopAtCrossingForPlayerForTime = 1f;
        test.Run("frames 50");
        Assert.False(car.hasDecidedToCrossCrossing);
        // After 50 frames the car is still waiting short of x = -4.5.
        Assert.True(car.transform.position.x < -4.5f);
        test.Run("frames 60");
        // Once its wait time has run out it crosses even though the feet may still be there.
        Assert.True(car.hasDecidedToCrossCrossing);
    }

    [Fact]
    public void NewBestShowsOnlyWhenASavedBestIsBeaten()
    {
        var test = new TestGame();
        test.Run("option DistancePlus100", "frames 60");
        Step();
        Step();
        // The first run sets a best score but shows no New best, as there was no saved best to
        // beat.
        test.Run("hold 200", "frames 300");
        Assert.True(Inventory.Instance.BestScore.Value > 0);
        Assert.DoesNotContain("text: New best!", test.Run("show"));

        test.Run("click Play", "frames 60");
        // Steps, at most 10, until the score beats the saved best.
        for (int step = 0; step < 10 && !Score.Instance.isNewBest; step++)
        {
            Step();
        }
        test.Run("hold 200", "frames 60");
        Assert.Contains("text: New best!", test.Run("show"));
    }
}
