using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Lorvirix.Resources;




namespace Lorvirix.Licensing
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), DebuggerNonUserCode, Obfuscation(StripAfterObfuscation = false)]
    internal class LicenseValidatorResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager => resourceMan ?? (resourceMan = PackageResources.CreateManager<LicenseValidatorResources>(PackageInfo.GetName(), "Codabix.Core.LicensingSystem.Licensing.LicenseValidatorResources"));

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture { get => resourceCulture; set => resourceCulture = value; }

        internal static string LicenseFeatureIsMissing => ResourceManager.GetString(nameof(LicenseFeatureIsMissing), resourceCulture);

        internal static string LicenseIsExpired => ResourceManager.GetString(nameof(LicenseIsExpired), resourceCulture);

        internal static string LicenseIsExpired_InEvaluation => ResourceManager.GetString(nameof(LicenseIsExpired_InEvaluation), resourceCulture);

        internal static string LicenseIsInvalid => ResourceManager.GetString(nameof(LicenseIsInvalid), resourceCulture);

        internal static string LicenseIsInvalid_InstancesExceeded => ResourceManager.GetString(nameof(LicenseIsInvalid_InstancesExceeded), resourceCulture);

        internal static string LicenseIsInvalid_MachineCodeInvalid => ResourceManager.GetString(nameof(LicenseIsInvalid_MachineCodeInvalid), resourceCulture);

        internal static string LicenseIsInvalid_RuntimeExceeded => ResourceManager.GetString(nameof(LicenseIsInvalid_RuntimeExceeded), resourceCulture);

        internal static string LicenseOptionIsMissing => ResourceManager.GetString(nameof(LicenseOptionIsMissing), resourceCulture);

        internal static string LicenseSupportIsExpired => ResourceManager.GetString(nameof(LicenseSupportIsExpired), resourceCulture);
    }
}
