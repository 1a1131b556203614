/*
 * Describes a confidential user record with names, login fields and group memberships; Validate
 * normalizes and checks the login fields. The Datasource attribute adds IgnoreSecurityRestrictions
 * and a NullResolutionExpression, a SQL condition that excludes the row with uIndex 1. Memberships
 * are kept as an array of group ids mapped through the User_UserGroup join table.
 * UserGroup.UserIDs uses the same table with the foreign and primary key roles swapped. The
 * Actions metadata offers an Edit dialog and a User Groups dialog, and its key usergroups matches
 * the restriction on usergroupIDs.
 */
using System;
using Codabix.Handlers.Configuration;
using Codabix.Handlers.Configuration.DbConfig;

namespace Codabix.Handlers.Configuration.DbConfig.Customer;

[Datasource(DatasourceName, nameof(User), IsConfidential = true,
    IgnoreSecurityRestrictions = true, NullResolutionExpression = "\"uIndex\" <> 1")]
[Metadata(
    Name = "Actions",
    Type = FieldKind.Actions,
    ActionDefinitions = new[] { "Edit", "edit", "dialog", "User Groups", "usergroups", "dialog" },
    ActionRestriction = new string?[] { null },
    DBKey = "actions",
    CanWrite = true,
    Order = 10000)]
internal class User : BasicConfigObject
{
    public const string DatasourceName = nameof(User);

    private string _firstName = string.Empty;
    private string _lastName = string.Empty;

    private string _loginName = string.Empty;
    private string _loginEmail = string.Empty;
    private string _loginPhone = string.Empty;
    private string _loginPassword = string.Empty;

    // Starts as an empty array rather than null, so a user with no groups still has a non-null
    // list.
    private long[] _userGroupIds = Array.Empty<long>();

    public User() { }

    [Metadata(
        FieldName = "FirstName",
        DBKey = "firstname",
        Name = "First Name",
        Type = FieldKind.String,
        StringMaxLength = 200,
        CanWrite = true,
        Order = 10,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public string firstName
    {
        get => _firstName;
        set => _firstName = value;
    }

    [Metadata(
        FieldName = "LastName",
        DBKey = "lastname",
        Name = "Last Name",
        Type = FieldKind.String,
        StringMaxLength = 200,
        CanWrite = true,
        Order = 20,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public string lastName
    {
        get => _lastName;
        set => _lastName = value;
    }

    [Metadata(
        FieldName = "LoginName",
        DBKey = "loginname",
        Name = "Login Name",
        Type = FieldKind.String,
        StringMaxLength = 200,
        CanWrite = true,
        Order = 30,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public string loginName
    {
        get => _loginName;
        set => _loginName = value;
    }

    [Metadata(
        FieldName = "LoginEmail",
        DBKey = "loginemail",
        Name = "Login Email",
        Type = FieldKind.Email,
        StringMaxLength = 200,
        CanWrite = true,
        Order = 40,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public string loginEmail
    {
        get => _loginEmail;
        set => _loginEmail = value;
    }

    [Metadata(
        FieldName = "LoginPhone",
        DBKey = "loginphone",
        Name = "Phone Number",
        Type = FieldKind.String,
        StringMaxLength = 200,
        CanWrite = true,
        Order = 50,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public string loginPhone
    {
        get => _loginPhone;
        set => _loginPhone = value;
    }

    [Metadata(
        DBKey = "loginpassword",
        Name = "Login Password",
        Type = FieldKind.Password,
        CanWrite = true,
        Order = 60,
        ActionRestriction = new[] { "edit" }
    )]
    public string loginPassword
    {
        // Unlike the other text fields, the password is offered only under the edit action, not
        // under null.
        get => _loginPassword;
        set => _loginPassword = value;
    }

    [Metadata(
        Type = FieldKind.RecordMultiReferenceKey,
        DBType = "long[]",
        DBKey = "usergroups",
        Name = "",
        ActionRestriction = new[] { "usergroups" },
        CanWrite = true,
        ReferenceKeyTable = "User_UserGroup",
        ReferencingFK = "User",
        ReferencedPK = "UserGroup",
        KeyTable = "UserGroup",
        KeyDisplayExpression = "\"uName\"",
        Order = 70
    )]
    public long[] usergroupIDs
    {
        get => _userGroupIds;
        set => _userGroupIds = value;
    }

    public override void Validate()
    {
        // Empty email and phone become null first, so the IsNullOrEmpty checks further down skip
        // them, and after Validate an empty string is not kept for these two.
        if (string.IsNullOrEmpty(loginEmail))
            loginEmail = null!;

        if (string.IsNullOrEmpty(loginPhone))
            loginPhone = null!;

        if (!string.IsNullOrEmpty(loginName))
            foreach (var c in loginName)
            {
                // Any character of 128 or more is rejected, so a login name müller fails on ü
                // (252). The next check then rejects values below 32, such as tab (9), and also
                // DEL (127).
                if (c >= 128)
                    throw new InvalidOperationException(
                        "Login name may only contain ASCII characters (no problem for login email and phone)");

                if (c < 32 || c == 127)
                    throw new InvalidOperationException(
                        "Login name must not contain control characters (no problem for login email and phone)");
            }

        // Email is tested only when present; a null left by the first step passes without a
        // pattern check.
        if (!string.IsNullOrEmpty(loginEmail))
            if (!UserService.EmailPattern.IsMatch(loginEmail!))
                throw new InvalidOperationException("Email invalid.");

        // The phone is matched against LoginNamePattern, and only after it passes are the
        // PhoneNormalizePattern matches removed. This way the check sees the text as entered,
        // while the stored value is the normalized one.
        if (!string.IsNullOrEmpty(loginPhone))
        {
            if (!UserService.LoginNamePattern.IsMatch(loginPhone!))
                throw new InvalidOperationException("Phone invalid.");

            loginPhone = UserService.PhoneNormalizePattern.Replace(loginPhone!, string.Empty);
        }
    }
}
