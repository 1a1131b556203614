using Codabix.Engine;
using Codabix.Engine.Licensing;
using Codabix.LicenseModel;
using Lorvirix.Licensing;

namespace BackupDialogs;

/// <summary>The launcher's names of the engine licence's members (<see cref="LicenseManager"/>).</summary>
static class LicenseContext
{
    /// <summary>Sets the licence code value (<see cref="LicenseManager.SetLicenseCode"/>).</summary>
    public static void ia(this LicenseManager license, string value, bool isStored) => license.SetLicenseCode(value, isStored);

    /// <summary>Validates the licence (<see cref="LicenseManager.CheckLicense"/>): the licence error, or <see langword="null"/>.</summary>
    public static CodabixEngineLicenseException ia(this LicenseManager license, bool startGracePeriod) => license.CheckLicense(startGracePeriod);

    /// <summary>Whether a valid licence code still has to be written to the machine's licence store (which needs an administrator).</summary>
    public static bool ic(this LicenseManager license) => license.IsLicenseFileOutdated();

    /// <summary>Whether the licence error stays until a new licence code is entered (<see cref="LicenseManager.IsLicenseErrorPermanent"/>).</summary>
    public static bool id(this LicenseManager license) => license.IsLicenseErrorPermanent();

    public static License ie(this LicenseManager license) => license.ActiveLicense;

    public static LicenseCode ig(this LicenseManager license) => license.GetLicenseCode();

    public static CodabixProductOptions ih(this LicenseManager license) => license.GetModelProvider();
}

/// <summary>The keyboard at the launcher's start.</summary>
static class StartupKeyboard
{
    /// <summary>Whether Shift is held down: the launcher then does not start the engine by itself.</summary>
    public static bool IsShiftPressed() => (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0;
}
