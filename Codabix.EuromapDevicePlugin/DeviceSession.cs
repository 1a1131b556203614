/// <summary>
/// Int-backed enum with explicit values: Default 0, Append 1, Rewrite 2.
/// </summary>
internal enum DeviceSession : int
{
    Default = 0, Append = 1, Rewrite = 2
}
