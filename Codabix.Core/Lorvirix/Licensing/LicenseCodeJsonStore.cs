using FileNotFoundException = System.IO.FileNotFoundException;
using InvalidOperationException = System.InvalidOperationException;
using Path = System.IO.Path;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using Stream = System.IO.Stream;
using StreamReader = System.IO.StreamReader;
using StreamWriter = System.IO.StreamWriter;
using FileInfo = System.IO.FileInfo;
using IOException = System.IO.IOException;
using FileMode = System.IO.FileMode;
using FileShare = System.IO.FileShare;
using Exception = System.Exception;
using FileAccess = System.IO.FileAccess;
using SeekOrigin = System.IO.SeekOrigin;
using Environment = System.Environment;
using OSPlatform = System.Runtime.InteropServices.OSPlatform;
using RuntimeInformation = System.Runtime.InteropServices.RuntimeInformation;
using Thread = System.Threading.Thread;

namespace Lorvirix.Licensing;

/// <summary>
/// A deriving class implements an actual storage for the licenses json.
/// The logic of this class is responsible for parsing and formatting the exported json and translating it to
/// the actual <see cref="ILicenseCodeStore.Save"/>, <see cref="ILicenseCodeStore.Load"/> or
/// <see cref="ILicenseCodeStore.Delete"/> commands.
/// </summary>
public abstract class LicenseCodeJsonStore : ILicenseCodeStore
{
    /// <summary>
    /// Reads the file content with and provides the file content text to a callback.
    /// </summary>
    /// <param name="callback">A callback.</param>
    protected abstract void Read(Action<string> callback);

    /// <summary>
    /// Reads and writes the licence export with an exclusive locking and provides the file content text to a callback.
    /// Then the callback returns text that is written in export back to the file.
    /// </summary>
    /// <param name="callback">A callback.</param>
    protected abstract void Write(Func<string, string?> callback);

    /// <summary>
    /// Load existing license values.
    /// </summary>
    /// <param name="predicate">The predicate comparing license to a value stored.</param>
    public IEnumerable<string> Load(Func<string, bool> predicate)
    {
        var codes = new List<string>();
        Read(text =>
        {
            var export = new LicenseCodeJsonStoreExport(text);
            if (export.PrimaryData.Equals(predicate, out var member))
            {
                codes.Add(member!.Value);
            }

            foreach (var product in export.SecondaryData)
            {
                if (product.Value.Equals(predicate, out var licenseData))
                {
                    codes.Add(licenseData!.Value);
                }
            }
        });
        return codes;
    }

    /// <summary>
    /// Deletes the license by name.
    /// </summary>
    /// <param name="predicate">The predicate.</param>
    public void Delete(Func<string, bool> predicate)
    {
        Write(text =>
        {
            if (text == null)
            {
                return null;
            }

            var export = new LicenseCodeJsonStoreExport(text);
            if (export.PrimaryData.Equals(predicate, out _))
            {
                export.PrimaryData = default;
            }
            else
            {
                var product = export.SecondaryData.Remove(x => x.Value.Equals(predicate, out _));
                if (product == null)
                {
                    return text;
                }
            }

            return export.IsEmpty() ? null : export.Export();
        });

    }

    /// <summary>
    /// Saves a specified license in the store.
    /// </summary>
    /// <param name="predicate">The predicate.</param>
    /// <param name="licenseCode">The license code.</param>
    /// <param name="name">The license name.</param>
    public void Save(Func<string, bool> predicate, string licenseCode, string? name = null)
    {
        Write(text =>
        {
            var export = new LicenseCodeJsonStoreExport(text);
            if (export.PrimaryData.Equals(predicate, out var member))
            {
                member!.Value = licenseCode;
            }
            else
            {
                var product = export.SecondaryData.Find(x => x.Value.Equals(predicate, out _));
                if (product != null)
                {
                    product.Value.Value = licenseCode;
                }
                else
                {
                    export.SecondaryData.Add(name ?? "", new LicenseCodeJsonStoreExport.LicenseDataMember(licenseCode));
                }
            }

            return export.Export();
        });
    }
}
