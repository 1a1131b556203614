using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Codabix;

// The worker's tags: the variable's address, the tag made from it and the node's type, the connection.
internal sealed partial class AllenBradleyChannelWorker
{
    private const int EtherNetIpPort = 44818;

    private static readonly Regex addressRegex = new(@"^\s*(?<name>[^\[\]\s]+)\s*(\[\s*(?<start>\d+)\s*(\.\.\s*(?<end>\d+)\s*)?\])?\s*$");

    /// <summary>
    /// The parts of a variable's address (its node's Path): "Tag" (the tag's first element), "Tag[i]" (element i) or
    /// "Tag[i..j]" (elements i to j, for an array node): the tag name, the index given (-1: none), the number of elements
    /// given, the first element, the element after the last, the read cache (ms).
    /// </summary>
    private static (string Name, int Index, int Count, int Start, int End, int ReadCache) ParseAddress(string address)
    {
        var match = addressRegex.Match(address);
        if (!match.Success)
            throw new FormatException($"'{address}' is no tag address (Tag, Tag[i] or Tag[i..j]).");

        var index = match.Groups["start"].Success ? int.Parse(match.Groups["start"].Value) : -1;
        var start = Math.Max(index, 0);
        var end = match.Groups["end"].Success ? int.Parse(match.Groups["end"].Value) + 1 : start + 1;
        if (end <= start)
            throw new FormatException($"'{address}': the last element comes before the first.");

        return (match.Groups["name"].Value, index, end - start, start, end, 0);
    }

    /// <summary>
    /// The tag of the elements start to end (exclusive) of the named PLC tag, with the element type of the node's type, and
    /// the functions that take its elements out of its buffer and put them in.
    /// </summary>
    private (ConnectionStringBuilder Tag, Func<Array> Read, Action<Array> Write) CreateTag(PlcTagManager connection, CodabixType type, string name, int index, int count, int start, int end, int readCache)
    {
        var elementType = type.TypeCode;
        var elementSize = elementType switch
        {
            CodabixTypeCode.Boolean or CodabixTypeCode.SByte or CodabixTypeCode.Byte => 1,
            CodabixTypeCode.Int16 or CodabixTypeCode.UInt16 => 2,
            CodabixTypeCode.Int32 or CodabixTypeCode.UInt32 or CodabixTypeCode.Single => 4,
            CodabixTypeCode.Int64 or CodabixTypeCode.UInt64 or CodabixTypeCode.Double => 8,
            _ => throw new NotSupportedException($"The node's type {elementType} has no Allen-Bradley data type."),
        };

        var settings = channelSettings;
        var family = (ControllerFamily)(int)settings.DeviceType;
        var cipPath = string.IsNullOrEmpty(settings.CipPath) ? null : settings.CipPath;
        var tag = new ConnectionStringBuilder(settings.Address, cipPath, family, name, settings.OperationTimeout, settings.OperationTimeout, readCache, elementSize, end);
        var clrType = CodabixType.GetType(elementType).UnderlyingType;

        Array Read()
        {
            connection.CheckTag(tag);
            var values = Array.CreateInstance(clrType, end - start);
            for (var i = start; i < end; i++)
                values.SetValue(connection.GetValue(tag, elementType, i * elementSize), i - start);

            return values;
        }

        void Write(Array values)
        {
            if (start + values.Length > end)
                throw new ArgumentException($"The tag {name} takes {end - start} elements, the value has {values.Length}.");

            // the elements before the first written one keep the PLC's values
            if (start > 0)
            {
                connection.InitializeTag(tag, settings.OperationTimeout);
                connection.CheckTag(tag);
            }

            for (var i = 0; i < values.Length; i++)
                connection.SetValue(tag, elementType, (start + i) * elementSize, values.GetValue(i)!);
        }

        return (tag, Read, Write);
    }

    /// <summary>Waits for the tag operations started on the connection.</summary>
    private void RefreshTags(ref ConnectionState connectionState) => connectionState.Connection.WaitForPendingTags(channelSettings.OperationTimeout);

    /// <summary>Opens the connection (the tag manager; with Check Connection, first a TCP connection to the PLC) and reports it.</summary>
    protected override void CheckConnectionAndUpdateStatus(ConnectionState connectionState, bool force)
    {
        if (connectionState.Connection != null)
        {
            if (socket != null && task.IsCompleted)
                throw new SocketException((int)SocketError.ConnectionReset);

            return;
        }

        // without a licence volume the channel gets the free-use count instead and does not connect
        if (maximumDataTransferrableBytes.HasValue)
        {
            var message = $"Free-use license exceeded, device is limited by one. (count = {maximumDataTransferrableBytes.Value})";
            connectionState.ConnectionErrorState = new Exception(message);
            UpdateChannelStatus(-1, message);
            return;
        }

        if (channelSettings.CheckConnection)
        {
            var client = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (!client.ConnectAsync(channelSettings.Address, EtherNetIpPort).Wait(channelSettings.OperationTimeout))
                    throw new TimeoutException($"{channelSettings.Address}:{EtherNetIpPort} did not answer within {channelSettings.OperationTimeout} ms.");
            }
            catch (AggregateException ex)
            {
                client.Dispose();
                throw ex.InnerException!;
            }
            catch
            {
                client.Dispose();
                throw;
            }

            socket = client;
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            // ends when the PLC closes the connection (or on close)
            task = Task.Run(async () =>
            {
                try
                {
                    while (await client.ReceiveAsync(new byte[1], SocketFlags.None, token) > 0)
                    {
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        connectionState.Connection = new PlcTagManager();
        UpdateChannelStatus(100, "Connected");
    }
}
