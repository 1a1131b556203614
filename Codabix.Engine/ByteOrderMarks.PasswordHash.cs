using System.Security.Cryptography;
using Codabix.Security;

// The salted password hash of user logins, called under several names; all of them are the one
// CodabixPasswordSecurity.CreateSaltedPasswordHash (PBKDF2) with a random salt.
internal static partial class ByteOrderMarks
{
    private const int PasswordSaltLength = 32;

    /// <summary>Creates a new random password salt.</summary>
    public static byte[] CreatePasswordSalt() => RandomNumberGenerator.GetBytes(PasswordSaltLength);

    /// <inheritdoc cref="CreatePasswordSalt"/>
    public static byte[] GenerateSalt() => CreatePasswordSalt();

    /// <summary>Computes the salted hash of <paramref name="password"/>.</summary>
    public static byte[] CreatePasswordHash(string password, byte[] salt) => CodabixPasswordSecurity.CreateSaltedPasswordHash(password, salt);

    /// <inheritdoc cref="CreatePasswordHash"/>
    public static byte[] ComputePasswordHash(string password, byte[] salt) => CreatePasswordHash(password, salt);

    /// <inheritdoc cref="CreatePasswordHash"/>
    public static byte[] CreatePasswordHash(string password, ArraySegment<byte> salt) => CreatePasswordHash(password, salt.ToArray());
}
