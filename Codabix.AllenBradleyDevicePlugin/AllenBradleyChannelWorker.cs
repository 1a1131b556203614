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
    private readonly AllenBradleyChannelSettings.ChannelSettingsSnapshot channelSettings;

    private readonly long? maximumDataTransferrableBytes;

    private System.Net.Sockets.Socket socket;

    private CancellationTokenSource cancellationTokenSource;

    private Task task;

    public AllenBradleyChannelWorker(AllenBradleyChannel channel, long? maximumDataTransferrableBytes = null)
        : base("Allen-Bradley Device: Worker", channel)
    {
        CodabixModuleChannelSettings settings = channel.Settings;
        AllenBradleyChannelSettings deviceChannelSettings;
        if (!(settings is AllenBradleyChannelSettings))
            deviceChannelSettings = (AllenBradleyChannelSettings)null;
        else
            deviceChannelSettings = (AllenBradleyChannelSettings)settings;
        AllenBradleyChannelSettings deviceChannelSettings1 = deviceChannelSettings;
        ICodabixEntityService codabixEntityService = base.EntityService;
        AllenBradleyChannelSettings.ChannelSettingsSnapshot immutable;
        using (codabixEntityService.LockRead())
        {
            ((CodabixEntity)deviceChannelSettings1).Load();
            immutable = deviceChannelSettings1.CreateSnapshot();
        }
        channelSettings = immutable;
        this.maximumDataTransferrableBytes = maximumDataTransferrableBytes;
    }

    protected override int ConnectionCheckInterval => 10000;

    protected override bool CanMergeWriteJobs => true;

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

    protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> nodes, object? cancellationToken)
    {
        var connection = connectionState.Connection;
        var codabixNodeValueArray = new CodabixNodeValue[nodes.Count];
        var list = new List<ConnectionStringBuilder>();
        var tagList = new List<(int Index, ConnectionStringBuilder DeviceChannelProtocolSettings, Func<Array> PlcValueFunc)>();
        try
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                var (node, obj, obj2, codabixType, _) = nodes[i];
                try
                {
                    var obj3 = (string)(obj ?? (object)string.Empty);
                    var (text, num, num2, num3, num4, num5) = GetNodeEnvitalParameters(obj3);
                    var codabixType2 = codabixType;
                    if (!codabixType2.IsArray)
                        num4 = num3 + 1;
                    var (deviceChannelProtocolSettings, plcValueFunc, _) = CreateTag(connection, codabixType2, text, num, num2, num3, num4, num5);
                    connection.AddTag(deviceChannelProtocolSettings, 0);
                    list.Add(deviceChannelProtocolSettings);
                    tagList.Add((i, deviceChannelProtocolSettings, plcValueFunc));
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    codabixNodeValueArray[i] = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                }
            }

            var stopwatch = Stopwatch.StartNew();
            RefreshTags(ref connectionState);
            for (var i = 0; i < tagList.Count; i++)
            {
                var (j, deviceChannelProtocolSettings, plcValueFunc) = tagList[i];

                try
                {
                    connection.InitializeTag(deviceChannelProtocolSettings, 0);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    tagList.RemoveAt(i--);
                    codabixNodeValueArray[j] = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                }
            }

            RefreshTags(ref connectionState);
            stopwatch.Stop();
            Log($"ReadMultiple of {tagList.Count} tags took {stopwatch.ElapsedMilliseconds}ms", CodabixRuntimeLogCategory.Debug);
            for (var i = 0; i < tagList.Count; i++)
            {
                var (j, _, plcValueFunc) = tagList[i];
                try
                {
                    var array = plcValueFunc();
                    object? obj4;
                    if (!nodes[j].type.IsArray)
                    {
                        obj4 = array.GetValue(0);
                    }
                    else
                    {
                        obj4 = array;
                    }

                    codabixNodeValueArray[j] = new CodabixNodeValue(obj4);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    codabixNodeValueArray[j] = new CodabixNodeValue(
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
            foreach (var v in list)
                    connection.RemoveTag(v);
        }

        var arrayList = new List<CodabixWriteNodeValueTuple>();
        for (var i = 0; i < nodes.Count; i++)
        {
            var (node, obj, obj2, dataValue, lastValue) = nodes[i];
            var val = codabixNodeValueArray[i];
            if (lastValue is null ||
                !SubscriptionNodeValueEquals(val, lastValue))
            {
                arrayList.Add(new CodabixWriteNodeValueTuple(
                    node,
                    val,
                    null));
            }
        }

        return arrayList;
    }

    protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> tuples,
        object? cancellationToken)
    {
        var connection = connectionState.Connection;
        var array = new CodabixNodeValueStatus?[tuples.Count];
        var list = new List<ConnectionStringBuilder>();
        var list2 = new List<(int Index, ConnectionStringBuilder Immutable, Action<Array> ValueAction)>();
        try
        {
            for (var i = 0; i < tuples.Count; i++)
            {
                var (obj, obj2, obj3, codabixNodeValue, _) = tuples[i];
                try
                {
                    var obj4 = (string)(obj2 ?? (object)string.Empty);
                    var (text, num, num2, num3, num4, num5) = GetNodeEnvitalParameters(obj4);
                    int count;
                    if (!codabixNodeValue.ValueType.IsArray)
                        count = 1;
                    else
                        count = ((IReadOnlyCollection<object>)(ICodabixArray)codabixNodeValue.Value).Count;
                    var (deviceChannelProtocolSettings, _, action) = CreateTag(connection, codabixNodeValue.ValueType, text, num, num2, num3, num3 + count, num5);
                    connection.AddTag(deviceChannelProtocolSettings, 0);
                    list.Add(deviceChannelProtocolSettings);
                    list2.Add((i, deviceChannelProtocolSettings, action));
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    array[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                    Log($"WriteMultiple for node {tuples[i].Item2} failed: {ex.Message}", CodabixRuntimeLogCategory.Warning);
                    continue;
                }
            }

            var stopwatch = Stopwatch.StartNew();
            RefreshTags(ref connectionState);
            for (var i = 0; i < list2.Count; i++)
            {
                var (j, deviceChannelProtocolSettings, action) = list2[i];
                var codabixNodeValue = tuples[j].value;
                try
                {
                    Array array2;
                    if (codabixNodeValue.ValueType.IsArray)
                    {
                        array2 = ((ICodabixArray)codabixNodeValue.Value).ToArray();
                    }
                    else
                    {
                        codabixNodeValue.Value.GetType().MakeArrayType();
                        array2 = Array.CreateInstance(codabixNodeValue.Value.GetType(), 1);
                        array2.SetValue(codabixNodeValue.Value, 0);
                    }

                    action(array2);
                    connection.WriteTag(deviceChannelProtocolSettings, 0);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    list2.RemoveAt(i--);
                    array[j] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                    Log($"WriteMultiple for node {tuples[j].Item2} failed: {ex.Message}", CodabixRuntimeLogCategory.Warning);
                }
            }

            RefreshTags(ref connectionState);
            stopwatch.Stop();
            Log($"WriteMultiple of {list2.Count} tags took {stopwatch.ElapsedMilliseconds}ms", CodabixRuntimeLogCategory.Debug);
            for (int i = 0; i < list2.Count; i++)
            {
                int num6 = (list2[i]).Item1;
                array[num6] = new CodabixNodeValueStatus?(new CodabixNodeValueStatus());
            }
        }
        finally
        {
            foreach (var v in list)
                    connection.RemoveTag(v);
        }

        return array;
    }
}
