/// <summary>
/// Adds nothing to NamedValueBase; all ten layout values go straight to the base.
/// </summary>
internal sealed class SizedRecord : NamedValueBase
{
    public SizedRecord(int number, string name, int kind, int offset, int length, int bitOffset, int bitLength, int count, int lowerBound, int upperBound) : base(number, name, kind, offset, length, bitOffset, bitLength, count, lowerBound, upperBound)
    {
    }
}
