/// <summary>
/// Numeric codes for controller families; Logix is an alias for ControlLogix and shares its value
/// 0.
/// </summary>
internal enum ControllerFamily
{
    ControlLogix = 0,
    Plc5 = 1,
    Slc500 = 2,
    LogixPccc = 3,
    Micro800 = 4,
    MicroLogix = 5,
    Logix = ControlLogix
}
