/*
 * Holds the symmetric key that encrypts stored passwords, and hashes user login passwords. The key
 * and associated data are generated, or loaded from JSON read from a string, stream or the key
 * file in a directory, and saved back the same way. Every encrypt and decrypt call goes through
 * the one AuthenticatedEncryption object built in the constructor. String overloads carry the
 * ciphertext as Base64; span overloads work on raw bytes. A process-wide instance can be published
 * through a lock-guarded static property.
 */
using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Codabix.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorvirix.Security.Cryptography;

namespace Codabix.Security;

public class CodabixPasswordSecurity
{
    public const string SettingsPasswordKeyFileName = "project.cbxkeys";

    private static CodabixPasswordSecurity? _instance;

    /// <summary>
    /// Built once from _key and _associatedData; all encryption and decryption in this class goes
    /// through it.
    /// </summary>
    private readonly AuthenticatedEncryption _aead;
    /// <summary>
    /// Kept only so SaveToString can write them out again; they are not used directly for
    /// encryption.
    /// </summary>
    private readonly byte[] _key, _associatedData;
    private readonly bool _keySupportsAssociatedData;
    private static readonly object _instanceLock = new object();

    /// <summary>
    /// The key and associated data arrays are stored as given, not copied, so the caller must not
    /// change them afterwards.
    /// </summary>
    public CodabixPasswordSecurity((byte[] Key, byte[] AssociatedData) passwordKey, bool keySupportsAssociatedData = true)
    {
        _key = passwordKey.Key;
        _associatedData = passwordKey.AssociatedData;
        _keySupportsAssociatedData = keySupportsAssociatedData;
        _aead = new AuthenticatedEncryption(_key, _associatedData, keySupportsAssociatedData, false);
    }

    /// <summary>
    /// Creates the password security with a newly generated key (see <see cref="GeneratePasswordKey"/>).
    /// </summary>
    public CodabixPasswordSecurity(bool keySupportsAssociatedData)
        : this(GeneratePasswordKey(), keySupportsAssociatedData)
    {
    }

    /// <summary>
    /// Stays null until some caller assigns it; the lock makes reads and writes of the shared slot
    /// safe across threads.
    /// </summary>
    public static CodabixPasswordSecurity? Instance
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

    public bool KeySupportsAssociatedData => _keySupportsAssociatedData;

    /// <summary>
    /// Sizes the buffers at 32 key bytes and 48 associated-data bytes, which
    /// AuthenticatedEncryption.GenerateKey then fills.
    /// </summary>
    public static (byte[] Key, byte[] AssociatedData) GeneratePasswordKey()
    {
        var key = new byte[32];
        var associatedData = new byte[48];

        AuthenticatedEncryption.GenerateKey(key, associatedData);

        return (key, associatedData);
    }

    public static CodabixPasswordSecurity? LoadFromStream(Stream stream)
    {
        string content;
        // Disposing the reader also closes the stream passed in.
        using (var reader = new StreamReader(stream, Encoding.UTF8))
        {
            content = reader.ReadToEnd();
        }

        return LoadFromString(content);
    }

    public static CodabixPasswordSecurity? LoadFromString(string content)
    {
        var passwordJson = content.ParseJObject();
        // Reads the Base64 "Key" and "AssociatedData" properties, which SaveToString writes under
        // the same names.
        byte[] key = Convert.FromBase64String((string?)passwordJson["Key"]!), associatedData = Convert.FromBase64String((string?)passwordJson["AssociatedData"]!);
        // A file without the "keySupportsAssociatedData" flag loads with it set to false, not the
        // constructor's default of true.
        bool keySupportsAssociatedData = (bool?)passwordJson["keySupportsAssociatedData"] ?? false;

        return new CodabixPasswordSecurity((key, associatedData), keySupportsAssociatedData);
    }

    public static CodabixPasswordSecurity? LoadFromDirectory(string directory)
    {
        // FileShare.Read lets other readers open the key file while it is being read.
        using var settingsKeyFileStream = File.Open(Path.Combine(directory, SettingsPasswordKeyFileName), FileMode.Open, FileAccess.Read, FileShare.Read);

        return LoadFromStream(settingsKeyFileStream);
    }

    // Salted hashes of user login passwords (the codabix_user password_salt/password_hash columns): PBKDF2 with SHA-256.
    private const int SaltedPasswordHashIterations = 100_000;
    private const int SaltedPasswordHashLength = 32;

    public static byte[] CreateSaltedPasswordHash(string password, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(password, salt, SaltedPasswordHashIterations, HashAlgorithmName.SHA256, SaltedPasswordHashLength);

    /// <summary>
    /// Recomputes the hash and compares it in fixed time, so the time taken does not show how many
    /// leading bytes match. A stored hash of another length compares as unequal.
    /// </summary>
    public static bool VerifySaltedPasswordHash(string password, byte[] salt, byte[] passwordHash)
        => CryptographicOperations.FixedTimeEquals(CreateSaltedPasswordHash(password, salt), passwordHash);

    /// <summary>
    /// Does nothing if the key file does not exist.
    /// </summary>
    public static void DeleteFromDirectory(string dataDirectory)
    {
        FileInfo file = new(Path.Combine(dataDirectory, SettingsPasswordKeyFileName));

        if (file.Exists)
            file.Delete();
    }

    /// <summary>
    /// A null password comes back as null. When doNotEncryptEmptyString is set, "" comes back as
    /// "", so empty values stay readable in storage.
    /// </summary>
    [return: NotNullIfNotNull("password")]
    public string? EncryptPassword(string? password, bool doNotEncryptEmptyString = false)
    {
        if (password is null)
            return null;

        if (doNotEncryptEmptyString && password.Length == 0)
            return string.Empty;

        int passwordByteCount = Encoding.UTF8.GetByteCount(password);
        // The pool can hand back a larger array than asked for, so every span below is cut to the
        // exact byte count.
        byte[] passwordBuffer = ArrayPool<byte>.Shared.Rent(passwordByteCount);

        try
        {
            Span<byte> passwordSpan = passwordBuffer.AsSpan()[..passwordByteCount];
            Encoding.UTF8.GetBytes(password, passwordSpan);

            int cipherTextByteCount = _aead.GetCiphertextLength(passwordSpan.Length);
            byte[] cipherTextBuffer = ArrayPool<byte>.Shared.Rent(cipherTextByteCount);

            try
            {
                Span<byte> cipherTextSpan = cipherTextBuffer.AsSpan()[..cipherTextByteCount];

                _aead.Encrypt(passwordSpan, cipherTextSpan);

                return Convert.ToBase64String(cipherTextSpan);
            }
            finally
            {
                // Both rented buffers are zeroed before they go back to the shared pool, so
                // password bytes and ciphertext do not stay in memory that other code will rent.
                CryptographicOperations.ZeroMemory(cipherTextBuffer);
                ArrayPool<byte>.Shared.Return(cipherTextBuffer);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(passwordBuffer);
            ArrayPool<byte>.Shared.Return(passwordBuffer);
        }
    }

    /// <summary>
    /// Byte form of the string overload. It returns a new array of exactly the ciphertext length,
    /// which the caller owns, and does no Base64 step.
    /// </summary>
    public byte[] EncryptPassword(ReadOnlySpan<byte> password, bool doNotEncryptEmptyString = false)
    {
        if (doNotEncryptEmptyString && password.Length == 0)
            return Array.Empty<byte>();

        var cipher = new byte[_aead.GetCiphertextLength(password.Length)];
        _aead.Encrypt(password, cipher.AsSpan());

        return cipher;
    }

    [return: NotNullIfNotNull("encryptedPassword")]
    public string? DecryptPassword(string? encryptedPassword, bool doNotEncryptEmptyString = false)
        => DecryptPassword(encryptedPassword, out var decryptedPassword, doNotEncryptEmptyString, true) ? decryptedPassword : null;

    /// <summary>
    /// On success, the segment covers the decrypted bytes at the start of a new array that may be
    /// longer.
    /// </summary>
    public ArraySegment<byte> DecryptPassword(ReadOnlySpan<byte> encryptedPassword, bool doNotEncryptEmptyString = false)
        => DecryptPassword(encryptedPassword, out var decryptedPassword, doNotEncryptEmptyString, true) ? decryptedPassword : default;

    /// <summary>
    /// Returns false instead of throwing when the Base64 or the decryption fails.
    /// </summary>
    public bool TryDecryptPassword(string? encryptedPassword, [NotNullWhen(true)] out string? decryptedPassword, bool doNotEncryptEmptyString = false)
        => DecryptPassword(encryptedPassword, out decryptedPassword, doNotEncryptEmptyString, false);

    public bool TryDecryptPassword(ReadOnlySpan<byte> encryptedPassword, out ArraySegment<byte> decryptedPassword, bool doNotEncryptEmptyString = false)
        => DecryptPassword(encryptedPassword, out decryptedPassword, doNotEncryptEmptyString, false);

    public void SaveToStream(Stream stream)
    {
        var content = SaveToString();

        // Disposing the writer also closes the stream passed in.
        using var writer = new StreamWriter(stream, Encoding.UTF8);
        writer.Write(content);
    }

    public string SaveToString()
    {
        JObject passwordJson = new();
        passwordJson["Key"] = Convert.ToBase64String(_key);
        passwordJson["AssociatedData"] = Convert.ToBase64String(_associatedData);
        passwordJson["keySupportsAssociatedData"] = _keySupportsAssociatedData;

        // Writes a single-line JSON object that LoadFromString can read back.
        return passwordJson.ToString(Formatting.None);
    }

    public void SaveToDirectory(string directory)
    {
        // FileMode.Create replaces an existing key file, and FileShare.None locks out other access
        // while writing.
        using var settingsKeyFileStream = File.Open(Path.Combine(directory, SettingsPasswordKeyFileName), FileMode.Create, FileAccess.Write, FileShare.None);

        SaveToStream(settingsKeyFileStream);
    }

    /// <summary>
    /// Shared by the public string decrypt methods. throwOnFailedDecryption decides whether bad
    /// Base64 or failed decryption throws or returns false. A null input succeeds with a null
    /// result.
    /// </summary>
    private bool DecryptPassword(string? encryptedPassword, out string? decryptedPassword, bool doNotEncryptEmptyString, bool throwOnFailedDecryption)
    {
        decryptedPassword = null;

        if (encryptedPassword is null)
            return true;

        if (doNotEncryptEmptyString && encryptedPassword.Length == 0)
        {
            decryptedPassword = string.Empty;
            return true;
        }

        // Surrounding whitespace is trimmed first, so a "\0" followed by spaces is still found and
        // removed.
        var encryptedPasswordSpan = encryptedPassword.AsSpan().Trim();
        if (encryptedPasswordSpan.EndsWith("\0", StringComparison.Ordinal)) // terminating null character is sometimes added if the xml data is not read as string, but instead directly via a xaml database (codabix desktop uses direct xaml database access if database config setting "remote" is set to false
            encryptedPasswordSpan = encryptedPasswordSpan[..^1];

        // Every 4 Base64 characters decode to at most 3 bytes, rounded up. For example, 8
        // characters give (10 / 4) * 3 = 6 bytes, and 6 characters give (8 / 4) * 3 = 6.
        var cipherTextExpectedMaximumMaximumByteCount = ((encryptedPasswordSpan.Length + 2) / 4) * 3;
        byte[] cipherTextBuffer = ArrayPool<byte>.Shared.Rent(cipherTextExpectedMaximumMaximumByteCount);

        try
        {
            if (!Convert.TryFromBase64Chars(encryptedPasswordSpan, cipherTextBuffer, out var cipherTextByteCount))
            {
                if (throwOnFailedDecryption)
                    throw new CryptographicException("Post-decryption error: Failed to convert base64 string to byte array");
                else
                    return false;
            }

            var cipherTextSpan = cipherTextBuffer.AsSpan()[..cipherTextByteCount];

            // Asks AuthenticatedEncryption for the largest plaintext this ciphertext can produce;
            // the byte count actually written is returned by the decrypt call.
            int plaintextExpectedMaximumByteCount = _aead.GetMaxPlaintextLength(cipherTextSpan.Length);
            byte[] plaintextBuffer = ArrayPool<byte>.Shared.Rent(plaintextExpectedMaximumByteCount);

            try
            {
                int plaintextByteCount;

                if (throwOnFailedDecryption)
                    plaintextByteCount = _aead.Decrypt(cipherTextSpan, plaintextBuffer);
                else if (!_aead.TryDecrypt(cipherTextSpan, plaintextBuffer, out plaintextByteCount))
                    return false;

                var plaintextSpan = plaintextBuffer.AsSpan()[..plaintextByteCount];

                decryptedPassword = Encoding.UTF8.GetString(plaintextSpan);
                return true;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(plaintextBuffer);
                ArrayPool<byte>.Shared.Return(plaintextBuffer);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(cipherTextBuffer);
            ArrayPool<byte>.Shared.Return(cipherTextBuffer);
        }
    }

    /// <summary>
    /// Unlike the string form, there is no null, trimming or Base64 handling here. The plaintext
    /// array is sized to the maximum length, and the segment limits it to the bytes that were
    /// written.
    /// </summary>
    private bool DecryptPassword(ReadOnlySpan<byte> encryptedPassword, out ArraySegment<byte> decryptedPassword, bool doNotEncryptEmptyString, bool throwOnFailedDecryption)
    {
        if (doNotEncryptEmptyString && encryptedPassword.Length == 0)
        {
            decryptedPassword = Array.Empty<byte>();
            return true;
        }

        var plaintext = new byte[_aead.GetMaxPlaintextLength(encryptedPassword.Length)];
        int plaintextByteCount;

        if (throwOnFailedDecryption)
        {
            plaintextByteCount = _aead.Decrypt(encryptedPassword, plaintext);
        }
        else if (!_aead.TryDecrypt(encryptedPassword, plaintext, out plaintextByteCount))
        {
            decryptedPassword = default;
            return false;
        }

        decryptedPassword = new(plaintext, 0, plaintextByteCount);
        return true;
    }
}
