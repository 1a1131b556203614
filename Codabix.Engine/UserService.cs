/*
 * Reads and maintains users, user groups and their links to nodes in the main database. GetUsers
 * assembles users and groups in two passes: first the user rows joined to their live groups, then
 * the node links of the groups it found. Each write method opens its own connection and
 * transaction, commits once all its statements succeed, and otherwise rolls back and rethrows.
 * Deletes only set uIsDeleted, and reads skip such rows. Writes record user 1 in the
 * created/modified columns, and the user with index -1 is the admin entity, which cannot be
 * updated or deleted.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Codabix;
using Codabix.Common;
using Lorvirix;

sealed partial class UserService : ICodabixUserService
{
	/// <summary>
	/// Accepts one or more letters, digits, underscores, dots or hyphens and nothing else; for
	/// example "j.doe-2" matches and "j doe" does not.
	/// </summary>
	public static readonly Regex LoginNamePattern = new(@"^[a-zA-Z0-9_.-]+$");
	/// <summary>
	/// Matches single whitespace, hyphen, dot, slash and parenthesis characters, so replacing its
	/// matches with nothing turns "+1 (555) 010-99" into "+155501099".
	/// </summary>
	public static readonly Regex PhoneNormalizePattern = new(@"[\s\-./()]");
	/// <summary>
	/// The local part is one or more of the listed characters. The domain is one or more
	/// dot-separated labels, each 1 to 63 characters long, starting and ending with a letter or
	/// digit, with hyphens allowed only inside.
	/// </summary>
	public static readonly Regex EmailPattern = new(@"^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)*$");
	/// <summary>
	/// An optional leading plus followed only by digits; a normalized phone such as "+155501099"
	/// matches.
	/// </summary>
	public static readonly Regex PhonePattern = new(@"^\+?\d+$");

	public (IEnumerable<ICodabixUser> Users, IEnumerable<ICodabixUserGroup> UserGroups) GetUsers(bool noOne = false, string? loginName = null, long? userID = null, Func<ICodabixUser, bool>? filter = null)
	{
		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbCommand cmd = dbCon.CreateCommand();
		var userGroupsList = new Dictionary<long, CodabixUserGroup>();
		var userDict = new Dictionary<long, UserRecord>();

		string whereClause;
		// noOne selects only the admin row (index -1). Otherwise loginName takes precedence over
		// userID, and that branch excludes -1. With none of the three given, every non-deleted
		// user is read.
		if (noOne || loginName != null || userID != null)
		{
			if (!noOne)
			{
				whereClause = $" WHERE u.uIndex <> {(-1L).ToInvariantString()} AND ({(loginName != null ? "u.uLoginName = @LoginName" : "u.uIndex = @User")})";
			}
			else
			{
				whereClause = $" WHERE u.uIndex = {(-1L).ToInvariantString()}";
			}
		}
		else
		{
			whereClause = string.Empty;
		}

		// The LEFT JOIN yields one row per user and group, or one row with a null group for a user
		// in no live group. Deleted groups are removed inside the join, so they never hide the
		// user row.
		cmd.SetCommandTextExt("SELECT u.uIndex AS uIndex, u.uFirstName AS uFirstName, u.uLastName AS uLastName, u.uLoginName AS uLoginName, u.uLoginEmail AS uLoginEmail, u.uLoginPhone AS uLoginPhone, u.uLoginPassword AS uLoginPassword, u.uLoginSalt AS uLoginSalt, uug.uUserGroup AS uug_uUserGroup, ug.uName AS ugName, ug.uAccessType AS ugAccessType FROM (SELECT * FROM tUser WHERE uIsDeleted = 0) u LEFT JOIN (tUser_UserGroup uug INNER JOIN tUserGroup ug ON ug.uIndex = uug.uUserGroup AND ug.uIsDeleted = 0) ON uug.uUser = u.uIndex" + whereClause + " ORDER BY u.uIndex");

		if (!noOne)
		{
			if (loginName != null)
			{
				cmd.AddParameterExt("@LoginName", loginName);
			}
			else if (userID != null)
			{
				// When loginName is given, userID is ignored, matching the WHERE clause built
				// above.
				cmd.AddParameterExt("@User", userID);
			}
		}

		using (DbDataReader reader = cmd.ExecuteReader())
		{
			while (reader.Read())
			{
				long thisUserID = reader.GetInt64("uIndex");
				// Rows for a user arrive as one row per group, so only the first row builds the
				// record and later rows add more groups to it.
				if (!userDict.TryGetValue(thisUserID, out UserRecord? user))
				{
					byte[]? loginPassword = reader.IsDBNull("uLoginPassword") ? null : reader.GetBytesExt("uLoginPassword");
					byte[]? loginSalt = reader.IsDBNull("uLoginSalt") ? null : reader.GetBytesExt("uLoginSalt");
					user = new(reader.GetInt64("uIndex"), reader.GetString("uFirstName"), reader.GetString("uLastName"), reader.IsDBNull("uLoginName") ? null : reader.GetString("uLoginName"), reader.IsDBNull("uLoginEmail") ? null : reader.GetString("uLoginEmail"), reader.IsDBNull("uLoginPhone") ? null : reader.GetString("uLoginPhone"), loginPassword, loginSalt);
					// A rejected user is not stored, so each of its later rows rebuilds the record
					// and asks the filter again. The continue also skips that row's group, so a
					// group seen only through rejected users is never created.
					if (filter?.Invoke(user) == false)
					{
						continue;
					}
					userDict.Add(thisUserID, user);
				}

				if (reader.IsDBNull("uug_uUserGroup"))
				{
					continue;
				}

				{
					long ugId = reader.GetInt64("uug_uUserGroup");
					// Groups are shared across users: the first row that names a group creates it,
					// and later rows only link further users to the same instance.
					if (!userGroupsList.TryGetValue(ugId, out CodabixUserGroup? ug))
					{
						string ugName = reader.GetString("ugName");
						CodabixUserGroupAccessType thisAccessType = (CodabixUserGroupAccessType)reader.GetInt64("ugAccessType");
						ug = new(ugId, ugName, thisAccessType);
						userGroupsList.Add(ugId, ug);
					}

					ug.Users.Add(user);
					user.AddUserGroup(ug);
				}
			}
		}

		// The second query takes no parameters, so the login name or user parameter from the first
		// query is removed before the command is reused.
		cmd.Parameters.Clear();

		// Fill in list of allowed nodes for the user group
		string? ugList = null;
		// Only a restricted read narrows the node query to the groups just found. An unrestricted
		// read loads every node link and relies on the dictionary lookup below to drop links to
		// groups it did not read.
		if (noOne || loginName != null || userID != null)
		{
			StringBuilder sb = new();

			foreach (CodabixUserGroup ug in userGroupsList.Values)
			{
				if (sb.Length > 0)
				{
					sb.Append(',');
				}

				sb.Append(ug.Id.ToInvariantString());
			}

			if (sb.Length == 0)
			{
				// An empty IN list is not valid SQL, so -1 stands in and matches no group. With
				// groups 3 and 7 the clause becomes " WHERE uug.uUserGroup IN (3,7)".
				ugList = " WHERE uug.uUserGroup IN (-1)";
			}
			else
			{
				ugList = $" WHERE uug.uUserGroup IN ({sb})";
			}
		}

		cmd.SetCommandTextExt(@$"SELECT n.uIndex AS nIndex, n.uUUID AS nUUID, uug.uUserGroup AS uug_uUserGroup FROM tNode n INNER JOIN tNode_UserGroup uug ON n.uIndex = uug.uNode{((!noOne) && loginName == null && userID == null ? string.Empty : ugList)} ORDER BY n.uIndex");
		using (DbDataReader reader = cmd.ExecuteReader())
		{
			while (reader.Read())
			{
				CodabixNodeIdentifier nodeId = new(reader.GetInt64("nIndex"), Guid.Parse(reader.GetString("nUUID")));

				long ugId = reader.GetInt64("uug_uUserGroup");
				// Links to groups that are not in the result, such as deleted groups or groups of
				// filtered users, are skipped.
				if (userGroupsList.TryGetValue(ugId, out CodabixUserGroup? ug))
				{
					ug.NodeIdentifiers.Add(nodeId);
				}
			}
		}

		// Returns the dictionaries' value collections directly, in the order the records were
		// added.
		return (userDict.Values, userGroupsList.Values);
	}
	public void AddNodeUserGroup(IEnumerable<(long GroupId, long NodeId)> assignments)
	{
		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransactionExt();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			// Duplicate links are skipped instead of failing the batch: MySQL gets INSERT IGNORE,
			// SQL Server gets a TRY block with an empty CATCH, and any other provider gets INSERT
			// OR IGNORE.
			cmd.SetCommandTextExt($"{(cmd.IsMsSqlCommand() ? "BEGIN TRY " : string.Empty)}INSERT {(cmd.IsMySqlCommand() ? "IGNORE " : !cmd.IsMsSqlCommand() ? "OR IGNORE " : string.Empty)}INTO tNode_UserGroup (uNode, uUserGroup, uModifiedBy, uModifiedAt, uCreatedBy, uCreatedAt) VALUES (@Node, @UserGroup, @uUser, {cmd.GetNowExpression()}, @uUser, {cmd.GetNowExpression()}){(cmd.IsMsSqlCommand() ? " END TRY BEGIN CATCH END CATCH" : string.Empty)}");
			DbParameter nodeParam = cmd.AddParameterExt("@Node", DbType.Int64);
			DbParameter userGroupParam = cmd.AddParameterExt("@UserGroup", DbType.Int64);
			cmd.AddParameterExt("@uUser", 1L);
			// One prepared command is reused for every pair; only the two parameter values change
			// between executions.
			cmd.Prepare();

			// All pairs share one transaction, so one failing pair rolls back the whole batch. An
			// empty sequence commits without writing anything.
			foreach (var ass in assignments)
			{
				nodeParam.Value = ass.NodeId;
				userGroupParam.Value = ass.GroupId;
				cmd.ExecuteNonQuery();
			}

			transaction.Commit();
		}
		catch
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}
	public void AddUserUserGroup(IEnumerable<(long GroupId, long UserId)> assignments)
	{
		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransactionExt();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			// Same dialect handling as AddNodeUserGroup, so assigning a user to a group it already
			// belongs to is a no-op.
			cmd.SetCommandTextExt($"{(cmd.IsMsSqlCommand() ? "BEGIN TRY " : string.Empty)}INSERT {(cmd.IsMySqlCommand() ? "IGNORE " : !cmd.IsMsSqlCommand() ? "OR IGNORE " : string.Empty)}INTO tUser_UserGroup (uUser, uUserGroup, uModifiedBy, uModifiedAt, uCreatedBy, uCreatedAt) VALUES (@User, @UserGroup, @uUser, {cmd.GetNowExpression()}, @uUser, {cmd.GetNowExpression()}){(cmd.IsMsSqlCommand() ? " END TRY BEGIN CATCH END CATCH" : string.Empty)}");
			DbParameter userParam = cmd.AddParameterExt("@User", DbType.Int64);
			DbParameter userGroupParam = cmd.AddParameterExt("@UserGroup", DbType.Int64);
			cmd.AddParameterExt("@uUser", 1L);
			cmd.Prepare();

			foreach (var ass in assignments)
			{
				userParam.Value = ass.UserId;
				userGroupParam.Value = ass.GroupId;
				cmd.ExecuteNonQuery();
			}

			transaction.Commit();
		}
		catch
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}
	public void RemoveNodeUserGroup(IEnumerable<(long GroupId, long NodeId)> assignments)
	{
		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransactionExt();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			cmd.SetCommandTextExt("DELETE FROM tNode_UserGroup WHERE uNode = @Node AND uUserGroup = @UserGroup");
			DbParameter nodeParam = cmd.AddParameterExt("@Node", DbType.Int64);
			DbParameter userGroupParam = cmd.AddParameterExt("@UserGroup", DbType.Int64);
			cmd.Prepare();

			// Deleting a pair that does not exist affects no rows and raises no error.
			foreach (var ass in assignments)
			{
				nodeParam.Value = ass.NodeId;
				userGroupParam.Value = ass.GroupId;
				cmd.ExecuteNonQuery();
			}

			transaction.Commit();
		}
		catch
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}
	public void RemoveUserUserGroup(IEnumerable<(long GroupId, long UserId)> assignments)
	{
		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransactionExt();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			cmd.SetCommandTextExt("DELETE FROM tUser_UserGroup WHERE uUser = @User AND uUserGroup = @UserGroup");
			DbParameter userParam = cmd.AddParameterExt("@User", DbType.Int64);
			DbParameter userGroupParam = cmd.AddParameterExt("@UserGroup", DbType.Int64);
			cmd.Prepare();

			foreach (var ass in assignments)
			{
				userParam.Value = ass.UserId;
				userGroupParam.Value = ass.GroupId;
				cmd.ExecuteNonQuery();
			}

			transaction.Commit();
		}
		catch
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}
	/// <summary>
	/// Validate is called with true here and false in UpdateUserGroup, before any connection is
	/// opened.
	/// </summary>
	public long CreateUserGroup(CodabixUserGroupStructure userGroup)
	{
		Validate(userGroup, true);

		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransaction();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			cmd.SetCommandTextExt($"INSERT INTO tUserGroup (uName, uAccessType, uModifiedBy, uModifiedAt, uCreatedBy, uCreatedAt) VALUES (@Name, @AccessType, @uUser, {cmd.GetNowExpression()}, @uUser, {cmd.GetNowExpression()});");
			// Appending the last-inserted-ID query to the same batch makes ExecuteScalar return
			// the new group's index within this transaction.
			cmd.CommandText += cmd.GetSqlForGettingLastInsertedID();

			cmd.AddParameterExt("@Name", userGroup.Name);
			cmd.AddParameterExt("@AccessType", (int)userGroup.AccessType);
			cmd.AddParameterExt("@uUser", 1L);

			long ugID = Database.ValidateGeneratedID((long)cmd.ExecuteScalar());
			cmd.Parameters.Clear();

			transaction.Commit();

			return ugID;
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}
	/// <summary>
	/// Applies only the fields whose IsSet flag is true. A group with no flag set returns before a
	/// connection is opened.
	/// </summary>
	public void UpdateUserGroup(long userGroupId, CodabixUserGroupStructure userGroup)
	{
		Validate(userGroup, false);

		if (userGroup is not null)
		{
			if (userGroup.NameIsSet == false && userGroup.AccessTypeIsSet == false)
			{
				return;
			}
		}

		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransactionExt();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;

			StringBuilder set = new();
			// The command and the SET builder travel together in the state struct, passed by ref
			// to each AddAssignment call.
			UserGroupUpdateState state = new() { Command = cmd, Assignments = set };
			if (userGroup.NameIsSet)
			{
				AddAssignment("uName", userGroup.Name, ref state);
			}

			if (userGroup.AccessTypeIsSet)
			{
				AddAssignment("uAccessType", (int)userGroup.AccessType, ref state);
			}

			// If the assignments added no parameter to the command, nothing is written and the
			// transaction is left uncommitted.
			if (cmd.Parameters.Count == 0)
			{
				return;
			}

			cmd.CommandText = @$"UPDATE tUserGroup SET {set}, uModifiedAt = {cmd.GetNowExpression()}, uModifiedBy = @uUser WHERE uIndex = @Index";
			cmd.AddParameterExt("@Index", userGroupId);
			cmd.AddParameterExt("@uUser", 1L);
			int count = cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			// A zero row count means no row has that index, and the exception is thrown inside the
			// try, so the catch rolls back.
			if (count == 0)
			{
				throw new ArgumentException($"The specified user group ({userGroupId.ToInvariantString()}) does not exist");
			}

			transaction.Commit();
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}
	public void DeleteUserGroup(long userGroupId)
	{
		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransactionExt();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			// Soft delete: the row stays, but GetUsers joins only groups with uIsDeleted = 0, so
			// the group and its node links stop appearing there.
			cmd.CommandText = @$"UPDATE tUserGroup SET uIsDeleted = 1, uModifiedAt = {cmd.GetNowExpression()}, uModifiedBy = @uUser WHERE uIndex = @Index";
			cmd.AddParameterExt("@Index", userGroupId);
			cmd.AddParameterExt("@uUser", 1L);
			int count = cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			if (count == 0)
			{
				throw new ArgumentException($"The specified user group ({userGroupId.ToInvariantString()}) does not exist");
			}

			transaction.Commit();
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}
	public long CreateUser(CodabixUserStructure user)
	{
		Validate(user, true);

		string? loginPhone = user.LoginPhone;
		if (loginPhone != null)
		{
			// Separators are stripped before storing, so "+1 555-0199" and "+1 (555) 0199" are
			// saved as the same value.
			loginPhone = PhoneNormalizePattern.Replace(loginPhone, string.Empty);
		}

		// A new salt is generated for every user, and only the salted hash and the salt are
		// stored, never the password itself.
		byte[] newUserSalt = ByteOrderMarks.CreatePasswordSalt();
		byte[] newUserPasswordHash = ByteOrderMarks.CreatePasswordHash(user.LoginPassword, newUserSalt);

		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransaction();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			cmd.SetCommandTextExt($"INSERT INTO tUser (uFirstName, uLastName, uLoginName, uLoginEmail, uLoginPhone, uLoginPassword, uLoginSalt, uModifiedBy, uModifiedAt, uCreatedBy, uCreatedAt) VALUES (@FirstName, @LastName, @LoginName, @LoginEmail, @LoginPhone, @LoginPassword, @LoginSalt, @uUser, {cmd.GetNowExpression()}, @uUser, {cmd.GetNowExpression()});");
			cmd.CommandText += cmd.GetSqlForGettingLastInsertedID();

			cmd.AddParameterExt("@FirstName", user.FirstName);
			cmd.AddParameterExt("@LastName", user.LastName);
			cmd.AddParameterExt("@LoginName", user.LoginName);
			cmd.AddParameterExt("@LoginEmail", user.LoginEmail);
			cmd.AddParameterExt("@LoginPhone", loginPhone);
			cmd.AddParameterExt("@LoginPassword", newUserPasswordHash);
			cmd.AddParameterExt("@LoginSalt", newUserSalt);
			cmd.AddParameterExt("@uUser", 1L);

			// ValidateGeneratedID is given the scalar that the appended last-ID query returns.
			long id = Database.ValidateGeneratedID((long)cmd.ExecuteScalar());
			cmd.Parameters.Clear();

			transaction.Commit();

			return id;
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			// A constraint violation, such as a duplicate credential, is rethrown as
			// InvalidOperationException with the database error as its inner exception.
			if (ex is DbException dbe && Database.IsConstraintViolation(dbe))
			{
				throw new InvalidOperationException("Another user already exists with the same credentials", ex);
			}

			transaction.RollbackIgnoreException();
			throw;
		}
	}
	public void UpdateUser(long userId, CodabixUserStructure user)
	{
		// -1 is the admin row, which GetUsers returns only when noOne is set.
		if (userId == -1)
		{
			throw new ArgumentException("The admin entity cannot be updated");
		}

		Validate(user, false);

		if (user is not null)
		{
			// An update with no field flagged is a no-op and does not touch the database.
			if (user.FirstNameIsSet == false && user.LastNameIsSet == false && user.LoginNameIsSet == false && user.LoginEmailIsSet == false && user.LoginPhoneIsSet == false && user.LoginPasswordIsSet == false)
			{
				return;
			}
		}

		// The phone is normalized here with the same pattern as in CreateUser, and it is used only
		// if LoginPhoneIsSet.
		string? loginPhone = user.LoginPhone;
		if (loginPhone != null)
		{
			loginPhone = PhoneNormalizePattern.Replace(loginPhone, string.Empty);
		}

		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransaction();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;

			StringBuilder set = new();
			UserUpdateState state = new() { Command = cmd, Assignments = set };
			if (user.FirstNameIsSet)
			{
				AddAssignment("uFirstName", user.FirstName, ref state);
			}

			if (user.LastNameIsSet)
			{
				AddAssignment("uLastName", user.LastName, ref state);
			}

			if (user.LoginNameIsSet)
			{
				AddAssignment("uLoginName", user.LoginName, ref state);
			}

			if (user.LoginEmailIsSet)
			{
				AddAssignment("uLoginEmail", user.LoginEmail, ref state);
			}

			if (user.LoginPhoneIsSet)
			{
				AddAssignment("uLoginPhone", loginPhone, ref state);
			}

			// A password change always gets a new salt, and hash and salt go into the same
			// statement, so the stored hash always matches the stored salt.
			if (user.LoginPasswordIsSet)
			{
				byte[] newUserSalt = ByteOrderMarks.CreatePasswordSalt();
				byte[] newUserPasswordHash = ByteOrderMarks.CreatePasswordHash(user.LoginPassword, newUserSalt);
				AddAssignment("uLoginPassword", newUserPasswordHash, ref state);
				AddAssignment("uLoginSalt", newUserSalt, ref state);
			}

			if (cmd.Parameters.Count == 0)
			{
				return;
			}

			// Besides the chosen fields, the statement always stamps uModifiedAt and uModifiedBy.
			cmd.CommandText = @$"UPDATE tUser SET {set}, uModifiedAt = {cmd.GetNowExpression()}, uModifiedBy = @uUser WHERE uIndex = @Index";
			cmd.AddParameterExt("@Index", userId);
			cmd.AddParameterExt("@uUser", 1L);
			int count = cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			if (count == 0)
			{
				throw new ArgumentException($"The specified user ({userId.ToInvariantString()}) does not exist");
			}

			transaction.Commit();
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			if (ex is DbException dbe && Database.IsConstraintViolation(dbe))
			{
				throw new InvalidOperationException("Another user already exists with the same credentials", ex);
			}

			transaction.RollbackIgnoreException();
			throw;
		}
	}
	public void DeleteUser(long userId)
	{
		if (userId == -1)
		{
			throw new InvalidOperationException("The admin entity cannot be deleted");
		}

		using DbConnection dbCon = Database.OpenDbConnection(DatabaseKind.Main);
		using DbTransaction transaction = dbCon.BeginTransaction();
		try
		{
			using DbCommand cmd = dbCon.CreateCommand();
			cmd.Transaction = transaction;
			// Besides marking the row deleted, this clears the login name, email and phone, so the
			// deleted row keeps no login identifiers.
			cmd.CommandText = @$"UPDATE tUser SET uIsDeleted = 1, uLoginName = NULL, uLoginEmail = NULL, uLoginPhone = NULL, uModifiedAt = {cmd.GetNowExpression()}, uModifiedBy = @uUser WHERE uIndex = @Index";
			cmd.AddParameterExt("@Index", userId);
			cmd.AddParameterExt("@uUser", 1L);

			int count = cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			if (count == 0)
			{
				throw new ArgumentException($"The specified user ({userId.ToInvariantString()}) does not exist");
			}

			transaction.Commit();
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			transaction.RollbackIgnoreException();
			throw;
		}
	}

	/// <summary>
	/// Ordinal, case-insensitive comparison: "Admin" and "ADMIN" match. A null name returns false.
	/// </summary>
	public bool VerifyAdminLoginName(string loginName) => string.Equals(loginName, "admin", StringComparison.OrdinalIgnoreCase);
	public ICodabixUserService.PasswordVerification GetAdminLoginPasswordVerification()
	{
		// Wraps the Invoke method of the object returned by the database layer as the service's
		// delegate; the out hash and salt are not used here.
		return new ICodabixUserService.PasswordVerification(Database.GetAdminLoginPasswordVerification(out byte[] expectedLoginPasswordHash, out byte[] loginSalt).Invoke);
	}

	/// <summary>
	/// Auto layout lets the runtime order the fields. The struct is passed by ref, so each
	/// AddAssignment call works on the same command and builder.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct UserGroupUpdateState
	{
		public DbCommand Command;
		public StringBuilder Assignments;
	}

	/// <summary>
	/// Same role as UserGroupUpdateState, used for the tUser SET list built in UpdateUser.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct UserUpdateState
	{
		public DbCommand Command;
		public StringBuilder Assignments;
	}
}
