/*
 * Extension methods on Random that yield byte, short, long and float values by narrowing or
 * combining Random's own results.
 */
using System.Runtime.InteropServices;

namespace Lorvirix;

internal static class RandomExtensions
{
	/// <summary>
	/// The upper bound is exclusive, so the result is 0 to 254 and never 255.
	/// </summary>
	public static byte NextByte(this Random random) => random.NextByte(byte.MaxValue);

	public static byte NextByte(this Random random, byte maxValue) => (byte)random.Next(maxValue);

	public static byte NextByte(this Random random, byte minValue, byte maxValue) => (byte)random.Next(minValue, maxValue);

	/// <summary>
	/// Yields 0 to 32766 and is never negative.
	/// </summary>
	public static short NextInt16(this Random random) => random.NextInt16(short.MaxValue);

	public static short NextInt16(this Random random, short maxValue) => (short)random.Next(maxValue);

	public static short NextInt16(this Random random, short minValue, short maxValue) => (short)random.Next(minValue, maxValue);

	public static int NextInt32(this Random random) => random.Next();

	public static int NextInt32(this Random random, int maxValue) => random.Next(maxValue);

	public static int NextInt32(this Random random, int minValue, int maxValue) => random.Next(minValue, maxValue);

	/// <summary>
	/// Fills a 32-bit value with random bytes, shifts it left by 31 and ORs in Next(). For example,
	/// v = 1 gives 2^31 plus a value below 2^31, so the result is never negative.
	/// </summary>
	public static long NextInt64(this Random random)
	{
		var v = (uint)0;
		random.NextBytes(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref v, 1)));
		return (long)v << 31 | random.Next();
	}

	public static float NextSingle(this Random random) => (float)random.NextDouble();
}
