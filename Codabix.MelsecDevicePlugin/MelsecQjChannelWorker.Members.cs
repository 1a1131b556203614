using System;
using System.Collections.Generic;
using System.Globalization;
using Codabix;
using Codabix.Configuration;
using Codabix.Plugin;
using Lorvirix;

sealed partial class MelsecQjChannelWorker
{
    protected override void CheckConnectionAndUpdateStatus(ConnectionState state, bool force)
    {
        if (state.ConnectionErrorState != null)
        {
            CloseConnection(state);
        }

        if (id.HasValue)
        {
            var message = $"Free-use license exceeded, device is limited by one. (count = {id.Value})";
            state.ConnectionErrorState = new Exception(message);
            UpdateChannelStatus(-1, message);
            return;
        }

        string systemInfo;
        try
        {
            if (state.Connection == null)
            {
                force = true;
                CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();
                state.Connection = new BlockReader(new ConnectionSettings(settings!.Address, settings.Port, (PlcOptions)settings.DeviceType)
                {
                    NetworkNumber = settings.NetworkNumber,
                    PcNumber = settings.PCNumber
                });
            }

            if (!force)
            {
                return;
            }

            systemInfo = state.Connection.CheckConnection();
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            state.ConnectionErrorState = ex;
            UpdateChannelStatus(-1, ex.Message);
            return;
        }

        UpdateChannelStatus(1, $"Connected to Melsec {systemInfo}.");
    }

    protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState state, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> items, object? backgroundJobState)
    {
        var statuses = new CodabixNodeValueStatus?[items.Count];
        for (var i = 0; i < items.Count; i++)
        {
            var (node, channelNodeSettings, _, value, _) = items[i];
            try
            {
                var (deviceAddress, count) = ParseAddress((string?)channelNodeSettings ?? string.Empty);
                var data = value.Value switch
                {
                    null => throw new ArgumentException("There is no value to write."),
                    ICodabixArray array => array.ToArray(),
                    var v => v
                };
                state.Connection.WriteValue(CreateBlockValue(deviceAddress, node.ValueType.IsArray ? count : null, node.ValueType), data);
                statuses[i] = new CodabixNodeValueStatus();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
            }
        }

        return statuses;
    }

    /// <summary>Parses a node's address: a device address (e.g. <c>D100</c>, <c>M20</c>, <c>D200.2</c>), for arrays with the element count (<c>D100[4]</c>).</summary>
    private static (DeviceAddress Address, int Count) ParseAddress(string path)
    {
        var count = 1;
        var bracket = path.IndexOf('[');
        if (bracket >= 0)
        {
            if (!path.EndsWith(']') || !int.TryParse(path.AsSpan(bracket + 1, path.Length - bracket - 2), NumberStyles.None, CultureInfo.InvariantCulture, out count) || count < 1)
            {
                throw new FormatException($"'{path}' has no valid element count (e.g. D100[4]).");
            }

            path = path.Substring(0, bracket);
        }

        return (DeviceAddress.FromString(path), count);
    }

    /// <summary>The block value that reads or writes the node's type at the address: bool as bits, (U)Int16 as words, (U)Int32 as double words, Single as reals.</summary>
    private static IBlockValue CreateBlockValue(DeviceAddress address, int? count, CodabixType type)
    {
        IBlockValue Create<T>(AddressInfo info)
        {
            var layout = new BlockLayout(address, info, typeof(T), count ?? 1);
            return count is null ? new BlockValue<T>(layout) : new ValueArray<T>(layout);
        }

        if ((type.TypeCode == CodabixTypeCode.Boolean) != (address.IsBit || address.Bit is not null))
        {
            throw new ArgumentException($"The address {address} does not hold values of type {type.TypeCode}: bit devices and bits of words (D200.2) hold Boolean values, words hold numbers.");
        }

        return type.TypeCode switch
        {
            CodabixTypeCode.Boolean => Create<bool>(AddressInfo.Bit),
            CodabixTypeCode.Int16 => Create<short>(AddressInfo.Word),
            CodabixTypeCode.UInt16 => Create<ushort>(AddressInfo.Word),
            CodabixTypeCode.Int32 => Create<int>(AddressInfo.DoubleWord),
            CodabixTypeCode.UInt32 => Create<uint>(AddressInfo.DoubleWord),
            CodabixTypeCode.Single => Create<float>(AddressInfo.Real),
            _ => throw new NotSupportedException($"The type {type.TypeCode} is not supported by the Melsec device.")
        };
    }
}
