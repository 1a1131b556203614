/*
 * Manages the product license. The static constructor builds the demo license code data on Windows
 * only and leaves it as an empty array elsewhere. Each instance creates a LicenseCode from a fixed
 * product id, the validation key, the demo data and a license store, and can load stored data from
 * it. It then wraps that code in a License for the engine assembly, derives product options from
 * it and subscribes to later license changes. Disabling CA1416 silences the platform-compatibility
 * analyzer for the Windows-specific calls.
 */
#pragma warning disable CA1416

using System.Diagnostics;
using Codabix.Engine;
using Codabix.LicenseModel;
using Lorvirix;
using Lorvirix.Licensing;

internal sealed partial class LicenseManager
{
    private static readonly LicenseCodeData[] demoLicenseCodeData;

    static LicenseManager()
    {
        if (OperatingSystem.IsWindows())
        {
            // All five demo ids share this one parameter set: 10 usage days and 1 user.
            var parameters = new LicenseCodeParameters
            {
                MaxUsageDays = 10, NumberOfUsers = 1
            };

            demoLicenseCodeData = new[]
                {
                    "cb019817-a07e-4c87-9c6f-1736c75a606e",
                    "dc731683-e34c-49e1-83ba-5c69443e2e36",
                    "b95f9dc8-47e0-4c55-8f83-4fa7198233e2",
                    "cd7387ec-1cb9-4195-b2fe-42c168ed1b47",
                    "c058fc16-c0e2-4e90-bf3d-452479c935af",
                }
               .Select(licenseId => new LicenseCodeData(licenseId, parameters))
               .ToArray();
        }
        else
        {
            demoLicenseCodeData = Array.Empty<LicenseCodeData>();
        }
    }

    private readonly Random random = new Random();
    private readonly Stopwatch stopwatch = Stopwatch.StartNew();
    
    private readonly Lorvirix.Licensing.License license;
    private readonly LicenseCode licenseCode;
    private readonly CodabixProductOptions options;

    private long? lastCheckTime;
    private Lorvirix.Licensing.License? generatedLicense;

    public LicenseManager(bool load = true)
    {
        var assembly = typeof(CodabixEngine).Assembly;

        licenseCode = new LicenseCode(
            Guid.Parse("f41dd545-6e21-4223-b854-f250bc34ff24"),
            ValidationKey, null,
            GetDemoLicenseCodeData(),
            CodabixLicenseCode.CodabixLicenseStore,
            "mio.dat", false);

        // Passing load as false skips reading stored license data, so the license starts from the
        // unloaded code.
        if (load)
        {
            try
            {
                // A load failure that the CanCatch filter accepts is swallowed, so construction
                // goes on.
                licenseCode.Load();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                // Ignore load failures.
            }
        }

        license = new Lorvirix.Licensing.License(assembly, licenseCode);

        this.options = new CodabixProductOptions();
        // The options are filled once here from the current license; later changes reach
        // OnLicenseChanged through the event subscribed below.
        this.options.UpdateFromLicense(license);

        license.Changed += this.OnLicenseChanged;
    }
}
