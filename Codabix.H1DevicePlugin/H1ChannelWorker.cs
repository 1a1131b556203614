/*
 * Reads and writes device values through one or two ChannelHost connections, held as a nullable
 * pair. A read parses each node's address into a job, sends all valid jobs to the primary host in
 * one batch, turns each job's descriptor into a Good or Bad value, and returns only values that
 * changed. A write parses each value into a job, sends them in one batch to the secondary host if
 * there is one (else the primary), and maps each outcome back to its input index. Failures of
 * single items become Bad statuses instead of stopping the batch.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.Plugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Lorvirix;

internal sealed partial class H1ChannelWorker : CodabixBasicChannelWorker<H1Request, ModuleVariable, (ChannelHost, ChannelHost)?>
{
    public H1ChannelWorker(H1DeviceChannel channel, long? volumeRestriction = null) : base(nameof(H1ChannelWorker), channel)
    {
        // Settings are loaded once, at construction. volumeRestriction is null when the channel
        // holds a license unit.
        settings = channel.Settings as AdapterChannelSettings;
        settings.Load();
        this.volumeRestriction = volumeRestriction;
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AdapterChannelSettings settings;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly long? volumeRestriction;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Regex addressPattern = new Regex(@"(?in)^([a-z]+)([0-9]+)(z([0-9]+)s(reg|nor|ext|bea))?$");
    protected override int ConnectionCheckInterval
    {
        get
        {
            return 2000;
        }
    }
    protected override bool CanMergeWriteJobs
    {
        get
        {
            return false;
        }
    }
    protected override void CloseConnectionCore(ConnectionState connection)
    {
        (ChannelHost primary, ChannelHost secondary) = connection.Connection ?? default;
        try
        {
            secondary?.Dispose();
        }
        finally
        {
            primary?.Dispose();
        }
    }
    protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connection, IReadOnlyList<(ICodabixNode, object, object, CodabixType, CodabixNodeValue)> nodes, object state)
    {
        // Reads use only the primary host. connection.Connection must not be null here, or Value
        // throws.
        ChannelHost host = connection.Connection.Value.Item1;
        (IChannelSource Source, CodabixNodeValue Value)[] jobs = new (IChannelSource, CodabixNodeValue)[nodes.Count];
        for (int i = 0; i < nodes.Count; ++i)
        {
            var item = nodes[i];
            var address = item.Item2;
            var type = item.Item4;
            try
            {
                var (h1Address, length, format) = ParsePath((string)address ?? string.Empty);
                // Length is kept only for array types, so a scalar node is read as one value even
                // if its path gives a length.
                if (!type.IsArray)
                {
                    length = null;
                }
                jobs[i].Source = CreateReadJob(h1Address, length, format, type);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                jobs[i].Value = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
            }
        }
        try
        {
            // Nodes that failed to parse have no source and are left out of the batch.
            host.Read(jobs.Select(job => job.Source).Where(source => source is not null));
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // A failure of the whole batch marks every node that still has no value as Bad with
            // the same message, so the next loop skips those nodes.
            for (int i = 0; i < jobs.Length; ++i)
            {
                if (jobs[i].Value is null)
                {
                    jobs[i].Value = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                }
            }
        }
        for (int i = 0; i < jobs.Length; ++i)
        {
            if (jobs[i].Value is null && jobs[i].Source is not null)
            {
                ValueWrapper descriptor = jobs[i].Source.GetDescriptor();
                // Each job's own descriptor exception decides its status. A Bad job gives a null
                // value, and a failure while fetching the data also becomes Bad.
                var status = new CodabixNodeValueStatus(descriptor.GetException() == null ? CodabixNodeValueStatusCode.Good : CodabixNodeValueStatusCode.Bad, descriptor.GetException()?.Message);
                try
                {
                    jobs[i].Value = new CodabixNodeValue(status.IsBad() ? null : jobs[i].Source.GetData(), status);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    jobs[i].Value = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                }
            }
        }
        var changes = new List<CodabixWriteNodeValueTuple>();
        for (int i = 0; i < nodes.Count; ++i)
        {
            var item = nodes[i];
            var node = item.Item1;
            var oldValue = item.Item5;
            var value = jobs[i].Value;
            // A node with no earlier value always reports. Otherwise, SubscriptionNodeValueEquals
            // drops unchanged values.
            if (oldValue is null || !SubscriptionNodeValueEquals(value, oldValue))
            {
                changes.Add(new CodabixWriteNodeValueTuple(node, value, null, default, default));
            }
        }
        return changes;
    }

    protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connection, IReadOnlyList<(ICodabixNode, object, object, CodabixNodeValue, object)> values, object state)
    {
        var results = new CodabixNodeValueStatus?[values.Count];
        var hosts = connection.Connection.Value;
        ChannelHost primary = hosts.Item1;
        ChannelHost secondary = hosts.Item2;
        // wpos is the index into values, so results stay aligned with the input after failed items
        // are skipped.
        var jobs = new List<(IChannelSource job, int wpos)>();
        for (int i = 0; i < values.Count; ++i)
        {
            var item = values[i];
            var address = item.Item2;
            var value = item.Item4;
            try
            {
                var (h1Address, _, format) = ParsePath((string)address ?? string.Empty);
                var job = CreateWriteJob(h1Address, format, value);
                jobs.Add((job, i));
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                // A failure in parsing or job creation is recorded at once, and that item is not
                // written.
                results[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                Log(ex.Message, CodabixRuntimeLogCategory.Error);
            }
        }
        var sw = Stopwatch.StartNew();

        Exception exception = null;

        // All jobs go out as one batch to the secondary host when there is one, otherwise to the
        // primary.
        try
        {
            (secondary ?? primary).Write(jobs.Select(x => x.job));
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            exception = ex;
        }

        sw.Stop();
        Log($"批量指令完成：{jobs.Count}个, {sw.ElapsedMilliseconds}milliseconds{(exception is null ? string.Empty : ($"（失败，{exception.Message}）"))}", CodabixRuntimeLogCategory.Information);
        if (exception is not null)
        {
            string message = exception.Message;
            Log($"批量指令失败，{message}", CodabixRuntimeLogCategory.Error);
            // Only parse failures had results before this point, so every queued job gets the
            // batch error.
            foreach (var entry in jobs)
            {
                var position = entry.wpos;
                if (results[position] == null)
                {
                    results[position] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, message);
                }
            }
            return results;
        }
        else
        {
            foreach (var entry in jobs)
            {
                var source = entry.job;
                var position = entry.wpos;
                // With no batch error, each job reports on its own. A descriptor exception makes
                // the job Bad and is logged; otherwise the job is Good.
                if (source.GetDescriptor().GetException() != null)
                {
                    string message = source.GetDescriptor().GetException().Message;
                    Log($@"批量指令内容 [{source.GetTag().ToPath()}] 操作失败，此内容已被忽略：{message}", CodabixRuntimeLogCategory.Error);
                    results[position] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, message);
                }
                else
                {
                    results[position] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
                }
            }
            return results;
        }
    }
}
