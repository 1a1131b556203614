internal static partial class ByteOrderMarks
{
    /// <summary>
    /// The static readonly field pins only the reference, so the array's elements stay writable.
    /// </summary>
    private static readonly byte[] bigEndianUtf16 = new byte[2]
    {
        (byte)254,
        (byte)byte.MaxValue
    };
}
