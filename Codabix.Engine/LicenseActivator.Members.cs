using Codabix.Engine.Licensing;
using Codabix.LicenseModel;
using Lorvirix;
using Lorvirix.Licensing;

/// <summary>
/// The engine licence: the licence code (from <see cref="CodabixLicenseCode.CodabixLicenseStore"/>; on Windows the demo
/// licence data when no code is stored), the licence built on it and the product options it grants.
/// </summary>
/// <devdoc>
/// A licence code is verified against the product's public RSA validation key. That key is not part of the sources, so
/// <see cref="ValidationKey"/> is <see langword="null"/> and no stored code verifies: the licence is invalid unless the
/// (Windows-only) demo licence data applies.
/// When the licence is invalid, the engine starts with a LICENSE ERROR and tells the plugins that they run in the grace
/// period (CodabixEngine.StartEngine). <see cref="TestLicense"/> refuses once the licence has been invalid for longer
/// than <see cref="LicenseErrorGracePeriod"/> since the engine started (<see cref="CheckLicense"/> at start begins the period).
/// </devdoc>
internal sealed partial class LicenseManager
{
    /// <summary>
    /// The product's public validation key (RSA modulus); not part of the sources.
    /// </summary>
    private static readonly byte[] ValidationKey = null;

    /// <summary>
    /// How long the engine keeps serving after it has found the licence invalid; then <see cref="TestLicense"/> refuses.
    /// </summary>
    internal static readonly TimeSpan LicenseErrorGracePeriod = TimeSpan.FromHours(2);

    /// <summary>
    /// Gets the engine licence.
    /// </summary>
    public Lorvirix.Licensing.License ActiveLicense => this.license;

    /// <summary>
    /// Gets the product options granted by the licence (product model, volume limits, options).
    /// </summary>
    public CodabixProductOptions Controller => this.options;

    /// <summary>
    /// Returns the product options granted by the licence.
    /// </summary>
    public CodabixProductOptions GetModelProvider() => this.options;

    /// <summary>
    /// Returns the licence code.
    /// </summary>
    public LicenseCode GetLicenseCode() => this.licenseCode;

    /// <summary>
    /// Sets the licence code value; <see langword="null"/> goes back to the initial value (the demo licence data, if any).
    /// A value that does not verify gives an invalid licence.
    /// </summary>
    /// <param name="value">The licence code value.</param>
    /// <param name="isStored">Whether the value is the one held by the licence store.</param>
    public void SetLicenseCode(string value, bool isStored)
    {
        if (value == null)
        {
            this.licenseCode.Reset();
        }
        else
        {
            this.licenseCode.Change(value, false, isStored);
        }

        this.license.Refresh();
    }

    /// <summary>
    /// Re-evaluates and validates the licence.
    /// </summary>
    /// <param name="startGracePeriod">Whether an invalid licence starts a new grace period (as the engine does when it starts).</param>
    /// <returns>The licence error, or <see langword="null"/> when the licence is valid.</returns>
    public CodabixEngineLicenseException CheckLicense(bool startGracePeriod)
    {
        this.license.Refresh();

        var error = this.license.Validate();
        if (error == null)
        {
            this.lastCheckTime = null;
            return null;
        }

        if (startGracePeriod || this.lastCheckTime == null)
        {
            this.lastCheckTime = this.stopwatch.ElapsedMilliseconds;
        }

        return new CodabixEngineLicenseException(this.GetErrorMessage(error), error);
    }

    /// <summary>
    /// Throws a <see cref="CodabixEngineLicenseException"/> when the licence is not valid and the grace period
    /// (<see cref="LicenseErrorGracePeriod"/>, counted from the engine start or from the first check that found the
    /// licence invalid) has passed.
    /// </summary>
    public void TestLicense()
    {
        if (LicenseValidator.EvaluateStatus(this.license) == LicenseValidationResult.Valid)
        {
            this.lastCheckTime = null;
            return;
        }

        long now = this.stopwatch.ElapsedMilliseconds;
        this.lastCheckTime ??= now;

        if (now - this.lastCheckTime.Value >= (long)LicenseErrorGracePeriod.TotalMilliseconds)
        {
            var error = this.license.Validate();

            throw new CodabixEngineLicenseException((error != null ? this.GetErrorMessage(error) : "The licence is not valid.") +
                " The licence grace period of " + LicenseErrorGracePeriod.TotalHours + " hours has passed.", error);
        }
    }

    /// <summary>
    /// Returns whether the licence error cannot go away without a new licence code: no code verifies, or the licence has
    /// expired. Other errors (machine code, instances, runtime) may clear when the licence is refreshed.
    /// </summary>
    public bool IsLicenseErrorPermanent()
    {
        if (this.license.IsValid)
        {
            return false;
        }

        var status = this.license.Status;

        return (status & LicenseStatus.SignatureInvalid) != 0
            || this.license.IsExpired
            || this.license.IsSupportExpired;
    }

    /// <summary>
    /// Returns whether the licence is valid but its code is not the one held by the licence store (so the store needs to
    /// be written by <see cref="UpdateLicense"/>).
    /// </summary>
    public bool IsLicenseFileOutdated()
    {
        return this.license.IsValid && this.licenseCode.Value != null && !this.licenseCode.ValueIsStored;
    }

    /// <summary>
    /// Writes a valid licence code that is not stored yet to the licence store (<see cref="IsLicenseFileOutdated"/>);
    /// when the store cannot be written, it stays outdated.
    /// </summary>
    public void UpdateLicense()
    {
        if (!this.IsLicenseFileOutdated())
        {
            return;
        }

        try
        {
            this.licenseCode.Save();
        }
        catch (Exception ex) when (ex.CanCatch())
        {
        }
    }

    /// <summary>
    /// The licence data the plugins get (CodabixPluginManager's licence code data provider): when the engine licence is
    /// valid and grants <paramref name="productOption"/>, data with the engine licence's expiry dates; otherwise the
    /// plugin's own fallback parameters (evaluation parameters only under a valid evaluation licence), if it has any.
    /// </summary>
    /// <param name="productOption">The plugin's licence identifier.</param>
    /// <param name="codeParametersProvider">The plugin's fallback parameters (argument: whether evaluation parameters may be used).</param>
    public LicenseCodeData? GetPluginLicenseCodeData(string productOption, Func<bool, LicenseCodeParameters> codeParametersProvider)
    {
        if (string.IsNullOrEmpty(productOption))
        {
            return null;
        }

        bool isValid = this.license.IsValid;
        bool isGranted = isValid
            && (this.license.Options.ContainsKey(productOption)
                || this.options.CurrentProductModelDetails.Options.ContainsKey(productOption));

        LicenseCodeParameters parameters;
        if (isGranted)
        {
            parameters = new LicenseCodeParameters();
            if (this.license.HasDateExpires)
            {
                parameters.DateExpires = this.license.DateExpires;
            }

            if (this.license.HasSupportExpiryDate)
            {
                parameters.SupportExpiryDate = this.license.SupportExpiryDate;
            }
        }
        else
        {
            parameters = codeParametersProvider?.Invoke(isValid && this.license.IsEvaluation);
        }

        if (parameters == null)
        {
            return null;
        }

        return new LicenseCodeData(productOption, parameters);
    }

    /// <summary>
    /// Returns one of the demo licence data (Windows only), or <see langword="null"/> when there is none.
    /// </summary>
    private LicenseCodeData? GetDemoLicenseCodeData()
    {
        if (demoLicenseCodeData.Length == 0)
        {
            return null;
        }

        return demoLicenseCodeData[this.random.Next(demoLicenseCodeData.Length)];
    }

    private void OnLicenseChanged(object? sender, EventArgs e)
    {
        this.options.UpdateFromLicense(this.license);
    }

    private string GetErrorMessage(Exception error)
    {
        if (this.licenseCode.Value == null && !this.license.IsValid && demoLicenseCodeData.Length == 0)
        {
            return "No valid licence code is installed. " + error.Message;
        }

        return error.Message;
    }
}
