using Lorvirix.Reflection;
using Type = System.Type;

namespace Lorvirix.Licensing;

/// <summary>
/// Represents a structure of data used in generation or validation of a license code.
/// </summary>
public readonly partial struct LicenseCodeData
{
    private readonly LicenseCodeParameters parameters;
    private readonly DateTime dateGenerated;
    private readonly string valuePlaceholder;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseCodeData"/> structure.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="dateGenerated">The date the license code is generated.</param>
    /// <param name="valuePlaceholder">The value that is placed in the <see cref="parameters"/> in place of the
    /// license code value during the code generation or validation.</param>
    public LicenseCodeData(LicenseCodeParameters parameters, DateTime dateGenerated, string valuePlaceholder)
    {
        this.parameters = parameters;
        this.dateGenerated = dateGenerated;
        this.valuePlaceholder = valuePlaceholder;
    }

    /// <summary>
    /// Gets the license code parameters.
    /// </summary>
    /// <value>
    /// The parameters.
    /// </value>
    public LicenseCodeParameters Parameters
    {
        get => parameters;
    }

    /// <summary>
    /// Gets the date the license code is generated.
    /// </summary>
    /// <value>
    /// The date the license code is generated
    /// </value>
    public DateTime DateGenerated
    {
        get => dateGenerated;
    }

    /// <summary>
    /// Gets the value that is placed in the <see cref="Parameters"/> in place of the license code value
    /// during the code generation or validation.
    /// </summary>
    /// <value>
    /// The value placeholder.
    /// </value>
    public string ValuePlaceholder
    {
        get => valuePlaceholder;
    }

    /// <summary>
    /// Creates the data with <see cref="LicenseCodeParameters.DateExpires"/> set six months from the compilation of
    /// type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type.</typeparam>
    /// <param name="parameters">The parameters.</param>
    public static LicenseCodeData EvaluationOf<T>(LicenseCodeParameters parameters)
    {
        Guard.DenyNull(parameters, nameof(parameters));
        var assemblyInfo = new AssemblyInfo(typeof(T).Assembly);
        var dateGenerated = assemblyInfo.BuildDate ?? DateTime.Now;
        if (parameters.DateExpires == null && assemblyInfo.BuildDate != null)
        {
            parameters.DateExpires = dateGenerated.AddMonths(+6);
        }
        var valuePlaceholder = assemblyInfo.BuildId
                               ?? $"{assemblyInfo.Title}{assemblyInfo.BuildNumber?.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        return new LicenseCodeData(parameters, dateGenerated, valuePlaceholder);
    }
}
