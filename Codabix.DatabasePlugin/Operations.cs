using System.Globalization;
using Codabix;

internal abstract partial class Operation
{
	/// <summary>The "when" of the option or operation.</summary>
	protected string GetWhen() => _when;

	/// <summary>The text form of a node value, as the settings file writes values.</summary>
	internal static string? ToText(object? value) => value switch
	{
		null or DBNull => null,
		bool b => b ? "1" : "0",
		DateTime d => d.ToString("O", CultureInfo.InvariantCulture),
		_ => Convert.ToString(value, CultureInfo.InvariantCulture),
	};
}

/// <summary>An option: holds when the value of the node "what" (under the options' path) compares to "when" by the operator.</summary>
internal sealed partial class NodePathOperation
{
	private CodabixNodePath GetSourcePath() => _nodePath;

	public override object Evaluate(QueryContext scope, ICodabixNodeLock lock_, CodabixNodeValue value)
	{
		_targetNode ??= lock_.FindNode((CodabixNodeQueryIdentifier)("/" + string.Join("/", GetSourcePath().PathElements)), CodabixFindNodeOptions.WithoutCreation)
			?? throw new InvalidOperationException("Node not found: /" + string.Join("/", GetSourcePath().PathElements));
		var current = ToText(lock_.ReadNodeValues(new[] { _targetNode }, null).Single()?.Value) ?? "";
		var expected = GetWhen();
		if (_operator == CompareOperator.Contains)
			return current.Contains(expected, StringComparison.Ordinal);

		var comparison = double.TryParse(current, NumberStyles.Float, CultureInfo.InvariantCulture, out var left) && double.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out var right)
			? left.CompareTo(right)
			: string.CompareOrdinal(current, expected);
		return _operator switch
		{
			CompareOperator.Equal => comparison == 0,
			CompareOperator.NotEqual => comparison != 0,
			CompareOperator.Less => comparison < 0,
			CompareOperator.LessOrEqual => comparison <= 0,
			CompareOperator.Greater => comparison > 0,
			_ => comparison >= 0,
		};
	}
}

/// <summary>An operation: when the event's value is "when", it names the command to run (or what to do with the run).</summary>
internal sealed partial class ExpressionOperation
{
	public override object Evaluate(QueryContext scope, ICodabixNodeLock lock_, CodabixNodeValue value)
	{
		if (ToText(value?.Value) != GetWhen())
			return null;
		return (object)_commandId ?? _kind;
	}
}

internal sealed partial class DataKind
{
	/// <summary>The command's type: reader (the first row's columns), nonquery (the count of rows changed) or scalar; reader when not given.</summary>
	public static DataKind Parse(string? value) => value == null ? Reader
		: _all.FirstOrDefault(kind => string.Equals(kind._value, value, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("Unknown command type: " + value);
}

internal sealed partial class TableKind
{
	/// <summary>What an operation without a command does: abort (write the aborts' values and end the run), break (end the run) or continue.</summary>
	public static TableKind Parse(string value) =>
		_all.FirstOrDefault(kind => string.Equals(kind._value, value, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("Unknown operation type: " + value);
}
