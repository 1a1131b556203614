using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Lorvirix.Licensing;

/// <devdoc>
/// <para>
/// A license code value is the Base64 text (white space is ignored) of a payload followed by its signature.
/// The payload is a UTF-8 JSON object that holds the product ID (<c>ProductId</c>), the generation date
/// (<c>DateGenerated</c>, <c>yyyy-MM-ddTHH:mm:ssZ</c>) and the <see cref="LicenseCodeParameters"/> as written by
/// <see cref="LicenseCodeParameters.Serialize"/>. The signature is the RSA PKCS #1 v1.5 SHA-256 signature of the
/// payload; it is as long as the modulus of the product's validation key (public exponent 65537) and is verified
/// against that key. A code whose signature does not verify, or that names another product, has no parameters
/// and an invalid signature status.
/// </para>
/// <para>
/// The ID of a code is derived from its signature.
/// </para>
/// </devdoc>
public partial class LicenseCode
{
    private const string ProductIdProperty = "ProductId";
    private const string DateGeneratedProperty = "DateGenerated";
    private const string DateFormat = "yyyy-MM-ddTHH:mm:ssZ";

    /// <summary>
    /// Loads the license code value from the store (<see cref="Store"/>): the first stored value that carries a valid
    /// signature for this product is applied (<see cref="ValueIsStored"/> becomes <see langword="true"/>). When the store
    /// holds no such value, this license code keeps its value.
    /// </summary>
    /// <returns><see langword="true"/> when a stored value has been applied, <see langword="false"/> when the store holds none.</returns>
    /// <exception cref="InvalidOperationException">
    /// Thrown, when <see cref="Store"/> returns <see langword="null" />.
    /// </exception>
    public bool Load()
    {
        if (this.store == null)
        {
            throw new InvalidOperationException(Strings.LC_NO_STORE);
        }

        List<string> values;
        bool ownsRsa = this.validationKey != null && this.rsa == null;
        if (ownsRsa)
        {
            this.CreateRsa();
        }

        try
        {
            values = this.store.Load(this.valueValidator).ToList();
        }
        finally
        {
            if (ownsRsa)
            {
                this.DisposeRsa();
            }
        }

        var value = values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
        if (value != null)
        {
            this.Change(value, false, true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Saves the license code value to the store (<see cref="Store"/>), replacing the stored value of this product;
    /// when this license code has no value (<see cref="Value"/> is <see langword="null" />), the stored value of this
    /// product is deleted.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Thrown, when <see cref="Store"/> returns <see langword="null" /> or the store cannot be written.
    /// </exception>
    public void Save()
    {
        if (this.store == null)
        {
            throw new InvalidOperationException(Strings.LC_NO_STORE);
        }

        var value = this.Value;
        bool ownsRsa = this.validationKey != null && this.rsa == null;
        if (ownsRsa)
        {
            this.CreateRsa();
        }

        try
        {
            if (value == null)
            {
                this.store.Delete(this.valueValidator);
            }
            else
            {
                this.store.Save(this.valueValidator, value, this.name);
            }
        }
        finally
        {
            if (ownsRsa)
            {
                this.DisposeRsa();
            }
        }

        this.valueIsStored = value != null;
    }

    /// <summary>
    /// Returns the date (UTC) this license code has been used first on this machine: read from the usage file of the
    /// code, which is created on first use. A usage file that cannot be read or written, or that holds a date later
    /// than now, yields <see cref="DateTime.MinValue"/> (all usage days are spent).
    /// </summary>
    /// <devdoc>
    /// Codes set from <see cref="LicenseCodeData"/> share one usage file per product; every signed code has its own.
    /// </devdoc>
    private DateTime cik()
    {
        try
        {
            var path = this.GetUsageFilePath();
            if (File.Exists(path))
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return ReadTimestamp(stream) ?? DateTime.MinValue;
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var now = CurrentRuntimeDate;
            var timestamp = CreateTimestamp(now);
            using (var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(timestamp.Array!, timestamp.Offset, timestamp.Count);
            }

            return now;
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            return DateTime.MinValue;
        }
    }

    private string GetUsageFilePath()
    {
        var key = this.productId.ToString("D", CultureInfo.InvariantCulture) + "|"
            + (this.isDataValue ? "data" : this.codeInfo.cje().ToString(CultureInfo.InvariantCulture));
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        var folder = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.DoNotVerify),
            _Licensing_Resources.LorvirixSettingsFolderName,
            _Licensing_Resources.LicensesFileParentFolderName);
        return Path.Combine(folder, Convert.ToHexString(hash, 0, 16).ToLowerInvariant() + _Licensing_Resources.UsageExtension);
    }

    private sealed partial class CodeInfo
    {
        private CodeInfo(LicenseCodeParameters parameters, bool signatureInvalid, long id, DateTime dateGenerated)
        {
            this.parameters = parameters;
            this.signatureInvalid = signatureInvalid;
            this.id = id;
            this.dateGenerated = dateGenerated;
        }

        /// <summary>
        /// Returns the code info of a code without a (valid) value: no parameters and an invalid signature.
        /// </summary>
        internal static CodeInfo cjb() =>
            new CodeInfo(new LicenseCodeParameters(), true, 0L, DateTime.MinValue);

        /// <summary>
        /// Returns the code info of parameters that are given directly (<see cref="LicenseCodeData"/>), not signed.
        /// </summary>
        internal static CodeInfo cjb(LicenseCodeParameters parameters, long id, DateTime dateGenerated)
        {
            Guard.DenyNull(parameters, nameof(parameters));
            return new CodeInfo(parameters, false, id, dateGenerated);
        }

        /// <summary>
        /// Parses <paramref name="value"/> and verifies its signature with <paramref name="rsa"/> (the validation key
        /// <paramref name="parameters"/>).
        /// </summary>
        /// <param name="parameters">The validation key.</param>
        /// <param name="rsa">The RSA instance of the validation key.</param>
        /// <param name="value">The license code value; on return, without white space.</param>
        /// <param name="info">The code info when the signature is valid, otherwise <see langword="null"/>.</param>
        /// <param name="productId">The product ID named by the code when the signature is valid, otherwise <see cref="Guid.Empty"/>.</param>
        /// <exception cref="FormatException">The value is not a license code.</exception>
        /// <exception cref="Newtonsoft.Json.JsonException">The payload is not a JSON object.</exception>
        /// <exception cref="CryptographicException">There is no usable validation key.</exception>
        internal static void cjb(RSAParameters parameters, RSA rsa, ref string value, out CodeInfo info, out Guid productId)
        {
            info = null;
            productId = Guid.Empty;

            cjb(parameters, rsa, ref value, out ArraySegment<byte>? payload, out ArraySegment<byte>? signature);
            if (payload == null || signature == null)
            {
                return;
            }

            var root = ParsePayload(payload.Value);
            var parsedProductId = ReadProductId(root);
            var dateGenerated = DateTime.ParseExact(
                (string)root[DateGeneratedProperty]!, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            var codeParameters = LicenseCodeParameters.Deserialize(root);

            var hash = SHA256.HashData(signature.Value.AsSpan());
            var id = BitConverter.ToInt64(hash, 0) & long.MaxValue;

            info = new CodeInfo(codeParameters, false, id, dateGenerated);
            productId = parsedProductId;
        }

        /// <summary>
        /// Splits <paramref name="value"/> into payload and signature and verifies the signature with
        /// <paramref name="rsa"/> (the validation key <paramref name="parameters"/>).
        /// </summary>
        /// <param name="parameters">The validation key.</param>
        /// <param name="rsa">The RSA instance of the validation key.</param>
        /// <param name="value">The license code value; on return, without white space.</param>
        /// <param name="payload">The signed payload when the signature is valid, otherwise <see langword="null"/>.</param>
        /// <param name="signature">The signature when it is valid, otherwise <see langword="null"/>.</param>
        /// <exception cref="FormatException">The value is not a license code.</exception>
        /// <exception cref="CryptographicException">There is no usable validation key.</exception>
        internal static void cjb(RSAParameters parameters, RSA rsa, ref string value, out ArraySegment<byte>? payload, out ArraySegment<byte>? signature)
        {
            payload = null;
            signature = null;

            Guard.DenyNull(value, nameof(value));
            if (rsa == null || parameters.Modulus == null || parameters.Modulus.Length == 0)
            {
                throw new CryptographicException("No validation key.");
            }

            var builder = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (!char.IsWhiteSpace(c))
                {
                    builder.Append(c);
                }
            }

            var normalized = builder.ToString();
            var data = Convert.FromBase64String(normalized);
            var signatureLength = (rsa.KeySize + 7) / 8;
            if (data.Length <= signatureLength)
            {
                throw new FormatException();
            }

            value = normalized;

            var signedPayload = new ArraySegment<byte>(data, 0, data.Length - signatureLength);
            var payloadSignature = new ArraySegment<byte>(data, data.Length - signatureLength, signatureLength);
            if (rsa.VerifyData(signedPayload.AsSpan(), payloadSignature.AsSpan(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                payload = signedPayload;
                signature = payloadSignature;
            }
        }

        /// <summary>
        /// Returns the product ID named by a (verified) payload.
        /// </summary>
        internal static Guid cjb(ArraySegment<byte> payload) =>
            ReadProductId(ParsePayload(payload));

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        internal LicenseCodeParameters cjc() => this.parameters;

        /// <summary>
        /// Gets whether the signature is invalid.
        /// </summary>
        internal bool cjd() => this.signatureInvalid;

        /// <summary>
        /// Gets the ID.
        /// </summary>
        internal long cje() => this.id;

        /// <summary>
        /// Gets the generation date.
        /// </summary>
        internal DateTime cjf() => this.dateGenerated;

        private static JObject ParsePayload(ArraySegment<byte> payload) =>
            ParseJson<JObject>(Encoding.UTF8.GetString(payload.AsSpan()), null, null);

        private static Guid ReadProductId(JObject root) =>
            Guid.Parse((string)root[ProductIdProperty]!);
    }
}
