using UnityEngine;

/// <summary>
/// Lays the paving slabs of one stretch of a level chunk, starting at the placer's z in the chunk.
/// Slab lengths, coins and TNT cracks all come from the chunk's generator, so a chunk index always
/// gives the same cracks; the slabs are then stretched to fill the stretch exactly and added to
/// Ground's ordered list, which marks the speed-up slabs.
/// </summary>
public class PavementPlacer : MonoBehaviour
{
    public float length = PersistentLevelChunkPlacer.LengthPerChunk;
    public float width = 1.5f;
    public float minSlabLength = 0.75f;
    public float maxSlabLength = 1.5f;
    public float distanceBetweenCracks = 0.125f;

    public float coinChance = 0.35f;
    public float coinBagChance = 0.05f;
    public float explosiveChance = 0.1f;

    /// <summary>
    /// Each slab is followed by a gap of distanceBetweenCracks, so the next stretch starts right at
    /// this one's end. Every slab takes the same four draws, keeping the sequence fixed.
    /// </summary>
    public void CreateCracks(System.Random rand, Transform baseTransform, float z, out Crack startCrack, out Crack finalCrack)
    {
        startCrack = null;
        finalCrack = null;

        float pos = 0f;
        while (startCrack == null || pos + minSlabLength + distanceBetweenCracks <= length)
        {
            float slabLength = Mathf.Lerp(minSlabLength, maxSlabLength, (float)rand.NextDouble());
            bool hasCoin = rand.NextDouble() < coinChance;
            bool isCoinBag = rand.NextDouble() < coinBagChance;
            bool isExplosive = rand.NextDouble() < explosiveChance;

            var crack = Crack.GetNewCrack();
            crack.chunkTransform = baseTransform;
            crack.localStartPoint = z + pos;
            crack.length = slabLength;
            crack.width = width;
            crack.hasCoin = hasCoin;
            crack.isCoinBag = hasCoin && isCoinBag;
            crack.isCrackExplosive = isExplosive;

            crack.prev = finalCrack;
            if (finalCrack != null)
            {
                finalCrack.next = crack;
            }
            else
            {
                startCrack = crack;
            }
            finalCrack = crack;

            pos += slabLength + distanceBetweenCracks;
        }

        Crack.StretchCracksToLengthAndAddToList(startCrack, length, distanceBetweenCracks);
    }
}
