using System;
using System.Globalization;
using Codabix;
using Sinumerik.Advanced;

internal sealed partial class NckVariable
{
	/// <summary>Takes the NCK address and the type from the variable's node.</summary>
	public void EnsureInitialized()
	{
		var node = Binding.Node ?? throw new InvalidOperationException("The variable has no node.");
		(_Identity, _VariableType) = Parse(BasePath as string ?? node.Path as string, node.ValueType);
	}

	/// <summary>
	/// Parses an NCK address (a name, e.g. <c>/Channel/Parameter/R</c>, or a name with an index, e.g. <c>R[1]</c>) and maps the
	/// node's type to the NCK type.
	/// </summary>
	public static (NckIdentity Identity, VariableType Type) Parse(string? path, CodabixType type)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			throw new ArgumentException("The variable has no NCK address.");
		}

		if (!CodabixTypeCodeToVariableTypeMap.TryGetValue(type.TypeCode, out var variableType))
		{
			throw new NotSupportedException($"The type {type.TypeCode} is not supported by the NCK.");
		}

		var match = VariableSubscriptIndexRegex.Match(path.Replace('/', '.').TrimStart('.'));
		return match.Success
			? (new NckIdentity(path.Substring(0, path.LastIndexOf('[')), int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture)), variableType)
			: (new NckIdentity(path), variableType);
	}
}
