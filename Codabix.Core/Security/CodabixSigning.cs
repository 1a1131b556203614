/*
 * Holds an RSA key pair for signing as exported RSAParameters. The key pair is either generated
 * with 4096 bits or imported from PKCS#1 private-key bytes, which must be at least 4096 bits.
 * SaveToString rebuilds an RSA object and exports those bytes as Base64, and LoadFromString reads
 * that format back. A process-wide instance can be published through a lock-guarded static
 * property.
 */
using System;
using System.Security.Cryptography;

namespace Codabix.Security;

public class CodabixSigning
{
    private static CodabixSigning? _instance;

    /// <summary>
    /// Only the exported parameters are kept; each temporary RSA object is disposed once its
    /// parameters have been read.
    /// </summary>
    private readonly RSAParameters _privateParameters;
    private readonly RSAParameters _publicParameters;
    private static readonly object _instanceLock = new object();

    public CodabixSigning()
    {
        using var rsa = RSA.Create(4096);
        _privateParameters = rsa.ExportParameters(true);
        _publicParameters = rsa.ExportParameters(false);
    }

    public CodabixSigning(ReadOnlySpan<byte> rsaPrivateKey)
    {
        using var rsa = RSA.Create();
        // ImportRSAPrivateKey reads PKCS#1 RSAPrivateKey bytes, the same format SaveToString
        // writes.
        rsa.ImportRSAPrivateKey(rsaPrivateKey, out _);

        if (rsa.KeySize < 4096)
            throw new ArgumentException("RSA key must be at least 4096-bit long");

        _privateParameters = rsa.ExportParameters(true);
        _publicParameters = rsa.ExportParameters(false);
    }

    public static CodabixSigning? Instance
    {
        get
        {
            lock (_instanceLock)
            {
                return _instance;
            }
        }
        set
        {
            lock (_instanceLock)
            {
                _instance = value;
            }
        }
    }

    public static CodabixSigning LoadFromString(string content)
        => new(Convert.FromBase64String(content));

    /// <summary>
    /// Returns the public parameters unless the private ones are asked for explicitly.
    /// </summary>
    public RSAParameters GetRSAParameters(bool includePrivateParameters = false)
    {
        if (includePrivateParameters)
            return _privateParameters;
        else
            return _publicParameters;
    }

    public string SaveToString()
    {
        using var rsa = RSA.Create();
        rsa.ImportParameters(_privateParameters);

        var privateKeyBytes = rsa.ExportRSAPrivateKey();

        return Convert.ToBase64String(privateKeyBytes);
    }
}
