/*
 * Sets up licensing for the engine assembly. On Windows, a static table of keyboard-entry license
 * code formats is built; elsewhere it stays empty. Each instance builds one license code data
 * source, may load its stored token, and wraps the data source in a License for the engine
 * assembly. It then copies the license state into product options and listens for later changes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Codabix.LicenseModel;
using Lorvirix;
using Lorvirix.Licensing;

internal sealed partial class LicenseManager
{
    #region License code tokens

    /// <summary>
    /// Empty on non-Windows platforms, so code that iterates it there sees no formats.
    /// </summary>
    private static readonly LicenseCodeData[] _licenseCodeDataSet;

    static LicenseManager()
    {
        if (OperatingSystem.IsWindows())
        {
            // All five entries below share this one parameters object and differ only in their
            // formatting map.
            var parameters = new Lorvirix.Licensing.LicenseCodeParameters() { MaxUsageDays = 10, NumberOfUsers = 1, };

            _licenseCodeDataSet =
                new[] { StringLookup.de(1757929544), StringLookup.de(1757929571), StringLookup.de(1757929494), StringLookup.de(1757929673), StringLookup.de(1757929724) }
                    .Select(i => new LicenseCodeData(LicenseCodeParameters: parameters, FormattingMap: i, StoreMethod: LicenseCodeStoreMethods.KeyboardInputOnly)).ToArray();
        }
        else
        {
            _licenseCodeDataSet = Array.Empty<Lorvirix.Licensing.LicenseCodeData>();
        }
    }

    #endregion

    private readonly Random _random = new Random();

    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

    private readonly Lorvirix.Licensing.License _license;

    private readonly LicenseCode _licenseCode;

    private readonly CodabixProductOptions _updatableProductOptions;

    private long? _updatableSession;

    private Lorvirix.Licensing.License? _updatableLicense;

    public LicenseManager(bool loadTokenFromDataSources = true)
    {
        Assembly assembly = typeof(Codabix.Engine.CodabixEngine).Assembly;

        _licenseCode = new LicenseCode(System.Guid.Parse(StringLookup.de(1757929623)), StringLookup.de(1757929802), null, CurrentLicenseCode(), CodabixLicenseCode.CodabixLicenseStore, StringLookup.de(1757930025), false);

        if (loadTokenFromDataSources)
        {
            try
            {
                // Failures that pass the CanCatch filter are ignored and leave the code unloaded.
                // Load runs before the License is built over this data source.
                _licenseCode.Load();
            }
            catch (Exception exception) when (exception.CanCatch())
            {
                // Do Nothing
            }
        }

        _license = new Lorvirix.Licensing.License(assembly, new Lorvirix.Licensing.LicenseDataSource[]
        {
            _licenseCode,
        });

        _updatableProductOptions = new CodabixProductOptions();

        // The options are filled once here from the initial state. The Changed handler is attached
        // only afterwards, so this call is the only update for anything before this point.
        _updatableProductOptions.UpdateFromLicense(_license);

        _license
            .Changed += OnChanged;
    }
}
