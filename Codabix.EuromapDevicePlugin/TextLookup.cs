/// <summary>
/// The plugin's obfuscated string table: each id its callers pass, mapped to the text (member name, argument name, message) the caller needs.
/// </summary>
internal static class TextLookup
{
    public static string yg(int id) => id switch
    {
        -715685902 => "parameter",
        -715685906 => "entry",
        -715685925 => "session",
        -715685944 => "The name is not a valid identifier.",
        -715686420 => "NamedFault",
        -715686440 => "name",
        -715686837 => "The name is not a valid identifier.",
        -715686886 => "name",
        -715686903 => "text",
        -715686952 => "us-ascii",
        -715687873 => "source",
        -715687896 => "minimum",
        -715687899 => "maximum",
        -715687918 => "The minimum must be less than the maximum.",
        -715687954 => "TimedEntry",
        -715688330 => "connection",
        -715688352 => "address",
        -715688887 => "limit",
        -715688915 => "timestamp",
        -715688934 => "kind",
        -715688947 => "value",
        -715690581 => "The channel is not running.",
        -715692389 => "Enabled",
        -715692459 => "OperandType",
        -715692485 => "Number",
        -715692490 => "String",
        -715692511 => "Boolean",
        -715692625 => "Settings",
        -715692663 => "Data",
        -715692733 => "Time",
        -715692761 => "Parameter",
        -715692820 => "ACTIVE",
        -715692833 => "Parameters",
        -715692850 => "Reports",
        -715692872 => "Events",
        -715693105 => "name",
        -715693225 => "RangeBase",
        -715693317 => "name",
        -715693333 => "The name is not a valid identifier.",
        -715693577 => "Shots",
        -715693597 => "Samples",
        -715693603 => "Sessions",
        -715693645 => "ConditionalValue",
        -715693649 => "selector",
        -715693669 => "pattern",
        -715693685 => "The pattern is not a valid identifier.",
        -715693711 => "ParameterDefinition",
        -715693733 => "MultiValueDefinition",
        -715693788 => "name",
        _ => throw new ArgumentOutOfRangeException(nameof(id)),
    };
}

/// <summary>
/// The plugin's messages.
/// </summary>
internal static class Strings
{
    public const string GenerateReportException = "Cannot prepare the report '";
    public const string GetNodeValuesRequestFailed = "Reading the parameter failed: {0}";
    public const string KeyNotFoundInfo = "The parameter '{0}' was not found in the machine's report.";
    public const string ModeWriteToWriteOnlyNodeForbidden = "The parameter '{0}' cannot be written.";
    public const string NamedPayloadExceptionMessage = "SET";
    public const string NodeErrorStringPath = "The node has no parameter name (Path).";
    public const string ReadTableEmpty = "The report file holds no values yet.";
    public const string ReadTableFailed = "Cannot read the report file yet: ";
    public const string ValueOfArrayTypeCannotBeWritten = "Array values cannot be written.";
    public const string ValueOfTypeCannotBewritten2 = "Values of type {0} cannot be written.";
}
