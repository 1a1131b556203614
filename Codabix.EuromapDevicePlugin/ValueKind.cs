internal enum ValueKind : I
{
    Alphanumeric = 0, Boolean = 1, Numeric = 2
}
