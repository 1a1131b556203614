namespace Lorvirix.Licensing;

/// <summary>
/// The result of a license validation (<see cref="LicenseValidator.Validate(License)"/>).
/// </summary>
[Preserve]
public enum LicenseValidationResult
{
    /// <summary>The license is valid.</summary>
    Valid = 0,

    /// <summary>The license is invalid.</summary>
    Invalid,

    /// <summary>The license has expired.</summary>
    IsExpired,

    /// <summary>The evaluation license has expired.</summary>
    IsExpiredInEvaluation,

    /// <summary>The support has expired.</summary>
    IsSupportExpired,

    /// <summary>The license is locked to another machine.</summary>
    MachineCodeInvalid,

    /// <summary>The maximum runtime has been exceeded.</summary>
    RuntimeExceeded,

    /// <summary>The maximum number of instances has been exceeded.</summary>
    InstancesExceeded,

    /// <summary>A required feature is not licensed.</summary>
    FeatureIsMissing,

    /// <summary>A required option is not licensed.</summary>
    OptionIsMissing,
}

/// <summary>
/// Transforms a validation result into the exception to be thrown, or <see langword="null"/> to use the default exception.
/// </summary>
/// <param name="license">The validated license.</param>
/// <param name="result">The validation result.</param>
public delegate Exception LicenseValidationResultTransform(License license, LicenseValidationResult result);

/// <summary>
/// Extensions of <see cref="LicenseValidationResult"/>.
/// </summary>
[Preserve]
public static class LicenseValidationResultExtensions
{
    /// <summary>
    /// Returns the exception describing <paramref name="result"/> for <paramref name="license"/>
    /// (the one of <see cref="LicenseValidator.Default"/>).
    /// </summary>
    public static Exception ToException(this LicenseValidationResult result, License license) =>
        LicenseValidator.Default.ToException(license, result);
}
