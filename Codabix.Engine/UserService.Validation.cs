using System.Data.Common;
using Codabix.Common;
using Codabix;

sealed partial class UserService
{
	private static void Validate(CodabixUserGroupStructure userGroup, bool isNew)
	{
		if (userGroup is null)
		{
			throw new ArgumentNullException(nameof(userGroup));
		}

		if (isNew && !userGroup.NameIsSet)
		{
			throw new ArgumentException("The name of the user group must be set");
		}

		if (userGroup.NameIsSet && string.IsNullOrWhiteSpace(userGroup.Name))
		{
			throw new ArgumentException("The name of the user group must not be empty");
		}

		if (userGroup.AccessTypeIsSet && !Enum.IsDefined(userGroup.AccessType))
		{
			throw new ArgumentException("The access type of the user group is invalid");
		}
	}

	private static void Validate(CodabixUserStructure user, bool isNew)
	{
		if (user is null)
		{
			throw new ArgumentNullException(nameof(user));
		}

		if (isNew)
		{
			if (!user.FirstNameIsSet || !user.LastNameIsSet || !user.LoginNameIsSet || !user.LoginPasswordIsSet)
			{
				throw new ArgumentException("The first name, last name, login name and login password of a new user must be set");
			}
		}

		if (user.FirstNameIsSet && user.FirstName is null)
		{
			throw new ArgumentException("The first name must not be null");
		}

		if (user.LastNameIsSet && user.LastName is null)
		{
			throw new ArgumentException("The last name must not be null");
		}

		if (user.LoginNameIsSet && (string.IsNullOrEmpty(user.LoginName) || !LoginNamePattern.IsMatch(user.LoginName)))
		{
			throw new ArgumentException("The login name is invalid");
		}

		if (user.LoginEmailIsSet && user.LoginEmail is not null && !EmailPattern.IsMatch(user.LoginEmail))
		{
			throw new ArgumentException("The login email is invalid");
		}

		if (user.LoginPhoneIsSet && user.LoginPhone is not null && !PhonePattern.IsMatch(PhoneNormalizePattern.Replace(user.LoginPhone, string.Empty)))
		{
			throw new ArgumentException("The login phone number is invalid");
		}

		if (user.LoginPasswordIsSet && string.IsNullOrEmpty(user.LoginPassword))
		{
			throw new ArgumentException("The login password must not be empty");
		}
	}

	// Appends "<column> = @<column>" to the SET list of an UPDATE and adds the parameter.
	private static void AddAssignment(string column, object? value, ref UserGroupUpdateState state)
		=> AddAssignment(state.Command, state.Assignments, column, value);

	private static void AddAssignment(string column, object? value, ref UserUpdateState state)
		=> AddAssignment(state.Command, state.Assignments, column, value);

	private static void AddAssignment(DbCommand command, System.Text.StringBuilder assignments, string column, object? value)
	{
		if (assignments.Length > 0)
		{
			assignments.Append(", ");
		}

		assignments.Append(column).Append(" = @").Append(column);
		command.AddParameterExt("@" + column, value ?? DBNull.Value);
	}
}
