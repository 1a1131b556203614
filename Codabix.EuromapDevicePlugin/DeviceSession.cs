internal enum DeviceSession : I
{
    Default = 0, Append = 1, Rewrite = 2
}
