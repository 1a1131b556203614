/*
 * Represents a license entry built from an identifier, a key and an optional owner, type and
 * metadata. The string constructor Base64-decodes the key and forwards it to the byte constructor.
 * That constructor rejects an owner combined with a license type, stores every argument and binds
 * cmy as the key validator. It then builds RSA public parameters from the key bytes and calls cmr
 * last. Process start time and a running stopwatch are static, so all instances share them.
 */
using System;
using System.Security.Cryptography;
using System.Diagnostics;

using IPS7LnkR = IPS7Lnk;

[Preserve]
internal sealed partial class License
    : ProjectEntryBase
{
    private readonly Guid licenseId;
    private readonly byte[] licenseKey;
    private readonly string licensedOwner;
    private readonly TimestampedEntry? licenseType;
    private readonly IStringFilter metaData;
    private readonly string metaSerialId;
    private readonly bool metaExpired;

    private readonly RSAParameters rsaParameters;

    private readonly Func<string, bool> keyValidator;

    private static readonly byte[] publicExponent = { 0x01, 0x00, 0x01 };
    /// <summary>
    /// Both values are captured once, when the type is initialised, not per instance.
    /// </summary>
    private static readonly Stopwatch uptime = Stopwatch.StartNew();
    private static readonly DateTime startTime = DateTime.UtcNow;

    private LicenseState state;
    private RSA rsa;
    private DateTime? validUntil;
    private StateInfo? stateInfo;

    private StringMapProperties properties;
    private string statusText;
    private bool isVerified;
    private bool isExpired;
    private EventHandler<StateChangedEventArgs> stateChanged;

    /// <summary>
    /// Convert.FromBase64String throws FormatException for text that is not valid Base64, and
    /// ArgumentNullException for null, before any field is assigned.
    /// </summary>
    public License(Guid licenseId, string licenseKey, string licensedOwner = null, TimestampedEntry? licenseType = null, IStringFilter metaData = null, string metaSerialId = null, bool metaExpired = false)
        : this(licenseId, Convert.FromBase64String(licenseKey), licensedOwner, licenseType, metaData, metaSerialId, metaExpired)
    {
    }

    public License(Guid licenseId = default, byte[] licenseKey = null, string licensedOwner = null, TimestampedEntry? licenseType = null, IStringFilter metaData = null, string metaSerialId = null, bool metaExpired = false)
    {
        // Owner and license type are mutually exclusive; either may be given alone, or neither.
        if (licenseType.HasValue && (licensedOwner != null))
        {
            throw new ArgumentException(ResourceStrings.caa(-1055695993));
        }

        this.licenseId = licenseId;
        this.licenseKey = licenseKey;
        this.licensedOwner = licensedOwner;
        this.licenseType = licenseType;
        this.metaData = metaData;
        this.metaSerialId = metaSerialId;
        this.metaExpired = metaExpired;

        this.keyValidator = new Func<string, bool>(cmy);

        // The key bytes serve directly as the RSA modulus, paired with the fixed publicExponent
        // bytes; a null key leaves Modulus null.
        this.rsaParameters = new RSAParameters { Exponent = publicExponent, Modulus = licenseKey };

        // cmr runs only after every readonly field has been assigned.
        this.cmr();
    }

    [Preserve]
    private sealed class LicenseState
    {
        private LicenseStore store;
        private bool isValid;
        private long ticks;
        private DateTime timestamp;

        private LicenseState()
        {
        }
    }
}
