internal sealed partial class InMemoryVolumeResourceManager
{
  /// <summary>
  /// Sets the volume the plugin's own license grants (-1 = unlimited, 0 = none).
  /// </summary>
  public long BundledLicenseVolumeQuantity
  {
    set
    {
      lock (this.mGate) { this.mCurrentLimit = value; }
    }
  }
}
