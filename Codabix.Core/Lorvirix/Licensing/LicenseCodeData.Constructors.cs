namespace Lorvirix.Licensing;

public readonly partial struct LicenseCodeData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseCodeData"/> structure identified by
    /// <paramref name="valuePlaceholder"/>, with no generation date.
    /// </summary>
    /// <param name="valuePlaceholder">The value that stands in place of a license code value (the ID of the data).</param>
    /// <param name="parameters">The parameters.</param>
    public LicenseCodeData(string valuePlaceholder, LicenseCodeParameters parameters)
        : this(parameters, default, valuePlaceholder)
    {
    }
}
