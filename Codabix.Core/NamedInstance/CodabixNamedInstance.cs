/*
 * Reads the instance name once from the processed command-line arguments in the static
 * constructor. Only a non-empty value of at most 200 ASCII letters, digits, '_' or '-' is kept;
 * otherwise InstanceName stays null. For example "plant_A-2" is kept, while "plant A" is rejected
 * because of the space.
 */
using System.Diagnostics;

namespace Codabix.NamedInstance;


public static class CodabixNamedInstance
{
	public const string InstanceNameCommandLineArgumentPrefix = "--instance-name";


	public static string? InstanceName => instanceName;


	private static bool IsValidInstanceName(string instanceName)
	{
		if (string.IsNullOrEmpty(instanceName))
		{
			return false;
		}
		if (instanceName.Length > 200)  // Size after URL encoding must be < 255
		{
			return false;
		}
		foreach (var c in instanceName)
		{
			var ok =
				('a' <= c && c <= 'z') ||
				('A' <= c && c <= 'Z') ||
				('0' <= c && c <= '9') ||
				"_-".IndexOf(c) >= 0;
			if (!ok)
			{
				return false;
			}
		}
		return true;
	}


	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly string? instanceName;

	static CodabixNamedInstance()
	{
		var envInstanceName = Environment.CodabixEnvironment.GetPrefixedCommandLineArgumentValue(
			Environment.CodabixEnvironment.ProcessedCommandLineArguments, InstanceNameCommandLineArgumentPrefix);

		if (envInstanceName != null)
		{
			if (IsValidInstanceName(envInstanceName))
			{
				instanceName = envInstanceName;
			}
		}
	}
}
