namespace Lorvirix.Licensing;

/// <summary>
/// Texts of the licensing library.
/// </summary>
internal static class Strings
{
    /// <summary>Thrown when a license code is given both an evaluation value and an evaluation data value.</summary>
    internal const string LC_EVALUATIONVALUE_OR_DATAEVALUATIONVALUE =
        "Either an evaluation value or an evaluation data value can be supplied, not both.";

    /// <summary>Thrown when license code data has no parameters or no value placeholder.</summary>
    internal const string EC_INCOMPLETE =
        "The license code data is incomplete: it needs both parameters and a value placeholder.";

    /// <summary>The name of the argument that must be given for any other JSON token type than an object or an array.</summary>
    internal const string OOPS = "load";

    /// <summary>Thrown when a license code without a store is loaded or saved.</summary>
    internal const string LC_NO_STORE = "The license code has no store.";
}
