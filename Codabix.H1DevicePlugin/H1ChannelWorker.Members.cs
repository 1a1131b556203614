using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Codabix;
using Lorvirix;

internal sealed partial class H1ChannelWorker
{
    // a variable's path: the address, for an array node the element count, and the coding ("DB1.DW 10,4 BCD")
    private static readonly Regex pathPattern = new Regex(@"^(?<address>.+?)(?:\s*,\s*(?<length>[0-9]+))?(?:\s+(?<format>BIN|BCD))?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Opens the primary (read) and, where the settings name a write TSAP, the secondary (write) connection.</summary>
    protected override void CheckConnectionAndUpdateStatus(ConnectionState connectionState, bool checkDevice)
    {
        if (connectionState.ConnectionErrorState != null)
        {
            if (!checkDevice)
            {
                return;
            }
            if (connectionState.Connection is null)
            {
                connectionState.ConnectionErrorState = null;
            }
            else
            {
                CloseConnection(connectionState);
            }
        }
        if (volumeRestriction.HasValue)
        {
            string message = $"Free-use license exceeded, device is limited by one. (count = {volumeRestriction.Value})";
            connectionState.ConnectionErrorState = new Exception(message);
            UpdateChannelStatus(-1, message);
            return;
        }
        if (connectionState.Connection is not null)
        {
            return;
        }
        ChannelHost primary = null;
        try
        {
            primary = new ChannelHost(settings, settings.ReadLocalTsap, settings.ReadRemoteTsap);
            ChannelHost secondary = string.IsNullOrEmpty(settings.WriteRemoteTsap) ? null : new ChannelHost(settings, settings.WriteLocalTsap, settings.WriteRemoteTsap);
            connectionState.Connection = (primary, secondary);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            primary?.Dispose();
            connectionState.ConnectionErrorState = ex;
            UpdateChannelStatus(-1, ex.Message);
            return;
        }
        UpdateChannelStatus(1, $"Connected to {settings.StationAddress}.");
    }

    /// <summary>Parses a variable's path.</summary>
    private static (H1Address, int?, H1Format) ParsePath(string path)
    {
        var match = pathPattern.Match(path.Trim());
        if (!match.Success)
        {
            throw new FormatException("The variable has no H1 address (e.g. DB1.DW 10).");
        }
        H1Address address = match.Groups["address"].Value;
        int? length = match.Groups["length"].Success ? int.Parse(match.Groups["length"].Value, CultureInfo.InvariantCulture) : null;
        var format = match.Groups["format"].Success && !string.Equals(match.Groups["format"].Value, "BIN", StringComparison.OrdinalIgnoreCase) ? Enum.Parse<H1Format>(match.Groups["format"].Value, true) : H1Format.Binary;
        return (address, length, format);
    }

    /// <summary>The read job of a node of the given type.</summary>
    private static IChannelSource CreateReadJob(H1Address address, int? length, H1Format format, CodabixType type)
    {
        return CreateSource(address, format, type.UnderlyingType, length ?? 1);
    }

    /// <summary>The write job of a value.</summary>
    private static IChannelSource CreateWriteJob(H1Address address, H1Format format, CodabixNodeValue value)
    {
        object data = value.Value ?? throw new ArgumentException("There is no value to write.");
        IChannelSource source = CreateSource(address, format, data.GetType(), data is Array array ? array.Length : 1);
        source.SetData(data);
        return source;
    }

    private static IChannelSource CreateSource(H1Address address, H1Format format, Type type, int count)
    {
        var tag = new H1Tag(address, new H1DataLayout(address.Operand, format), type, count);
        var create = typeof(H1ChannelWorker).GetMethod(nameof(CreateSource), BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(H1Tag), typeof(bool) });
        return (IChannelSource)create.MakeGenericMethod(type.IsArray ? type.GetElementType() : type).Invoke(null, new object[] { tag, type.IsArray });
    }

    private static IChannelSource CreateSource<T>(H1Tag tag, bool isArray) => isArray ? new ArrayWrapper<T> { Tag = tag } : new ValueHolder<T> { Tag = tag };
}
