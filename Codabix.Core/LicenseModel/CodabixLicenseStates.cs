using System;

namespace Codabix.LicenseModel
{
    [Flags]
    public enum CodabixLicenseStates
    {
        Valid = 0,
        
        Invalid = 1,

        /// <summary>Same as <see cref="Invalid"/>: there is no valid license.</summary>
        Missing = Invalid,

        Expired = 2,

        SupportExpired = 4
    }
}
