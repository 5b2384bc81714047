/*
 * Gives each component a deterministic seed and a System.Random built from it. A component under
 * an ancestor RandomisedLevelComponent hashes that ancestor's seed with its position relative to
 * it, so nested pieces differ by placement but repeat for the same parent seed. A component with
 * no such ancestor uses one shared top-level seed, drawn from the clock when first needed. Seeds
 * stay cached until OnDisable or RecalcSeedForIndex resets them.
 */
using UnityEngine;

public class RandomisedLevelComponent : MonoBehaviour
{
    System.Random m_rand;
    public uint m_seed;
    bool m_hasChosenSeed;

    static uint topLevelSeed;
    static bool hasChosenTopLevelSeed = false;
    public static void ClearTopLevelSeed()
    {
        topLevelSeed = 0;
        hasChosenTopLevelSeed = false;
    }

    public uint seed
    {
        get
        {
            if (!m_hasChosenSeed)
            {
                var p = transform.parent;
                var v = transform.localPosition;

                while (p != null)
                {
                    var r = p.GetComponent<RandomisedLevelComponent>();

                    if (r != null)
                    {
                        m_seed = r.seed;
                        // Offsets are quantised to 1/128 of a unit before hashing: x = 0.5 gives
                        // 64.
                        m_seed = Utils.sdbm(m_seed, (uint)Mathf.RoundToInt(v.x * 128));
                        m_seed = Utils.sdbm(m_seed, (uint)Mathf.RoundToInt(v.y * 128));
                        m_seed = Utils.sdbm(m_seed, (uint)Mathf.RoundToInt(v.z * 128));

                        m_hasChosenSeed = true;
                        break;
                    }

                    // v sums the localPosition of each level passed, giving the offset to the
                    // ancestor that is eventually found.
                    v += p.localPosition;
                    p = p.parent;
                }

                if (!m_hasChosenSeed)
                {
                    if (!hasChosenTopLevelSeed)
                    {
                        // Takes the low 16 bits of the clock ticks, so the top-level seed is in
                        // 0..65535; it stays fixed until ClearTopLevelSeed is called.
                        topLevelSeed = (uint)(System.DateTime.Now.Ticks & 65535);
                        hasChosenTopLevelSeed = true;
                    }

                    m_seed = topLevelSeed;
                    m_hasChosenSeed = true;
                }
            }

            return m_seed;
        }
    }

    public System.Random random
    {
        get
        {
            if(m_rand == null)
            {
                // Created lazily, so the seed is resolved only on first use.
                m_rand = new System.Random((int)seed);
            }

            return m_rand;
        }
    }

    public void RecalcSeedForIndex(int index)
    {
        // Overrides any derived seed with a hash of the index alone, and drops the current Random
        // so the next access rebuilds it.
        m_hasChosenSeed = true;
        m_seed = Utils.sdbm(1, (uint)index);
        m_rand = null;
    }

    public virtual void OnDisable()
    {
        // Clears the cache so that re-enabling derives the seed again from the current hierarchy
        // and position.
        m_rand = null;
        m_seed = 0;
        m_hasChosenSeed = false;
    }
}
