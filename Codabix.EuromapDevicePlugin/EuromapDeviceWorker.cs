/*
 * Connects a device channel to the Codabix node tree. Initialization reloads the settings and
 * prepares every report of the channel under a write lock. A read queues one scheduled task for
 * all requested paths and polls until a non-empty table arrives, then returns only the values that
 * changed. A write rejects values that cannot be written, converts dates and durations to strings,
 * and sends the rest as one key/value job whose per-item results are mapped back by index. Closing
 * ends the event subscriptions and node bindings and resets the subscription state. Every wait
 * polls at 200 ms under a token built from the connection's request timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;

using Lorvirix;

internal sealed partial class EuromapDeviceWorker:CodabixBasicChannelWorker<DeviceRequest,DeviceVariable,EuromapDeviceWorker.ConnectionSettings>
{
    #region--Gespeicherte Daten---------------------------------------------
    /// <summary>
    /// Cast from the channel settings in the constructor and reloaded from its nodes in
    /// InitializeWorker.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly EuromapDeviceSettings settings;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly long? userId;

    /// <summary>
    /// A non-null binding marks a subscription that CloseConnectionCore must end. All three binding
    /// fields are set back to null on close.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ChannelBinding alarmsBinding;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ChannelBinding changesBinding;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ChannelBinding currentAlarmsBinding;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool subscriptionIsActive;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int? subscriptionErrorEventId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int? subscriptionMessageEventId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int eventsDeadlineTicks;

    /// <summary>
    /// Keyed by the node of each report's binding and filled in InitializeWorker. Because
    /// Dictionary.Add throws on a duplicate key, a second report on the same node ends up in the
    /// catch block and is logged instead of stored.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<ICodabixNode,(ReportDefinition report,string name,Func<ICodabixEntityService,ScheduledTask> expressionFactory,List<ICodabixNode> requiredNodes)> preparedReports=new Dictionary<ICodabixNode,(ReportDefinition report,string name,Func<ICodabixEntityService,ScheduledTask> expressionFactory,List<ICodabixNode> requiredNodes)>();

    /// <summary>
    /// Cleared on close, after every binding it holds has been unsubscribed.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<ICodabixNode,NodeMapping> nodeMappings=new Dictionary<ICodabixNode,NodeMapping>();
    #endregion

    /// <summary>
    /// The cast throws InvalidCastException if the channel's settings are not
    /// EuromapDeviceSettings.
    /// </summary>
    public EuromapDeviceWorker(FileDeviceChannel channel,long? userId=null):base("DeviceChannelWorker",channel) {
        settings=(EuromapDeviceSettings)channel.Settings;
        this.userId=userId;
    }

    #region    CodabixWorker
    #region                     +ConnectionCheckInterval
    protected override int ConnectionCheckInterval {get{return 5000;}}
    #endregion
    #region                     +CanMergeWriteJobs
    protected override bool CanMergeWriteJobs {get{return false;}}
    #endregion

    #region                     +InitializeWorker(ConnectionState)
    /// <summary>
    /// Runs entirely under the entity write lock, so the settings, the report list and each report
    /// are loaded consistently before preparation.
    /// </summary>
    protected override void InitializeWorker(CodabixBasicChannelWorker<DeviceRequest,DeviceVariable,ConnectionSettings>.ConnectionState connectionState) {
        using(EntityService.LockWrite()) {
            // the settings as their nodes hold them now (a user writes them as node values; the entity took them once)
            settings.Load();
            GetDeviceChannel().Reports.Load();

            foreach(var report in GetDeviceChannel().Reports) {
                report.Load();

                try {
                    // If preparation throws, the report is logged and skipped, and preparedReports
                    // gets no entry for its node.
                    var (expressionFactory,requiredNodes)=report.PrepareExecution();

                    preparedReports.Add(report.Binding.Node,(report,report.Name,expressionFactory,requiredNodes));
                }
                catch(Exception ex) when(ex.CanCatch()) {
                    Log(Strings.GenerateReportException+report.Name+"'("+ex.Message,CodabixRuntimeLogCategory.Error);
                }
            }
        }
    }
    #endregion
    #region                     +CloseConnectionCore(ConnectionState)
    /// <summary>
    /// Talks to the device only when the connection has no error and at least one event binding
    /// exists. The field resets and node-mapping cleanup below run in every case.
    /// </summary>
    protected override void CloseConnectionCore(CodabixBasicChannelWorker<DeviceRequest,DeviceVariable,ConnectionSettings>.ConnectionState connectionState) {
        var connection=connectionState.Connection;
        ResolveEvents(true);

        if(connectionState.ConnectionErrorState==null&&(alarmsBinding!=null||changesBinding!=null||currentAlarmsBinding!=null)) {
            var jobList=new List<BaseRequest>();

            if(alarmsBinding!=null) {
                jobList.Add(new ConditionRequest(GetJobName(),Selector.Event,alarmsBinding.GetRequest().GetLabel()));
            }
            if(changesBinding!=null) {
                jobList.Add(new ConditionRequest(GetJobName(),Selector.Event,changesBinding.GetRequest().GetLabel()));
            }

            if(currentAlarmsBinding!=null) {
                jobList.Add(new ConditionRequest(GetJobName(),Selector.Event,currentAlarmsBinding.GetRequest().GetLabel()));
            }

            try {
                // One token covers the queuing and the whole wait for all condition jobs together.
                using(var timeoutTokenSource=new CancellationTokenSource(connection.GetRequestTimeout())) {
                    connection.GetCommandContext().QueueJobs(jobList,null,timeoutTokenSource.Token);

                    try {
                        // Loops until every job has an outcome, sleeping 200 ms and then updating
                        // each job. ThrowIfCancellationRequested ends the loop once the timeout
                        // passes.
                        while(jobList.Any(x=>x.GetOutcome()==null)) {
                            timeoutTokenSource.Token.ThrowIfCancellationRequested();

                            Thread.Sleep(200);
                            foreach(var job in jobList)
                                job.Update();
                        }
                    }
                    catch(Exception ex) when(ex.CanCatch()) {
                        // On timeout or any other failure, all jobs are cancelled and the code
                        // still goes on to unsubscribe.
                        foreach(var job in jobList)
                            job.Cancel();
                    }
                }

                // Each Unsubscribe has its own try, so one failing binding does not stop the other
                // two.
                try {alarmsBinding?.Unsubscribe();}catch(Exception ex) when(ex.CanCatch()) {}
                try {changesBinding?.Unsubscribe();}catch(Exception ex) when(ex.CanCatch()) {}
                try {currentAlarmsBinding?.Unsubscribe();}catch(Exception ex) when(ex.CanCatch()) {}
            }
            catch(Exception ex) when(ex.CanCatch()) {}
        }

        // Reset in every case, so the next connection starts with no subscription state.
        alarmsBinding=null;
        changesBinding=null;
        currentAlarmsBinding=null;
        subscriptionIsActive=false;
        subscriptionErrorEventId=null;
        subscriptionMessageEventId=null;

        if(nodeMappings.Count>0) {
            UnsubscribeBindings(in connection,nodeMappings.Select(x=>x.Value.Binding));

            nodeMappings.Clear();
        }
        // The null-conditional operator skips disposal when there is no connection.
        connection?.GetResourceProvider().Dispose();
    }
    #endregion

    #region                     +ReadValuesFromDevice(ConnectionState,IReadOnlyList<ReadNodeValueTuple>,object)
    /// <summary>
    /// Each node's variable is a device path string. Blank paths get a Bad status right away and
    /// are left out of the request.
    /// </summary>
    protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(CodabixBasicChannelWorker<DeviceRequest,DeviceVariable,ConnectionSettings>.ConnectionState connectionState,IReadOnlyList<(ICodabixNode node,object variable,object target,CodabixType type,CodabixNodeValue value)> nodes,object state) {
        const int DefaultWaitTime=200;

        var connection=connectionState.Connection;

        var nodeValues=new CodabixNodeValue[nodes.Count];

        var requestPaths=new List<string>();
        for(var nodeIdx=0;nodeIdx<nodes.Count;nodeIdx++) {
            var path=(string)nodes[nodeIdx].variable;

            if(string.IsNullOrWhiteSpace(path)) {
                nodeValues[nodeIdx]=new CodabixNodeValue(null,new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad,Strings.NodeErrorStringPath));
                continue;
            }

            requestPaths.Add(path);
        }

        // One task carries every valid path; the read-value mode is cast to DeviceSession for it.
        var requestTask=new ScheduledTask(GetJobName(),CreateReadReportName(),(DeviceSession)connection.GetReadValueMode(),new ValueParameter(),new TimedEntry(),null,null,requestPaths.ToArray());

        IReadOnlyList<string> columns;
        IReadOnlyList<string> values;
        using(var timeoutTokenSource=new CancellationTokenSource(connection.GetRequestTimeout())) {
            connection.GetCommandContext().QueueJobs(new[]{requestTask},null,timeoutTokenSource.Token);

            // The first pass does not sleep, so an outcome that is already available is taken at
            // once.
            var isFirstPass=true;
            CommandBinding binding;
            StringTable table;
            // Leaves only through break, once a table with at least one row has been read. A
            // failed read or an empty table waits another 200 ms, until the timeout throws.
            while(true) {
                try {
                    timeoutTokenSource.Token.ThrowIfCancellationRequested();

                    if(!isFirstPass)
                        Thread.Sleep(DefaultWaitTime);
                    isFirstPass=false;

                    requestTask.Update();
                    if(requestTask.GetOutcome()==null)
                        continue;

                    binding=requestTask.GetOutcome().GetResult();
                }
                catch(Exception ex) when(ex.CanCatch()) {
                    requestTask.Cancel();
                    throw;
                }

                try {
                    table=binding.ReadTable();
                }
                catch(Exception ex) when(ex.CanCatch()) {
                    Log(Strings.ReadTableFailed+ex.Message,CodabixRuntimeLogCategory.Information);
                    continue;
                }

                if(table.GetRows().Count!=0)
                    break;

                Log(Strings.ReadTableEmpty,CodabixRuntimeLogCategory.Information);
            }

            try {binding.Release();}catch(Exception ex) when(ex.CanCatch()) {}

            columns=table.GetColumns();
            // Only the first row is used; each column holds the value for the path of the same
            // name.
            values=table.GetRows()[0];
        }

        for(var nodeIdx=0;nodeIdx<nodeValues.Length;nodeIdx++) {
            if(nodeValues[nodeIdx] is not null)
                continue;

            var path=(string)nodes[nodeIdx].variable;

            // Indexes are projected as int? so that FirstOrDefault yields a null index when
            // nothing matches. For example, with columns ["A","B"], path "B" gives index 1, while
            // path "C" gives the default tuple with a null index and so a Bad status. With
            // duplicate column names, the first one wins.
            var idx=columns.Select((x,i)=>(name:x,index:(int?)i)).FirstOrDefault(item=>item.name==path).index;
            if(idx.HasValue) {
                nodeValues[nodeIdx]=new CodabixNodeValue(values[idx.Value]);
                continue;
            }

            nodeValues[nodeIdx]=new CodabixNodeValue(null,new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad,string.Format(Strings.GetNodeValuesRequestFailed,string.Format(Strings.KeyNotFoundInfo,path))));
        }

        var writeJob=new List<CodabixWriteNodeValueTuple>();

        for(var nodeIdx=0;nodeIdx<nodes.Count;nodeIdx++) {
            var (node,_,_,_,currentValue)=nodes[nodeIdx];
            var nodeValue=nodeValues[nodeIdx];

            // Only nodes with no current value or with a differing value are returned, so the
            // result can be shorter than the input.
            if(currentValue==null||!SubscriptionNodeValueEquals(nodeValue,currentValue))
                writeJob.Add(new CodabixWriteNodeValueTuple(node,nodeValue));
        }

        return writeJob;
    }
    #endregion

    #region                     +WriteValuesToDevice(ConnectionState,IReadOnlyList<WriteNodeValueTuple>,object) : IReadOnlyList<CodabixNodeValueStatus?>
    /// <summary>
    /// Returns one status per input node, in input order. Entries rejected here or reported as
    /// failed by the device hold a Bad status; device successes hold
    /// default(CodabixNodeValueStatus).
    /// </summary>
    protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(CodabixBasicChannelWorker<DeviceRequest,DeviceVariable,ConnectionSettings>.ConnectionState connectionState,IReadOnlyList<(ICodabixNode node,object variable,object target,CodabixNodeValue value,object tag)> nodes,object state) {
        const int DefaultWaitTime=200;

        var connection=connectionState.Connection;
        
        var nodeValues=new CodabixNodeValueStatus?[nodes.Count];
        
        var writes=new List<(string path,object value,int originalIndex)>();

        for(var nodeIdx=0;nodeIdx<nodes.Count;nodeIdx++) {
            var (_,parameter1Value,_,value,_)=nodes[nodeIdx];

            // Uses the declared ValueType if there is one, otherwise the runtime type of the
            // value; a null value is typed as string through string.Empty.
            var valueType=value.ValueType??CodabixType.GetType((value.Value??string.Empty).GetType());

            var path=(string)parameter1Value;
            // These three fixed paths are always rejected with a Bad status and are never sent.
            switch(path) {
                case "ID_BModule":
                case "ID_CModule":
                case "KUNSTSTOFF_MOD_SW-#":{
                    nodeValues[nodeIdx]=new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad,string.Format(Strings.ModeWriteToWriteOnlyNodeForbidden,parameter1Value));
                    continue;
                }
                default:
                    if(string.IsNullOrWhiteSpace(path)) {
                        nodeValues[nodeIdx]=new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad,Strings.NodeErrorStringPath);
                        continue;
                    }
                    if(valueType.IsArray) {
                        nodeValues[nodeIdx]=new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad,Strings.ValueOfArrayTypeCannotBeWritten);
                        continue;
                    }
                    switch(valueType.TypeCode) {
                        case CodabixTypeCode.Element:
                        case CodabixTypeCode.Blob:
                            nodeValues[nodeIdx]=new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad,string.Format(Strings.ValueOfTypeCannotBewritten2,valueType.TypeCode));
                            continue;
                    }
                    break;
            }

            // DateTime becomes ISO-like text with the K offset suffix. TimeSpan becomes hours,
            // minutes, seconds and ticks, for example 1 h 2 min 3.5 s gives "01:02:03.5000". Other
            // values are passed through unchanged.
            writes.Add((path,
                valueType.TypeCode switch
                {
                    CodabixTypeCode.DateTime=>((DateTime)value.Value).ToString("yyyy-MM-dd'T'HH:mm:ssK",CultureInfo.InvariantCulture),
                    CodabixTypeCode.TimeSpan=>((TimeSpan)value.Value).ToString(@"hh\:mm\:ss\.ffff",CultureInfo.InvariantCulture),
                    _=>value.Value,
                },nodeIdx));
        }

        // When every node was rejected, no job is queued and only the rejection statuses are
        // returned.
        if(writes.Count>0) {
            var euromapJob=new KeyValueCollection(GetJobName(),writes.Select(item=>new KeyValuePair<string,object>(item.path,item.value)));

            IReadOnlyList<OperationResult> result;
            using(var timeoutTokenSource=new CancellationTokenSource(connection.GetRequestTimeout())) {
                connection.GetCommandContext().QueueJobs(new[]{euromapJob},null,timeoutTokenSource.Token);
                // Polls every 200 ms. On timeout the cancellation exception leaves the method
                // without cancelling the job.
                while(euromapJob.GetOutcome()==null) {
                    timeoutTokenSource.Token.ThrowIfCancellationRequested();

                    Thread.Sleep(DefaultWaitTime);
                    euromapJob.Update();
                }
            }
            result=euromapJob.GetOutcome().GetResult();
            
            // result[i] belongs to writes[i], whose originalIndex points back into nodes. For
            // example, with node 0 blank and nodes 1 and 2 valid, result[0] fills nodeValues[1]
            // and result[1] fills nodeValues[2].
            for(var idx=0;idx<result.Count;idx++) {
                var writeStatus=result[idx];
                var originalIndex=writes[idx].originalIndex;

                if(writeStatus.GetException() is not null) {
                    nodeValues[originalIndex]=new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad,writeStatus.GetException().Message);
                    continue;
                }

                nodeValues[originalIndex]=default(CodabixNodeValueStatus);
            }
        }

        return nodeValues;
    }
    #endregion
    #endregion
}
