using System;

namespace Codabix.LicenseModel
{
    [Flags]
    public enum CodabixLicenseStates
    {
        Valid = 0,
        
        Invalid = 1,

        Expired = 2,

        SupportExpired = 4
    }
}
