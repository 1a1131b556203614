/*
 * Two ways to hand out units of a named volume resource and take them back. The in-memory manager
 * counts units itself under a lock against a limit. The product manager passes each request, with
 * its fixed resource name, to the license product options.
 */
using Codabix.LicenseModel;
using Codabix.Plugin;
using Lorvirix;

internal sealed partial class InMemoryVolumeResourceManager : ICodabixPluginLicenseVolumeResourceManager
{
  private readonly object mGate = new object();

  /// <summary>
  /// -1 means no limit: every request is granted in full.
  /// </summary>
  private long mCurrentLimit;

  private long mCurrentCount;

  public (long acquiredCount, long from) TryAcquireVolumeResource(long count)
  {
    if (count < 0) { throw new ArgumentOutOfRangeException(); }

    lock (this.mGate)
    {
      // Once the count reaches the limit, each request gets 0 until units are released.
      if (this.mCurrentLimit is -1 ||
          this.mCurrentCount < this.mCurrentLimit)
      {
        // Example: limit 10, count 7, request 5 gives Min(5, 3) = 3, so the count becomes 10 and
        // (3, 10) is returned.
        var newCount = this.mCurrentLimit is -1 ? count : Math.Min(count, this.mCurrentLimit - this.mCurrentCount);
        // With no limit, an overflowing total throws OverflowException and the count stays
        // unchanged.
        this.mCurrentCount = checked(this.mCurrentCount + newCount);
        return (newCount, this.mCurrentLimit);
      }

      return (0, this.mCurrentLimit);
    }
  }

  public void ReleaseVolumeResource(long count)
  {
    if (count < 0) { throw new ArgumentOutOfRangeException(); }

    lock (this.mGate)
    {
      // Releasing more than is held throws and leaves the count as it was.
      if (count > this.mCurrentCount) { throw new InvalidOperationException(); }
      this.mCurrentCount -= count;
    }
  }
}

/// <summary>
/// Binds one resource name so that callers pass only the count.
/// </summary>
internal sealed class ProductVolumeResourceManager : ICodabixPluginLicenseVolumeResourceManager
{
  private readonly CodabixProductOptions mLicenseProductOptions;

  private readonly string mResourceName;

  public ProductVolumeResourceManager(CodabixProductOptions licenseProductOptions, string resourceName)
  {
    Guard.DenyNull(licenseProductOptions);
    Guard.DenyNull(resourceName);

    this.mLicenseProductOptions = licenseProductOptions;
    this.mResourceName = resourceName;
  }

  public (long acquiredCount, long from) TryAcquireVolumeResource(long count)
  {
    return this.mLicenseProductOptions.TryAcquireVolumeResource(this.mResourceName, count);
  }

  public void ReleaseVolumeResource(long count)
  {
    this.mLicenseProductOptions.ReleaseVolumeResource(this.mResourceName, count);
  }
}
