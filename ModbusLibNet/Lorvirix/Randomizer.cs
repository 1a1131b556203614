/*
 * One shared Random for the whole process, behind a single lock, with static versions of the
 * RandomExtensions methods. Create hands out separate Random instances, so callers that draw many
 * values do not have to take the shared lock.
 */
namespace Lorvirix;

internal class Randomizer
{
    /// <summary>
    /// Random is not thread-safe, so every read of rand below happens inside syncLock.
    /// </summary>
    private static readonly Random rand = new();
    private static readonly object syncLock = new();

    public static byte NextByte()
    {
        lock (syncLock)
        {
            return rand.NextByte();
        }
    }

    public static byte NextByte(byte maxValue)
    {
        lock (syncLock)
        {
            return rand.NextByte(maxValue);
        }
    }

    public static byte NextByte(byte minValue, byte maxValue)
    {
        lock (syncLock)
        {
            return rand.NextByte(minValue, maxValue);
        }
    }

    /// <summary>
    /// Each new Random takes its seed from the next value of the shared generator, not from the
    /// clock.
    /// </summary>
    public static Random Create()
    {
        lock (syncLock)
        {
            return new Random(rand.Next());
        }
    }

    public static short NextInt16()
    {
        lock (syncLock)
        {
            return rand.NextInt16();
        }
    }

    public static short NextInt16(short maxValue)
    {
        lock (syncLock)
        {
            return rand.NextInt16(maxValue);
        }
    }

    public static short NextInt16(short minValue, short maxValue)
    {
        lock (syncLock)
        {
            return rand.NextInt16(minValue, maxValue);
        }
    }

    public static int NextInt32()
    {
        lock (syncLock)
        {
            return rand.NextInt32();
        }
    }

    public static int NextInt32(int maxValue)
    {
        lock (syncLock)
        {
            return rand.NextInt32(maxValue);
        }
    }

    public static int NextInt32(int minValue, int maxValue)
    {
        lock (syncLock)
        {
            return rand.NextInt32(minValue, maxValue);
        }
    }

    /// <summary>
    /// Uses the combined extension above, so the result is never negative.
    /// </summary>
    public static long NextInt64()
    {
        lock (syncLock)
        {
            return rand.NextInt64();
        }
    }

    public static float NextSingle()
    {
        lock (syncLock)
        {
            return rand.NextSingle();
        }
    }
}
