/// <summary>
/// This settings are optional. When not specified, a timeout of 15 seconds and a retry timeout of 3 seconds
/// are used by default.
/// </summary>
internal sealed partial class TimeoutDefaults
{
    private readonly bool _retryCountSpecified;
    private readonly int? _timeoutInSeconds;
    private readonly int? _retryTimeoutInSeconds;
    private readonly int? _retryCount;

    public TimeoutDefaults()
    {
        TimeoutInSeconds = 15;

        RetryTimeoutInSeconds = 3;

        RetryCount = 5;
    }
}
