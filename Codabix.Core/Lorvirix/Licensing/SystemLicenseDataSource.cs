namespace Lorvirix.Licensing;

/// <summary>
/// The data source a <see cref="License"/> falls back to when it has no data source: there is no license,
/// so its status is never valid.
/// </summary>
[Preserve]
internal sealed class SystemLicenseDataSource : LicenseDataSource
{
    /// <inheritdoc />
    public override long ID => 0L;

    /// <inheritdoc />
    public override bool IsEvaluation => false;

    /// <inheritdoc />
    public override bool IsSubscription => false;

    /// <inheritdoc />
    public override string SerialNumber => string.Empty;

    /// <inheritdoc />
    public override DateTime SupportExpiryDate => DateTime.MinValue;

    /// <inheritdoc />
    public override LicenseUser User => null;

    /// <summary>
    /// Gets the status: there is no license, so it is <see cref="LicenseStatus.Expired"/>.
    /// </summary>
    public override LicenseStatus Status => base.Status | LicenseStatus.Expired;

    /// <inheritdoc />
    public override IEnumerable<byte[]> GetLocalMachineCodes() => Machine.GetLocalMachineCodes();

    /// <inheritdoc />
    public override bool IsMachineCodeValid() => false;
}
