using System.Collections.Generic;

// The toolkit's string lookup (the obfuscator's ids): each id maps to the text its callers need (argument names for
// Guard, messages, format names and format strings).
internal static class ResourceStrings
{
	private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
	{
		[-1055687419] = "store",
		[-1055687399] = "path",
		[-1055687316] = "The project file could not be found.",
		[-1055687355] = "data",
		[-1055687336] = "The project type is not supported.",
		[-1055687247] = "archive",
		[-1055687293] = "storage",
		[-1055687275] = "The format of the project storage is not supported.",
		[-1055687224] = "The format of the project is not supported.",
		[-1055687645] = "factory",
		[-1055687627] = "name",
		[-1055688952] = "extension",
		[-1055688936] = "{0} (*.{1})",
		[-1055688856] = "type",
		[-1055688833] = "create",
		[-1055688664] = "IPS7 Project",
		[-1055688476] = "#",
		[-1055688704] = "^(?<Name>[^=;]+?)\\s*=\\s*(?<Value>[^;]*?)\\s*(;\\s*(?<Description>.*))?$",
		[-1055688546] = "^\\[(?<Name>[^\\]]+)\\]$",
		[-1055687514] = "Name",
		[-1055688051] = "Value",
		[-1055688452] = "Description",
		[-1055688498] = "{0}={1}",
		[-1055688512] = "{0}=\"{1}\"",
		[-1055688496] = " ;{2}",
		[-1055688655] = "sections",
		[-1055687900] = "1.0",
		[-1055687885] = "Version",
		[-1055687933] = "Rack",
		[-1055687914] = "Slot",
		[-1055687827] = "Scheme",
		[-1055697202] = "assembly",
		[-1055688097] = "Device",
		[-1055687524] = "Variables",
		[-1055695712] = "FileLoggerProject",
		[-1055695711] = "FileLogger",
		[-1055695710] = "Trigger",
		[-1055695709] = "Variable",
	};

	public static string caa(int id) => GetString(id);

	public static string Get(int id) => GetString(id);

	public static string GetString(int id)
	{
		return strings.TryGetValue(id, out string value) ? value : throw new KeyNotFoundException($"No string for id {id}.");
	}
}
