/*
 * Holds one user's login data and group memberships and checks login attempts against them. Id -1
 * marks the anonymous user, which needs no login name and fails both VerifyLoginName and
 * VerifyLoginPassword. Other users match by login name, email or phone number without regard to
 * case. A password matches when hashing it with the stored salt through the nested transformation
 * gives the stored bytes.
 */
using Codabix;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using Lorvirix;

internal sealed class UserRecord : ICodabixUser
{
    private readonly long id;
    private readonly string firstName;
    private readonly string lastName;
    private readonly string loginName;
    private readonly string loginEmail;
    private readonly string loginPhoneNumber;
    private readonly byte[] loginPassword;
    private readonly CodabixUserGroupCollection userGroups;
    private readonly CodabixUserGroupReadOnlyCollection readOnlyUserGroups;
    private readonly SaltedPasswordTransformation passwordTransformation;

    public UserRecord(long userId, string firstName, string lastName, string loginName, string loginEmail, string loginPhoneNumber, byte[] loginPassword, byte[] passwordHashSalt)
    {
        // A login name is required only for users other than the anonymous one.
        if (userId != -1)
        {
            Guard.DenyNull(loginName, StringTable.GetString2(-1202380255));
        }

        id = userId;
        this.firstName = firstName;
        this.lastName = lastName;
        this.loginName = loginName;
        this.loginEmail = loginEmail;
        this.loginPhoneNumber = loginPhoneNumber;
        this.loginPassword = loginPassword;
        userGroups = new CodabixUserGroupCollection();
        readOnlyUserGroups = new CodabixUserGroupReadOnlyCollection(userGroups);
        passwordTransformation = new SaltedPasswordTransformation(passwordHashSalt);
    }

    public long Id
    {
        get => id;
    }

    public bool IsAnonymousUser
    {
        get => id == -1L;
    }

    public string FirstName
    {
        get => firstName;
    }

    public string LastName
    {
        get => lastName;
    }

    public string LoginName
    {
        get => loginName;
    }

    public string LoginEmail
    {
        get => loginEmail;
    }

    public string LoginPhoneNumber
    {
        get => loginPhoneNumber;
    }

    public byte[] LoginPassword
    {
        get => loginPassword;
    }

    public CodabixUserGroupReadOnlyCollection UserGroups
    {
        get => readOnlyUserGroups;
    }

    public ICodabixUserPasswordTransformation PasswordTransformation
    {
        get => passwordTransformation;
    }

    /// <summary>Adds a group of the user (while the users are loaded).</summary>
    internal void AddUserGroup(ICodabixUserGroup userGroup) => userGroups.Add(userGroup);

    public override bool Equals(object obj)
    {
        // Equality and hash code use only the id, so two records with the same id but different
        // names compare equal.
        if (this == obj)
            return true;
        if (obj is not UserRecord other)
            return false;
        return id == other.id;
    }

    public override int GetHashCode()
    {
        return id.GetHashCode();
    }

    public bool VerifyLoginName(string loginName)
    {
        if (id != -1L)
        {
            // The ordinal ignore-case comparison lets "ADMIN" match a login name of "admin"
            // without culture-specific case rules.
            if (string.Equals(loginName, this.loginName, StringComparison.OrdinalIgnoreCase) || string.Equals(loginName, loginEmail, StringComparison.OrdinalIgnoreCase) || string.Equals(loginName, loginPhoneNumber, StringComparison.OrdinalIgnoreCase))
                 return true;
        }

        return false;
    }

    public bool VerifyLoginPassword(string loginPassword)
    {
        // With no stored hash the check fails rather than accepting any input.
        if (id == -1L || this.loginPassword is null)
            return false;

        byte[] newValue = passwordTransformation.TransformPassword(loginPassword);
        // A null hash results from a missing salt and counts as a failed login.
        if (newValue == null)
            return false;

        // FixedTimeEquals takes the same time whatever the byte contents, and returns false for
        // arrays of different length.
        return CryptographicOperations.FixedTimeEquals(newValue, this.loginPassword);
    }

    private sealed class SaltedPasswordTransformation : ICodabixUserPasswordTransformation
    {
        private readonly byte[] salt;

        public SaltedPasswordTransformation(byte[] passwordHashSalt)
        {
            salt = passwordHashSalt;
        }

        public byte[] TransformPassword(string value)
        {
            Guard.DenyNull(value, StringTable.GetString2(-1202380272));

            // Without a salt no hash is produced, so callers get null instead of an unsalted hash.
            if (salt == null)
                return null;

            return ByteOrderMarks.CreatePasswordHash(value, new ArraySegment<byte>(salt));
        }
    }
}
