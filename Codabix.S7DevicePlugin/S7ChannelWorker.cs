using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using Codabix.Configuration;
using Codabix.Plugin;
using IPS7Lnk.Advanced;
using Lorvirix;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// Reads and writes the channel's variables in the S7 device (the channel's address, rack and slot); a channel in
    /// simulation mode keeps the values as the framework's simulation worker does.
    /// </summary>
    internal sealed class S7ChannelWorker : CodabixSimulationChannelWorker<S7ChannelSettings, S7Variable, (PlcDeviceConnection, S7DeviceChannelDateTimeInterpretation)>
    {
        private readonly S7DeviceChannelSettings settings;
        private readonly bool isSimulation;
        private readonly long? pluginLicenseFreeUseLicenseDeviceCount;

        public S7ChannelWorker(S7DeviceChannel channel, long? pluginLicenseFreeUseLicenseDeviceCount)
            : base(channel, pluginLicenseFreeUseLicenseDeviceCount)
        {
            this.settings = channel.S7Settings;
            this.settings.Load();
            this.isSimulation = this.settings.IsSimulation;
            this.pluginLicenseFreeUseLicenseDeviceCount = pluginLicenseFreeUseLicenseDeviceCount;
        }

        protected override int ConnectionCheckInterval => 10000;

        protected override void RegisterVariable(S7Variable variable)
        {
            variable.Initialize();
        }

        protected override void CloseConnectionCore(ConnectionState connectionState)
        {
            connectionState.Connection.Item1?.Dispose();
            connectionState.Connection = default;
        }

        protected override void CheckConnectionAndUpdateStatus(ConnectionState connectionState, bool checkDevice)
        {
            if (this.isSimulation)
            {
                base.CheckConnectionAndUpdateStatus(connectionState, checkDevice);
                return;
            }

            if (connectionState.ConnectionErrorState != null)
            {
                CloseConnection(connectionState);
            }

            if (this.pluginLicenseFreeUseLicenseDeviceCount.HasValue)
            {
                string message = $"Free-use license exceeded, device is limited by one. (count = {this.pluginLicenseFreeUseLicenseDeviceCount.Value})";
                connectionState.ConnectionErrorState = new Exception(message);
                UpdateChannelStatus(-1, message);
                return;
            }

            try
            {
                if (connectionState.Connection.Item1 == null)
                {
                    CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();
                    PlcDeviceConnection connection = CreateDevice().CreateConnection();
                    connection.ConnectTimeout = this.settings.ConnectTimeout;
                    connection.ReceiveTimeout = this.settings.ReceiveTimeout;
                    connection.TransmitTimeout = this.settings.TransmitTimeout;
                    connectionState.Connection = (connection, this.settings.DateTimeInterpretation);
                    connection.Open();
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                connectionState.ConnectionErrorState = ex;
                UpdateChannelStatus(-1, ex.Message);
                return;
            }

            UpdateChannelStatus(1, "Device is connected.");
        }

        protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> nodesToRead, object? readWriteNodeActionTag)
        {
            if (this.isSimulation)
            {
                return base.ReadValuesFromDevice(connectionState, nodesToRead, readWriteNodeActionTag);
            }

            (PlcDeviceConnection connection, S7DeviceChannelDateTimeInterpretation interpretation) = connectionState.Connection;
            var result = new List<CodabixWriteNodeValueTuple>();
            foreach (var (node, variable, target, type, value) in nodesToRead)
            {
                CodabixNodeValue nodeValue;
                try
                {
                    nodeValue = new CodabixNodeValue(ReadValue(connection, GetAddress(variable), S7Variable.GetS7Type(type), interpretation));
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    nodeValue = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                }

                if (value is null || !SubscriptionNodeValueEquals(nodeValue, value))
                {
                    result.Add(new CodabixWriteNodeValueTuple(node, nodeValue));
                }
            }
            return result;
        }

        protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> writeValueEntries, object? readWriteNodeActionTag)
        {
            if (this.isSimulation)
            {
                return base.WriteValuesToDevice(connectionState, writeValueEntries, readWriteNodeActionTag);
            }

            (PlcDeviceConnection connection, S7DeviceChannelDateTimeInterpretation interpretation) = connectionState.Connection;
            var statuses = new CodabixNodeValueStatus?[writeValueEntries.Count];
            for (int index = 0; index < writeValueEntries.Count; index++)
            {
                var (node, variable, _, nodeValue, _) = writeValueEntries[index];
                try
                {
                    object value = nodeValue.Value ?? throw new ArgumentException("There is no value to write.");
                    WriteValue(connection, GetAddress(variable), S7Variable.GetS7Type(node.ValueType), value, interpretation);
                    statuses[index] = new CodabixNodeValueStatus();
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    statuses[index] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                }
            }
            return statuses;
        }

        private SimaticDevice CreateDevice()
        {
            SimaticDeviceType type = this.settings.DeviceType switch
            {
                S7DeviceChannelDeviceType.Logo => SimaticDeviceType.Logo,
                S7DeviceChannelDeviceType.S7200 => SimaticDeviceType.S7200,
                S7DeviceChannelDeviceType.S7400 => SimaticDeviceType.S7400,
                S7DeviceChannelDeviceType.S71200 => SimaticDeviceType.S71200,
                S7DeviceChannelDeviceType.S71500 => SimaticDeviceType.S71500,
                _ => SimaticDeviceType.S7300,
            };
            return new SimaticDevice(new IPDeviceEndPoint(this.settings.Address, this.settings.Rack, this.settings.Slot), type)
            {
                ChannelType = (SimaticChannelType)this.settings.ChannelType,
                Options = this.settings.SolveSiemensPduBug ? SimaticDeviceOptions.SolvePduIssue : SimaticDeviceOptions.None,
            };
        }

        private static PlcAddress GetAddress(object? path)
        {
            if (path is not string text || !PlcAddress.TryParse(text, out PlcAddress? address))
            {
                throw new ArgumentException($"The variable path \"{path}\" is no valid PLC address (e.g. \"DB1.DBW 2\" or \"M 0.1\").");
            }
            return address!;
        }

        private static object ReadValue(PlcDeviceConnection connection, PlcAddress address, S7DeviceVariableType type, S7DeviceChannelDateTimeInterpretation interpretation)
        {
            switch (type)
            {
                case S7DeviceVariableType.Bool:
                    return connection.ReadBoolean(address);
                case S7DeviceVariableType.Byte:
                    return connection.ReadBytes(address, 1)[0];
                case S7DeviceVariableType.Int:
                    return BinaryPrimitives.ReadInt16BigEndian(connection.ReadBytes(address, 2));
                case S7DeviceVariableType.Word:
                    return BinaryPrimitives.ReadUInt16BigEndian(connection.ReadBytes(address, 2));
                case S7DeviceVariableType.DInt:
                    return BinaryPrimitives.ReadInt32BigEndian(connection.ReadBytes(address, 4));
                case S7DeviceVariableType.DWord:
                    return BinaryPrimitives.ReadUInt32BigEndian(connection.ReadBytes(address, 4));
                case S7DeviceVariableType.LInt:
                    return BinaryPrimitives.ReadInt64BigEndian(connection.ReadBytes(address, 8));
                case S7DeviceVariableType.LWord:
                    return BinaryPrimitives.ReadUInt64BigEndian(connection.ReadBytes(address, 8));
                case S7DeviceVariableType.Real:
                    return BinaryPrimitives.ReadSingleBigEndian(connection.ReadBytes(address, 4));
                case S7DeviceVariableType.LReal:
                case S7DeviceVariableType.Double:
                    return BinaryPrimitives.ReadDoubleBigEndian(connection.ReadBytes(address, 8));
                case S7DeviceVariableType.Time:
                    return TimeSpan.FromMilliseconds(BinaryPrimitives.ReadInt32BigEndian(connection.ReadBytes(address, 4)));
                case S7DeviceVariableType.String:
                    // an S7 string: its maximum length, its current length, then the characters
                    byte[] header = connection.ReadBytes(address, 2);
                    int length = Math.Min(header[0], header[1]);
                    byte[] text = connection.ReadBytes(new PlcAddress(address.Operand, address.DataBlock, PlcRawType.Byte, address.ByteNumber + 2, 0), length);
                    return Encoding.Latin1.GetString(text);
                case S7DeviceVariableType.DateTime:
                    return ToCodabixDateTime(FromBcdDateTime(connection.ReadBytes(address, 8)), interpretation);
                default:
                    throw new NotSupportedException($"The S7 type {type} is not supported.");
            }
        }

        private static void WriteValue(PlcDeviceConnection connection, PlcAddress address, S7DeviceVariableType type, object value, S7DeviceChannelDateTimeInterpretation interpretation)
        {
            byte[] data;
            switch (type)
            {
                case S7DeviceVariableType.Bool:
                    connection.WriteBoolean(address, Convert.ToBoolean(value));
                    return;
                case S7DeviceVariableType.Byte:
                    data = new[] { Convert.ToByte(value) };
                    break;
                case S7DeviceVariableType.Int:
                    data = new byte[2];
                    BinaryPrimitives.WriteInt16BigEndian(data, Convert.ToInt16(value));
                    break;
                case S7DeviceVariableType.Word:
                    data = new byte[2];
                    BinaryPrimitives.WriteUInt16BigEndian(data, Convert.ToUInt16(value));
                    break;
                case S7DeviceVariableType.DInt:
                    data = new byte[4];
                    BinaryPrimitives.WriteInt32BigEndian(data, Convert.ToInt32(value));
                    break;
                case S7DeviceVariableType.DWord:
                    data = new byte[4];
                    BinaryPrimitives.WriteUInt32BigEndian(data, Convert.ToUInt32(value));
                    break;
                case S7DeviceVariableType.LInt:
                    data = new byte[8];
                    BinaryPrimitives.WriteInt64BigEndian(data, Convert.ToInt64(value));
                    break;
                case S7DeviceVariableType.LWord:
                    data = new byte[8];
                    BinaryPrimitives.WriteUInt64BigEndian(data, Convert.ToUInt64(value));
                    break;
                case S7DeviceVariableType.Real:
                    data = new byte[4];
                    BinaryPrimitives.WriteSingleBigEndian(data, Convert.ToSingle(value));
                    break;
                case S7DeviceVariableType.LReal:
                case S7DeviceVariableType.Double:
                    data = new byte[8];
                    BinaryPrimitives.WriteDoubleBigEndian(data, Convert.ToDouble(value));
                    break;
                case S7DeviceVariableType.Time:
                    data = new byte[4];
                    BinaryPrimitives.WriteInt32BigEndian(data, checked((int)((TimeSpan)value).TotalMilliseconds));
                    break;
                case S7DeviceVariableType.String:
                    byte[] text = Encoding.Latin1.GetBytes(Convert.ToString(value) ?? string.Empty);
                    int maximum = connection.ReadBytes(address, 1)[0];
                    if (maximum == 0)
                    {
                        maximum = 254;
                    }
                    if (text.Length > maximum)
                    {
                        throw new ArgumentException($"The text is longer than the string's maximum length ({maximum}).");
                    }
                    data = new byte[text.Length + 2];
                    data[0] = (byte)maximum;
                    data[1] = (byte)text.Length;
                    text.CopyTo(data, 2);
                    break;
                case S7DeviceVariableType.DateTime:
                    data = ToBcdDateTime(FromCodabixDateTime((DateTime)value, interpretation));
                    break;
                default:
                    throw new NotSupportedException($"The S7 type {type} is not supported.");
            }
            connection.WriteBytes(address, data);
        }

        // DATE_AND_TIME: year (90-99 = 1990-1999, 0-89 = 2000-2089), month, day, hour, minute, second, milliseconds (3 digits) and weekday, in BCD
        private static DateTime FromBcdDateTime(byte[] data)
        {
            static int Bcd(byte b) => (b >> 4) * 10 + (b & 0x0F);
            int year = Bcd(data[0]);
            int milliseconds = Bcd(data[6]) * 10 + (data[7] >> 4);
            return new DateTime(year >= 90 ? 1900 + year : 2000 + year, Bcd(data[1]), Bcd(data[2]), Bcd(data[3]), Bcd(data[4]), Bcd(data[5]), milliseconds);
        }

        private static byte[] ToBcdDateTime(DateTime value)
        {
            static byte Bcd(int v) => (byte)(((v / 10) << 4) | (v % 10));
            return new[]
            {
                Bcd(value.Year % 100), Bcd(value.Month), Bcd(value.Day), Bcd(value.Hour), Bcd(value.Minute), Bcd(value.Second),
                Bcd(value.Millisecond / 10), (byte)(((value.Millisecond % 10) << 4) | ((int)value.DayOfWeek + 1)),
            };
        }

        private static DateTime ToCodabixDateTime(DateTime value, S7DeviceChannelDateTimeInterpretation interpretation)
        {
            return interpretation == S7DeviceChannelDateTimeInterpretation.Local
                ? DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime()
                : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        private static DateTime FromCodabixDateTime(DateTime value, S7DeviceChannelDateTimeInterpretation interpretation)
        {
            DateTime utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
            return interpretation == S7DeviceChannelDateTimeInterpretation.Local ? utc.ToLocalTime() : utc;
        }
    }
}
