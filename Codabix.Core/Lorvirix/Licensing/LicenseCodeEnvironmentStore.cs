using Array = System.Array;
using Environment = System.Environment;
using Func = System.Func<string, bool>;
using InvalidOperationException = System.InvalidOperationException;
using IEnumerable = System.Collections.Generic.IEnumerable<string>;

namespace Lorvirix.Licensing;

/// <summary>
/// An implementation of <see cref="ILicenseCodeStore" /> that reads the license code from an environment variable.
/// </summary>
public class LicenseCodeEnvironmentStore : ILicenseCodeStore
{
    private readonly string? licenseCode;
    private readonly ILicenseCodeStore? fallbackStore;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseCodeEnvironmentStore" /> class.
    /// </summary>
    /// <param name="environmentVariableName">Name of the environment variable.</param>
    /// <param name="fallbackStore">The fallback store.</param>
    /// <exception cref="System.ArgumentNullException">The <paramref name="environmentVariableName"/> is <c>null</c></exception>
    /// <exception cref="System.ArgumentException">The <paramref name="environmentVariableName"/> is an empty string or consists of white space characters</exception>
    public LicenseCodeEnvironmentStore(string environmentVariableName, ILicenseCodeStore? fallbackStore = null)
    {
        Guard.DenyNullOrEmpty(environmentVariableName);
        // The variable is read only once, here, so later changes to it are not seen by this
        // instance.
        var value = Environment.GetEnvironmentVariable(environmentVariableName);

        // An unset or whitespace-only variable counts as absent; only then is the fallback kept,
        // so a set variable hides the fallback entirely.
        if (string.IsNullOrWhiteSpace(value))
        {
            this.fallbackStore = fallbackStore;
        }
        else
        {
            licenseCode = value;
        }
    }

    /// <summary>
    /// Load existing license values.
    /// </summary>
    /// <param name="predicate">The predicate comparing license to a value stored.</param>
    /// <returns>
    /// The values of stored licenses.
    /// </returns>
    public IEnumerable Load(Func predicate)
    {
        // The environment code is returned without applying the predicate.
        if (licenseCode != null)
        {
            return new[] { this.licenseCode };
        }

        if (fallbackStore != null)
        {
            return fallbackStore.Load(predicate);
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Saves a specified license in the store.
    /// </summary>
    /// <param name="predicate">The predicate.</param>
    /// <param name="licenseCode">The license code.</param>
    /// <param name="name">The license name.</param>
    /// <exception cref="InvalidOperationException"></exception>
    public void Save(Func predicate, string licenseCode, string? name = null)
    {
        // A code supplied by the environment is read-only, so saving fails instead of overriding
        // it.
        if (this.licenseCode != null)
        {
            throw new InvalidOperationException();
        }

        if (fallbackStore != null)
        {
            fallbackStore.Save(predicate, licenseCode, name);
            return;
        }

        // With no variable and no fallback there is nowhere to store the code.
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Deletes the license by name.
    /// </summary>
    /// <param name="predicate">The predicate.</param>
    /// <exception cref="InvalidOperationException"></exception>
    public void Delete(Func predicate)
    {
        // As with saving, a code from the environment cannot be deleted.
        if (this.licenseCode != null)
        {
            throw new InvalidOperationException();
        }

        if (fallbackStore != null)
        {
            fallbackStore.Delete(predicate);
            return;
        }

        throw new InvalidOperationException();
    }
}
