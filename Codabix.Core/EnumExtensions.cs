/*
 * Provides one IsSet overload for each of several flags enums. Each returns true only when every
 * bit of the given flag is also set in the value. A flag made of several bits therefore needs all
 * of them, and a flag of zero always yields true.
 */
using Codabix.Configuration;

namespace Codabix;

#nullable enable

public static class EnumExtensions
{
    /// <summary>
    /// Example: value 0b0110 with flag 0b0100 masks to 0b0100 and returns true; with flag 0b1100 it
    /// also masks to 0b0100, which differs from the flag, so it returns false.
    /// </summary>
    public static bool IsSet(this CodabixNodeValueStatusCode value, CodabixNodeValueStatusCode flag) =>
        (value & flag) == flag;

    public static bool IsSet(this CodabixNodePropertyAccess value, CodabixNodePropertyAccess flag) =>
        (value & flag) == flag;

    public static bool IsSet(this CodabixNodeOperationAccess value, CodabixNodeOperationAccess flag) =>
        (value & flag) == flag;

    public static bool IsSet(this CodabixNodeHistoryOptions value, CodabixNodeHistoryOptions flag) =>
        (value & flag) == flag;

    public static bool IsSet(this CodabixSettingsSectionRetrievalOptions value, CodabixSettingsSectionRetrievalOptions flag) =>
        (value & flag) == flag;

    public static bool IsSet(this CodabixNodeRetrievalOptions value, CodabixNodeRetrievalOptions flag) =>
        (value & flag) == flag;

    public static bool IsSet(this CodabixPrepareNodeOptions value, CodabixPrepareNodeOptions flag) =>
        (value & flag) == flag;

    public static bool IsSet(this Lorvirix.Licensing.LicenseStatus value, Lorvirix.Licensing.LicenseStatus flag) =>
        (value & flag) == flag;

    public static bool IsSet(this CodabixFindNodeOptions value, CodabixFindNodeOptions flag) =>
        (value & flag) == flag;
}
