/// <summary>
/// Result codes for device calls: zero means success, NoData and DemoEnd are positive, and the
/// other failures are negative.
/// </summary>
enum DeviceErrorCode
{
    NoError = 0x0000,
    NoData = 0x0002,
    Timeout = -1,
    NetworkDriverNotFound = -2,
    NoConnectionAvailable = -3,
    NotConnected = -5,
    TransmitError = -6,
    DataAreaNotValid = -10,
    ReceiveFifoOverflow = -15,
    NoMemory = -97,
    GeneralError = -98,
    BadReference = -99,
    DemoEnd = 4660,
}
