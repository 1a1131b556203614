using System.Linq;

namespace Lorvirix.Licensing;

/// <summary>
/// Validates the specifed features for a given <see cref="License"/>.
/// </summary>
[Preserve]
public class FeatureValidator
    : LicenseValidator
{
    private readonly int[] features;

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureValidator"/> class.
    /// </summary>
    /// <param name="transform">A transform applied to <see cref="LicenseValidationResult"/>.</param>
    /// <param name="features">The features the license has to provide.</param>
    public FeatureValidator(LicenseValidationResultTransform transform, params int[] features)
        : base(transform)
    {
        this.features = features;
    }

    /// <inheritdoc/>
    public override LicenseValidationResult Validate(License license)
    {
        // Valid when no features are required or the license has every listed one; any missing
        // feature yields FeatureIsMissing.
        if (features.Length == 0
            || !features.Any(features => !license.HasFeature(features)))
            return LicenseValidationResult.Valid;
        return LicenseValidationResult.FeatureIsMissing;
    }
}
