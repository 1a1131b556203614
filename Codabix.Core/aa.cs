using System;

/// <summary>
/// String table of the Codabix.Core assembly (the obfuscator's string lookup): maps each id used by
/// <c>aa.mo(id)</c> to the string its caller needs.
/// </summary>
internal static class aa
{
    internal static string mo(int id) => id switch
    {
        // Entity member names (must equal the [CodabixEntity] property names).
        111064876 => "Channels",
        111065525 => "Control",
        111066176 => "Description",
        111066156 => "Name",
        111065511 => "Settings",
        111065512 => "Status",

        // Guard parameter names.
        111066458 => "raw",
        111066432 => "stream",
        111066419 => "filePath",
        111066476 => "sectionName",
        111066404 => "propertyName",
        111066385 => "writer",
        111062336 => "regex",
        111062377 => "routeAsyncDelegate",
        111055531 => "name",
        111058700 => "value",
        111053778 => "context",
        111053666 => "target",
        111058327 => "type",
        111052684 => "lookup",

        // Module status texts (same wording as CodabixModuleChannel.StartCore).
        111064861 => "Stub(s)",
        111065102 => "The operation was aborted.",
        111064800 => "Started",

        // Stub ToString: prefix + identifier in format "D".
        111064724 => "Device Stub: ",
        111064767 => "Device Channel Stub: ",
        111064675 => "Exchange Stub: ",
        111064704 => "Exchange Channel Stub: ",
        111064639 => "Extension Stub: ",
        111064669 => "Extension Channel Stub: ",
        111054109 => "D",

        // Dataflow consumer.
        111053764 => "The consumer has not been started: it has no target yet.",

        // Licence code user data keys (named like the LicenseUser properties).
        111068754 => "CityName",
        111068551 => "ContactFirstName",
        111068528 => "ContactLastName",
        111068959 => "CompanyName",
        111068786 => "CountryName",
        111068853 => "Email",
        111068922 => "FirstName",
        111068895 => "LastName",
        111068668 => "RetailerName",
        111068522 => "SerialNumber",
        111068487 => "Serial",
        111068717 => "StreetName",
        111068687 => "StreetNumber",
        111068494 => "UseNoBranding",
        111068564 => "Volume",
        111068744 => "ZipCode",

        _ => throw new ArgumentOutOfRangeException(nameof(id), id, null),
    };
}
