/*
 * Tests the pavement rules without playing: chunks of cracks laid straight from PavementPlacer
 * with a seed per chunk index, combos and checkpoints reached by calling SteppedInBetween on each
 * slab, the Ground lookups around a crack, tag conditions that weigh assets, and tag identifier
 * restrictions. Lay builds a chunk at a given z and follows nextCrack from its first crack to its
 * last. Chunks are laid one after another, and a chunk's last crack links to the next chunk's
 * first, as the nextCrack check shows.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelRulesTests
{
    /// <summary>
    /// Lays the cracks of one 20 m stretch of pavement, as a chunk at that z does, and returns them
    /// in order.
    /// </summary>
    static List<Crack> Lay(float z, int chunkIndex)
    {
        var chunk = new GameObject("Chunk").transform;
        chunk.position = new Vector3(0f, 0f, z);
        var placer = chunk.gameObject.AddComponent<PavementPlacer>();
        // Seeding with the chunk index makes the same index lay the same lengths and explosive
        // cracks wherever the chunk sits.
        placer.CreateCracks(new System.Random(chunkIndex), chunk, 0f, out var first, out var last);
        var cracks = new List<Crack> { first };
        while (cracks[cracks.Count - 1] != last)
        {
            cracks.Add(cracks[cracks.Count - 1].nextCrack);
        }
        return cracks;
    }

    [Fact]
    public void AChunkIndexLaysTheSameCracksInOrderWithOneSpeedUpSlab()
    {
        new TestGame(leaveStartupCamera: false);
        // Laying 1000 first and 1040 after puts the stretch under test between neighbours; the
        // later one is what its last crack's nextCrack must reach.
        Lay(1000f, 7);
        var cracks = Lay(1020f, 7);
        var again = Lay(1040f, 7);
        var other = Lay(1060f, 8);

        Assert.Equal(1020f, cracks[0].maxPos, 3);
        for (int i = 1; i < cracks.Count; i++)
        {
            // Each crack's maxPos is the previous maxPos plus that slab's length plus 0.125: a
            // slab of 1.5 from 1020 puts the next crack at 1021.625.
            Assert.Equal(cracks[i - 1].maxPos + cracks[i - 1].length + 0.125f, cracks[i].maxPos, 3);
            Assert.Same(cracks[i - 1], cracks[i].prevCrack);
        }
        var end = cracks[cracks.Count - 1];
        Assert.Equal(1040f, end.maxPos + end.length + 0.125f, 3);
        Assert.Same(again[0], end.nextCrack);

        Assert.Equal(cracks.Count, again.Count);
        for (int i = 0; i < cracks.Count; i++)
        {
            Assert.Equal(cracks[i].length, again[i].length, 4);
            Assert.Equal(cracks[i].isCrackExplosive, again[i].isCrackExplosive);
        }
        Assert.NotEqual(cracks[0].length, other[0].length);

        // The speed-up is the first slab whose start rounds to the next multiple of 20, the one
        // past the stretch's middle, and it carries no coin.
        var speedUps = cracks.FindAll(c => c.isSpeedupCrack);
        Assert.Single(speedUps);
        var speedUp = speedUps[0];
        Assert.True(speedUp.maxPos >= 1030f && speedUp.prevCrack.maxPos < 1030f);
        Assert.False(speedUp.hasCoin);
    }

    [Fact]
    public void StepsOnEachNextSlabBuildACombo_AWholeSectionMakesTheCheckpointGold()
    {
        var test = new TestGame();
        var foot = BiPed.Instance.feet[0];
        var inventory = Inventory.Instance;
        Lay(1000f, 7);
        var section = Lay(1020f, 7);
        Lay(1040f, 8);
        // The run starts at the section's first checkpoint, so stepping through it reaches the one
        // at 1040.
        inventory.DistanceReached.Value = 1020;

        foreach (var slab in section)
        {
            slab.SteppedInBetween(foot);
        }
        Assert.Equal(section.Count, section[section.Count - 1].comboCountOnStep);
        Assert.True(Score.Instance.score > section.Count);
        Assert.Equal(1, test.game.currentSpeedupIndex);
        Assert.Equal(1040, inventory.DistanceReached.Value);
        Assert.Equal(1, inventory.LastLevelRank.Value);
        Assert.Equal(1, inventory.CurrentGoldCheckpointsInARow.Value);

        // A slab stepped on twice ends the combo; a chain begun inside the section is not gold.
        Ground.Instance.ResetCracks();
        // Back at the section start so the checkpoint at 1040 is reached again, this time after a
        // broken chain.
        inventory.DistanceReached.Value = 1020;
        section[0].SteppedInBetween(foot);
        section[1].SteppedInBetween(foot);
        section[1].SteppedInBetween(foot);
        section[2].SteppedInBetween(foot);
        // The repeated step reset the chain, so section[2] starts again at 1.
        Assert.Equal(1, section[2].comboCountOnStep);
        for (int i = 3; i < section.Count; i++)
        {
            section[i].SteppedInBetween(foot);
        }
        Assert.Equal(0, inventory.LastLevelRank.Value);
        Assert.Equal(0, inventory.CurrentGoldCheckpointsInARow.Value);
        // The best run keeps the 1 from the first pass while the current run drops to 0.
        Assert.Equal(1, inventory.BestGoldCheckpointsInARow.Value);
    }

    [Fact]
    public void GroundFindsTheCrackUnderAndAroundAPosition()
    {
        new TestGame(leaveStartupCamera: false);
        var cracks = Lay(1000f, 7);
        var ground = Ground.Instance;
        var crack = cracks[3];
        // hole is the middle of the crack's gap; slab is the middle of the slab after it.
        float hole = (crack.minPos + crack.maxPos) * 0.5f;
        float slab = crack.maxPos + crack.length * 0.5f;

        Assert.Same(crack, ground.CrackOverlapping(hole, 0f));
        // A foot 0.25 wide reaches 0.125 either side, so from 0.1 before the crack it overlaps it.
        Assert.Same(crack, ground.CrackOverlapping(crack.minPos - 0.1f, 0.25f));
        Assert.Null(ground.CrackOverlapping(slab, 0.25f));
        Assert.Same(crack, ground.FurthestCrackBeforePosition(slab));
        Assert.Same(cracks[4], ground.ClosestCrackAfterPosition(slab));
        Assert.Equal(0f, ground.MovementNeededToAvoidAnyCracks(slab, 0.25f));
        // Just past the hole's middle the foot is pushed forward until its 0.125 half-width clears
        // maxPos; just before it, back until it clears minPos, so the nearer edge wins.
        Assert.Equal(crack.maxPos + 0.125f, hole + 0.01f + ground.MovementNeededToAvoidAnyCracks(hole + 0.01f, 0.25f), 4);
        Assert.Equal(crack.minPos - 0.125f, hole - 0.01f + ground.MovementNeededToAvoidAnyCracks(hole - 0.01f, 0.25f), 4);
    }

    [Fact]
    public void TagConditionsWeighAssetsByTheirTags()
    {
        var assets = TaggedAssets.Instance;
        var street = assets.FindAssetByGuid("street");
        var checkpoint = assets.FindAssetByGuid("checkpoint");
        TagConditionsSerialized Condition(params TagConditionsSerialized.SerializedNode[] nodes)
        {
            return new TagConditionsSerialized { serializedNodes = new List<TagConditionsSerialized.SerializedNode>(nodes) };
        }
        TagConditionsSerialized.SerializedNode Node(int tag, float amount = 1f, int children = 0)
        {
            return new TagConditionsSerialized.SerializedNode { tag = tag, amount = amount, childCount = children };
        }

        // Street carries tag 1 and the checkpoint does not; the checkpoint carries tags 3 and 2
        // and the street lacks 2, as the checks below show.
        var chunk = Condition(Node(1));
        Assert.Equal(1f, chunk.GetChanceForAsset(street));
        Assert.Equal(0f, chunk.GetChanceForAsset(checkpoint));
        // Negative tags are operators over the next childCount nodes: -100 passes if either child
        // does and gives its amount of 2, -101 needs both, -102 inverts its one child.
        var either = Condition(Node(-100, 2f, 2), Node(1), Node(3));
        Assert.Equal(2f, either.GetChanceForAsset(street));
        Assert.Equal(2f, either.GetChanceForAsset(checkpoint));
        var both = Condition(Node(-101, 1f, 2), Node(3), Node(2));
        Assert.Equal(0f, both.GetChanceForAsset(street));
        Assert.Equal(1f, both.GetChanceForAsset(checkpoint));
        var notDynamic = Condition(Node(-102, 1f, 1), Node(2));
        Assert.Equal(1f, notDynamic.GetChanceForAsset(street));
        Assert.Equal(0f, notDynamic.GetChanceForAsset(checkpoint));
        // An empty condition gives 1 through the OrIfInvalid lookup.
        Assert.Equal(1f, new TagConditionsSerialized().GetChanceForAssetOrOneIfInvalid(checkpoint));
        Assert.True(checkpoint.isDynamic);
        Assert.False(street.isDynamic);
    }

    [Fact]
    public void FirstTagIdentifierWinsUntilAForcedOneReplacesIt()
    {
        var restrictions = new RestrictedTagIdentifiers();
        restrictions.AddTagIdentifier(3, 7, false);
        // A second unforced identifier for tag 3 leaves 7 in place.
        restrictions.AddTagIdentifier(3, 8, false);
        Assert.Equal(7, restrictions.pairs[0].identifier);
        restrictions.AddTagIdentifier(3, 9, true);
        // Only the first forced identifier replaces the unforced one; a later forced 10 leaves 9.
        restrictions.AddTagIdentifier(3, 10, true);
        Assert.Equal(9, restrictions.pairs[0].identifier);
        // Tag 0 or identifier 0 adds no pair, so the count stays at 1.
        restrictions.AddTagIdentifier(0, 5, true);
        restrictions.AddTagIdentifier(4, 0, true);
        Assert.Equal(1, restrictions.count);
    }
}
