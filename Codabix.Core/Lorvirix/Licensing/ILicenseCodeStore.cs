namespace Lorvirix.Licensing;

/// <summary>
/// A place where license code values are stored.
/// </summary>
public interface ILicenseCodeStore
{
    /// <summary>
    /// Loads the stored license code values for which <paramref name="predicate"/> returns <see langword="true"/>.
    /// </summary>
    IEnumerable<string> Load(Func<string, bool> predicate);

    /// <summary>
    /// Stores <paramref name="licenseCode"/>, replacing the stored value for which <paramref name="predicate"/> returns
    /// <see langword="true"/>.
    /// </summary>
    void Save(Func<string, bool> predicate, string licenseCode, string? name = null);

    /// <summary>
    /// Deletes the stored value for which <paramref name="predicate"/> returns <see langword="true"/>.
    /// </summary>
    void Delete(Func<string, bool> predicate);
}
