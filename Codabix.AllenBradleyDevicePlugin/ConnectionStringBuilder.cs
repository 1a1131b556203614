using Codabix;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix;

internal sealed partial class ConnectionStringBuilder
{
    /// <summary>
    /// Holds every defined ControllerFamily value, so a cast integer outside the enum fails the
    /// check below.
    /// </summary>
    private static readonly ControllerFamily[] availableDeviceTypes = Enum.GetValues<ControllerFamily>();

    private readonly string address;
    private readonly string cipPath;
    private readonly ControllerFamily deviceType;
    private readonly string path;
    private readonly int timeout;
    private readonly int timeoutRA;
    private readonly string protocolString;

    public ConnectionStringBuilder(string address, string cipPath, ControllerFamily deviceType, string path, int timeout, int timeoutRA, int readCacheMilliseconds = 0, int elementSize = 1, int elementCount = 1)
    {
        Guard.DenyNull(address, nameof(address), false);
        Guard.DenyNull(path, nameof(path), false);

        if (Array.IndexOf(availableDeviceTypes, deviceType) < 0)
            throw new ArgumentException($"Invalid value: {deviceType}. Please provide a supported value.");

        // Logix needs a CIP path and Micro800 must have none; any other family accepts either.
        if (deviceType == ControllerFamily.Logix)
        {
            if (string.IsNullOrEmpty(cipPath))
                throw new ArgumentException("CipPath cannot be null or empty");
        }

        if (deviceType == ControllerFamily.Micro800)
        {
            if (!string.IsNullOrEmpty(cipPath))
                throw new ArgumentException("CipPath has to be null or empty");
        }

        // "&" separates the pairs in protocolString, so a value containing it would split into
        // extra keys; "\0" is rejected in all three strings as well.
        if (address.Contains('&'))
            throw new ArgumentException("Address cannot contain & character");

        if (path.Contains('&'))
            throw new ArgumentException("OperationTimeout cannot contain & character");

        if (cipPath?.Contains('&') == true)
            throw new ArgumentException("CipPath cannot contain & character");

        if (address.Contains('\0') || path.Contains('\0') || cipPath?.Contains('\0') == true)
            throw new ArgumentException("Wrong path format");

        this.address = address;
        this.cipPath = cipPath;
        this.deviceType = deviceType;
        this.path = path;
        this.timeout = timeout;
        this.timeoutRA = timeoutRA;

        Dictionary<string, string> items = new Dictionary<string, string>()
        {
            { "Protocol", "ab_eip" },
            { "Gateway", address },
            { "PLC", deviceType.ToString().ToLowerInvariant() },
            { "Name", path },
            { "Elem_Size", elementSize.ToInvariantString() },
            { "Elem_Count", elementCount.ToInvariantString() },
            { "Timeout", timeout.ToInvariantString() },
            { "TimeoutRA", timeoutRA.ToInvariantString() }
        };

        // Path is added only when a CIP path is given, which matches the Micro800 rule above.
        if (!string.IsNullOrEmpty(cipPath))
            items.Add("Path", cipPath);

        // The default of 0, or any non-positive value, leaves read_cache_ms out entirely.
        if (readCacheMilliseconds > 0)
            items.Add("read_cache_ms", readCacheMilliseconds.ToInvariantString());

        protocolString = string.Join("&", items.Select((KeyValuePair<string, string> item) => item.Key + "=" + item.Value));
    }
}
