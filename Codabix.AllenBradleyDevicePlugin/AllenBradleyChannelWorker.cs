/*
 * Worker that reads and writes batches of nodes through PLC tags. For each batch it parses every
 * node's address into a tag and adds the tag to the connection. It then refreshes the connection,
 * initializes or writes each tag, and refreshes again before collecting results. An error in one
 * node only marks that node Bad and the rest of the batch continues. Every tag that was added is
 * removed in a finally block, whatever the outcome.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Services;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

internal sealed partial class AllenBradleyChannelWorker : CodabixBasicChannelWorker<AllenBradleyModule, ModuleVariable, PlcTagManager>
{
    /// <summary>
    /// Taken once in the constructor, so later edits to the channel settings do not reach this
    /// worker.
    /// </summary>
    private readonly AllenBradleyChannelSettings.ChannelSettingsSnapshot channelSettings;

    /// <summary>
    /// This is null when the channel holds a license unit; otherwise it is the volume value the
    /// channel received.
    /// </summary>
    private readonly long? maximumDataTransferrableBytes;

    private System.Net.Sockets.Socket socket;

    private CancellationTokenSource cancellationTokenSource;

    private Task task;

    public AllenBradleyChannelWorker(AllenBradleyChannel channel, long? maximumDataTransferrableBytes = null)
        : base("Allen-Bradley Device: Worker", channel)
    {
        var settings = channel.Settings as AllenBradleyChannelSettings;
        // Loading and taking the snapshot under the read lock keeps the other entity operations
        // from changing the settings between the two steps.
        using (EntityService.LockRead())
        {
            settings.Load();
            channelSettings = settings.CreateSnapshot();
        }
        this.maximumDataTransferrableBytes = maximumDataTransferrableBytes;
    }

    protected override int ConnectionCheckInterval => 10000;

    protected override bool CanMergeWriteJobs => true;

    /// <summary>
    /// The background task is cancelled and awaited before the socket is disposed, so the task
    /// stops using the socket first. Setting the socket to null makes a repeated close skip this
    /// block, and the connection is disposed either way.
    /// </summary>
    protected override void CloseConnectionCore(ConnectionState connectionState)
    {
        if (socket != null)
        {
            cancellationTokenSource.Cancel();
            task.Wait();
            cancellationTokenSource.Dispose();
            socket.Dispose();
            socket = null;
        }

        connectionState.Connection?.Dispose();
    }

    /// <summary>
    /// Only nodes whose new value differs from their last value, or that had no last value, are
    /// returned, so the result can be shorter than nodes.
    /// </summary>
    protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> nodes, object? state)
    {
        var connection = connectionState.Connection;
        var values = new CodabixNodeValue[nodes.Count];
        var tags = new List<ConnectionStringBuilder>();
        var reads = new List<(int Index, ConnectionStringBuilder Tag, Func<Array> Read)>();
        try
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                var (node, variable, target, type, _) = nodes[i];
                try
                {
                    // A null variable becomes an empty address, and any parse or tag-creation
                    // error is caught below so that only this node becomes Bad.
                    var address = (string)(variable ?? string.Empty);
                    var (name, index, count, start, end, readCache) = ParseAddress(address);
                    // A scalar always reads one element, so start 3 gives end 4 whatever end the
                    // address gave.
                    if (!type.IsArray)
                        end = start + 1;
                    var (tag, read, _) = CreateTag(connection, type, name, index, count, start, end, readCache);
                    connection.AddTag(tag, 0);
                    // A tag enters the list only after AddTag succeeds, so the finally block
                    // removes exactly the tags that were added.
                    tags.Add(tag);
                    reads.Add((i, tag, read));
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    values[i] = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                }
            }

            var stopwatch = Stopwatch.StartNew();
            // The first refresh covers every added tag, and the second one follows initialization;
            // values are read only after the second refresh.
            RefreshTags(ref connectionState);
            for (var i = 0; i < reads.Count; i++)
            {
                var (j, tag, read) = reads[i];

                try
                {
                    connection.InitializeTag(tag, 0);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    // RemoveAt followed by i-- makes the loop revisit index i. For example, after
                    // removing entry 2 of 5, the entry that was at 3 moves to 2 and is still
                    // processed.
                    reads.RemoveAt(i--);
                    values[j] = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                }
            }

            RefreshTags(ref connectionState);
            stopwatch.Stop();
            // The count excludes tags whose initialization failed.
            Log($"ReadMultiple of {reads.Count} tags took {stopwatch.ElapsedMilliseconds}ms", CodabixRuntimeLogCategory.Debug);
            for (var i = 0; i < reads.Count; i++)
            {
                var (j, _, read) = reads[i];
                try
                {
                    var array = read();
                    object? value;
                    // A scalar node takes element 0 of the one-element array, and an array node
                    // keeps the whole array.
                    if (!nodes[j].type.IsArray)
                    {
                        value = array.GetValue(0);
                    }
                    else
                    {
                        value = array;
                    }

                    values[j] = new CodabixNodeValue(value);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    values[j] = new CodabixNodeValue(
                        null,
                        new CodabixNodeValueStatus(
                            CodabixNodeValueStatusCode.Bad,
                            ex.Message
                        )
                    );
                }
            }
        }
        finally
        {
            foreach (var tag in tags)
                    connection.RemoveTag(tag);
        }

        var changes = new List<CodabixWriteNodeValueTuple>();
        for (var i = 0; i < nodes.Count; i++)
        {
            var (node, variable, target, type, lastValue) = nodes[i];
            var value = values[i];
            // Statuses count as part of the value compared, so a node whose read failed is
            // reported again only if its Bad status changes.
            if (lastValue is null ||
                !SubscriptionNodeValueEquals(value, lastValue))
            {
                changes.Add(new CodabixWriteNodeValueTuple(
                    node,
                    value,
                    null));
            }
        }

        return changes;
    }

    /// <summary>
    /// Returns one status per tuple at the same index. A tuple that fails gets Bad with the
    /// message, and one that completes gets a default-constructed status.
    /// </summary>
    protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> tuples,
        object? state)
    {
        var connection = connectionState.Connection;
        var statuses = new CodabixNodeValueStatus?[tuples.Count];
        var tags = new List<ConnectionStringBuilder>();
        var writes = new List<(int Index, ConnectionStringBuilder Tag, Action<Array> Write)>();
        try
        {
            for (var i = 0; i < tuples.Count; i++)
            {
                var (node, variable, target, value, _) = tuples[i];
                try
                {
                    var address = (string)(variable ?? string.Empty);
                    var (name, index, count, start, end, readCache) = ParseAddress(address);
                    int elementCount;
                    // The element range is start plus the element count. For example, start 2 with
                    // three array elements gives end 5, and a scalar gives end 3.
                    if (!value.ValueType.IsArray)
                        elementCount = 1;
                    else
                        elementCount = ((IReadOnlyCollection<object>)(ICodabixArray)value.Value).Count;
                    var (tag, _, write) = CreateTag(connection, value.ValueType, name, index, count, start, start + elementCount, readCache);
                    connection.AddTag(tag, 0);
                    tags.Add(tag);
                    writes.Add((i, tag, write));
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                    // Item2 is the node's variable, so the warning names the address that failed.
                    Log($"WriteMultiple for node {tuples[i].Item2} failed: {ex.Message}", CodabixRuntimeLogCategory.Warning);
                    continue;
                }
            }

            var stopwatch = Stopwatch.StartNew();
            RefreshTags(ref connectionState);
            for (var i = 0; i < writes.Count; i++)
            {
                var (j, tag, write) = writes[i];
                var value = tuples[j].value;
                try
                {
                    Array elements;
                    if (value.ValueType.IsArray)
                    {
                        elements = ((ICodabixArray)value.Value).ToArray();
                    }
                    else
                    {
                        value.Value.GetType().MakeArrayType();
                        // A scalar is wrapped in a one-element array of its runtime type, so the
                        // write delegate always receives an Array, just as it does for arrays.
                        elements = Array.CreateInstance(value.Value.GetType(), 1);
                        elements.SetValue(value.Value, 0);
                    }

                    // The delegate fills the tag with the elements before WriteTag is issued for
                    // it; a failure in either step drops this entry from writes.
                    write(elements);
                    connection.WriteTag(tag, 0);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    writes.RemoveAt(i--);
                    statuses[j] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                    Log($"WriteMultiple for node {tuples[j].Item2} failed: {ex.Message}", CodabixRuntimeLogCategory.Warning);
                }
            }

            RefreshTags(ref connectionState);
            stopwatch.Stop();
            Log($"WriteMultiple of {writes.Count} tags took {stopwatch.ElapsedMilliseconds}ms", CodabixRuntimeLogCategory.Debug);
            // Only entries still in writes get the default status, because failed ones were
            // removed and already hold Bad.
            for (int i = 0; i < writes.Count; i++)
            {
                int index = writes[i].Index;
                statuses[index] = new CodabixNodeValueStatus();
            }
        }
        finally
        {
            foreach (var tag in tags)
                    connection.RemoveTag(tag);
        }

        return statuses;
    }
}
