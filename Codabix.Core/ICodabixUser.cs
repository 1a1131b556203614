/*
 * Read-only user record with names, login details, stored password bytes, groups and a password
 * transformation, plus methods that verify a login name or password.
 */
using System;

namespace Codabix
{
    public interface ICodabixUser
    {
        Int64 Id { get; }
        Boolean IsAnonymousUser { get; }
        String FirstName { get; }
        String LastName { get; }
        String LoginName { get; }
        String LoginEmail { get; }
        String LoginPhoneNumber { get; }
        Byte[] LoginPassword { get; }
        CodabixUserGroupReadOnlyCollection UserGroups { get; }
        ICodabixUserPasswordTransformation PasswordTransformation { get; }
        Boolean VerifyLoginName(String loginName);
        Boolean VerifyLoginPassword(String loginPassword);
    }
}
