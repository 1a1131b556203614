/// <summary>
/// Int enum with explicit values: Alphanumeric 0, Boolean 1, Numeric 2.
/// </summary>
internal enum ValueKind : int
{
    Alphanumeric = 0, Boolean = 1, Numeric = 2
}
