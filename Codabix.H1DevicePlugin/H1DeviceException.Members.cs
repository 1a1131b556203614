internal sealed partial class H1DeviceException
{
    internal DeviceErrorCode ErrorCode => this.errorCode;

    /// <summary>The exception for an error code of the H1 driver.</summary>
    internal static H1DeviceException FromCode(int code)
    {
        var errorCode = (DeviceErrorCode)code;
        return new H1DeviceException($"H1 driver error {code} ({errorCode}).", errorCode);
    }
}
