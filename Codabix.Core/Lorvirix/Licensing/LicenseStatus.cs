namespace Lorvirix.Licensing;

/// <summary>
/// The status of a license data source: <see cref="Valid"/> or a combination of the reasons why it is not valid.
/// </summary>
[Flags]
[Preserve]
public enum LicenseStatus
{
    /// <summary>The license is valid (its signature is verified and no limit is exceeded).</summary>
    Valid = 0,

    /// <summary>Same as <see cref="Valid"/>.</summary>
    OK = Valid,

    /// <summary>Same as <see cref="Valid"/>: the signature is verified and no limit is exceeded.</summary>
    Verified = Valid,

    /// <summary>The license has no valid signature (no code, a malformed code or a code signed for another key/product).</summary>
    SignatureInvalid = 0x0001,

    /// <summary>The license is locked to another machine.</summary>
    MachineCodeInvalid = 0x0002,

    /// <summary>The license has expired.</summary>
    Expired = 0x0004,

    /// <summary>The evaluation license has expired.</summary>
    EvaluationExpired = 0x0008,

    /// <summary>The maximum number of executions has been exceeded.</summary>
    ExecutionsExceeded = 0x0010,

    /// <summary>The maximum number of instances has been exceeded.</summary>
    InstancesExceeded = 0x0020,

    /// <summary>The maximum runtime has been exceeded.</summary>
    RuntimeExceeded = 0x0040,

    /// <summary>The maximum cumulative runtime has been exceeded.</summary>
    CumulativeRuntimeExceeded = 0x0080,

    /// <summary>The maximum number of usage days has been exceeded.</summary>
    UsageDaysExceeded = 0x0100,

    /// <summary>The maximum number of unique usage days has been exceeded.</summary>
    UniqueUsageDaysExceeded = 0x0200,

    /// <summary>The support (maintenance) has expired for this build.</summary>
    SupportExpired = 0x0400,

    /// <summary>The license has been revoked.</summary>
    Revoked = 0x0800,

    /// <summary>The subscription has expired.</summary>
    SubscriptionExpired = 0x1000,

    /// <summary>A debugger is attached.</summary>
    DebuggerDetected = 0x2000,
}
