using Codabix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal sealed partial class ImportWizard
{
	/// <summary>
	/// Reads an .ldf file: lines <c>Name=NckAddress;Type</c> (Type a Codabix type name, e.g. <c>Double</c>, <c>Int16</c>,
	/// <c>String</c>) are variables; a line <c>[Folder/Sub]</c> puts the following ones into that folder (<c>[]</c>: the top);
	/// empty lines and lines starting with <c>;</c> or <c>#</c> are skipped.
	/// </summary>
	private static void ParseNodeEntries(string name, byte[] content, List<(string Path, List<(string Name, string Path, CodabixType Type)> Variables)> nodeEntries)
	{
		if (!name.EndsWith(".ldf", StringComparison.OrdinalIgnoreCase))
		{
			throw new ArgumentException($"'{name}' is not an .ldf file.");
		}

		var variables = new List<(string Name, string Path, CodabixType Type)>();
		nodeEntries.Add((null!, variables));
		using var reader = new StringReader(Encoding.UTF8.GetString(content));
		var number = 0;
		for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
		{
			number++;
			line = line.Trim();
			if (line.Length == 0 || line[0] is ';' or '#')
			{
				continue;
			}

			if (line[0] == '[' && line[^1] == ']')
			{
				var folder = line[1..^1].Trim().Trim('/');
				variables = new List<(string Name, string Path, CodabixType Type)>();
				nodeEntries.Add((folder.Length == 0 ? null! : folder, variables));
				continue;
			}

			var equals = line.IndexOf('=');
			var semicolon = line.LastIndexOf(';');
			if (equals <= 0 || semicolon < equals
				|| !Enum.TryParse<CodabixTypeCode>(line[(semicolon + 1)..].Trim(), true, out var typeCode)
				|| CodabixType.GetType(typeCode, false, false) is not { } type
				|| line[(equals + 1)..semicolon].Trim().Length == 0)
			{
				throw new FormatException($"Line {number} of '{name}' is not 'Name=NckAddress;Type': {line}");
			}

			variables.Add((line[..equals].Trim(), line[(equals + 1)..semicolon].Trim(), type));
		}
	}
}
