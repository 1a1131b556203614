using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Codabix;
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.Plugin;
using Codabix.EuromapDevicePlugin;

using Lorvirix;

internal sealed partial class EuromapDeviceWorker
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<(ReportDefinition report,ScheduledTask task,List<ICodabixNode> nodes)> pendingReports=new List<(ReportDefinition report,ScheduledTask task,List<ICodabixNode> nodes)>();

    #region                     +CheckConnectionAndUpdateStatus(ConnectionState,bool)
    /// <summary>
    /// Opens the session directory (local or FTP) with the channel's settings, starts the channel's reports and fills their
    /// nodes from their data files. Over the licence's volume (userId holds the free-use limit) the channel does not connect.
    /// </summary>
    protected override void CheckConnectionAndUpdateStatus(CodabixBasicChannelWorker<DeviceRequest,DeviceVariable,ConnectionSettings>.ConnectionState connectionState,bool force) {
        if(connectionState.ConnectionErrorState!=null)
            CloseConnection(connectionState);

        if(userId.HasValue) {
            var message=$"Free-use license exceeded, device is limited by one. (count = {userId.Value})";
            connectionState.ConnectionErrorState=new Exception(message);
            UpdateChannelStatus(-1,message);
            return;
        }

        try {
            if(connectionState.Connection==null) {
                connectionState.Connection=OpenConnection();
                StartReports(connectionState.Connection);
                StartEvents(connectionState.Connection);
            }
            else if(force&&!connectionState.Connection.GetDeviceConfig().IsDirectory()) {
                throw new System.IO.DirectoryNotFoundException("The session directory is gone.");
            }

            UpdateReports(connectionState.Connection);
            UpdateEvents();
        }
        catch(Exception ex) when(ex.CanCatch()) {
            connectionState.ConnectionErrorState=ex;
            UpdateChannelStatus(-1,ex.Message);
            return;
        }

        UpdateChannelStatus(1,"The session directory is ready.");
    }
    #endregion

    private ConnectionSettings OpenConnection() {
        var path=System.Environment.ExpandEnvironmentVariables(settings.SessionPath??string.Empty);
        ResourceProvider provider;
        Uri uri;
        Credentials credentials=null;
        if(settings.SessionStorageType==Codabix.EuromapDevicePlugin.DeviceStorageType.Ftp) {
            CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();
            // the password node holds the password encrypted (as the configurator writes a password value)
            var password=Codabix.Security.CodabixPasswordSecurity.Instance.TryDecryptPassword(settings.FtpPassword,out var decrypted)?decrypted:settings.FtpPassword;
            provider=new FtpConnection(settings.FtpHostname,settings.FtpPort,settings.FtpUsername,password);
            credentials=new Credentials(settings.FtpUsername,password);
            uri=new UriBuilder("ftp",settings.FtpHostname,settings.FtpPort,"/"+path.Replace('\\','/').TrimStart('/')).Uri;
        }
        else {
            provider=SharedDefault.Instance;
            uri=new Uri(System.IO.Path.GetFullPath(path));
        }

        try {
            var config=provider.GetEntry(uri,credentials);
            var delimiter=string.IsNullOrEmpty(settings.ListDelimiter)?",":settings.ListDelimiter;
            var encoding=settings.Encoding==Codabix.EuromapDevicePlugin.DeviceEncoding.ASCII?Encoding.ASCII:new UTF8Encoding(false);
            var source=new CsvSource(config,encoding,delimiter[0]) {
                Context=new EvaluationContext(settings.LineEnding==Codabix.EuromapDevicePlugin.DeviceLineEnding.Cr?"\r":"\r\n",delimiter,settings.CommandEnding??string.Empty,settings.CommandFormat==Codabix.EuromapDevicePlugin.DeviceCommandFormat.MultiLine,settings.CommandResponseMode),
            };
            var producer=new RangeProducer(source,number=>"SESS"+number.ToString("0000",CultureInfo.InvariantCulture),settings.MinSessionNumber,settings.MaxSessionNumber,text=>Log(text,CodabixRuntimeLogCategory.Warning));

            return new ConnectionSettings(provider,config,new CommandContext(producer),settings.ReadValueMode,settings.EventDataMode,settings.CommandResponseMode,settings.OperationTimeout,false);
        }
        catch {
            provider.Dispose();
            throw;
        }
    }

    #region                     Reports
    /// <summary>Queues the REPORT job of each report the worker prepared.</summary>
    private void StartReports(ConnectionSettings connection) {
        foreach(var (node,(report,name,expressionFactory,requiredNodes)) in preparedReports) {
            var task=expressionFactory(EntityService);
            connection.GetCommandContext().QueueJobs(new[]{task},null,CancellationToken.None);
            pendingReports.Add((report,task,requiredNodes));
        }
    }

    /// <summary>Takes the started reports' data files, and writes the last row of each into the report's parameter nodes.</summary>
    private void UpdateReports(ConnectionSettings connection) {
        for(var i=pendingReports.Count-1;i>=0;i--) {
            var (report,task,nodes)=pendingReports[i];
            task.Update();
            if(task.GetOutcome()==null)
                continue;

            pendingReports.RemoveAt(i);
            try {
                nodeMappings[report.Binding.Node]=new NodeMapping(report,task.GetOutcome().GetResult(),nodes);
            }
            catch(Exception ex) when(ex.CanCatch()) {
                Log(Strings.GenerateReportException+report.Name+"'("+ex.Message,CodabixRuntimeLogCategory.Error);
            }
        }

        foreach(var mapping in nodeMappings.Values) {
            StringTable table;
            try {
                table=mapping.Binding.ReadTable();
            }
            catch(System.IO.FileNotFoundException) {
                continue;
            }
            if(table.GetRows().Count==0)
                continue;

            var columns=table.GetColumns();
            var row=table.GetRows()[table.GetRows().Count-1];
            var values=new List<CodabixWriteNodeValueTuple>();
            using(EntityService.LockRead()) {
                foreach(var node in mapping.Nodes) {
                    var index=columns.ToList().IndexOf(node.Path as string);
                    if(index>=0&&index<row.Count)
                        values.Add(new CodabixWriteNodeValueTuple(node,new CodabixNodeValue(row[index])));
                }
            }
            if(values.Count>0)
                WriteReadValuesToCodabix(values);
        }
    }

    /// <summary>Ends the reports of the bindings on the machine and removes their data files.</summary>
    private void UnsubscribeBindings(in ConnectionSettings connection,IEnumerable<CommandBinding> bindings) {
        var list=bindings.ToList();
        var jobs=list.Select(binding=>(BaseRequest)new ConditionRequest(GetJobName(),Selector.Report,binding.GetTask().GetLabel())).ToList();
        try {
            using(var timeoutTokenSource=new CancellationTokenSource(connection.GetRequestTimeout())) {
                connection.GetCommandContext().QueueJobs(jobs,null,timeoutTokenSource.Token);
                while(jobs.Any(job=>job.GetOutcome()==null)&&!timeoutTokenSource.IsCancellationRequested) {
                    Thread.Sleep(100);
                    foreach(var job in jobs)
                        job.Update();
                }
                foreach(var job in jobs)
                    job.Cancel();
            }
        }
        catch(Exception ex) when(ex.CanCatch()) {
            Log(ex.Message,CodabixRuntimeLogCategory.Warning);
        }
        foreach(var binding in list) {
            try {binding.Release();}catch(Exception ex) when(ex.CanCatch()) {}
        }
        pendingReports.Clear();
    }
    #endregion

    #region                     Events
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<ActionRequest> pendingEvents=new List<ActionRequest>();

    /// <summary>Queues the channel's EVENT jobs: the machine's alarms (into Events/Alarms/Data) and its parameter changes (into Events/Changes/Data).</summary>
    private void StartEvents(ConnectionSettings connection) {
        var session=(DeviceSession)connection.GetEventDataMode();
        pendingEvents.Clear();
        pendingEvents.Add(new ActionRequest(GetJobName(),"CBXALARMS",Source.Alarms,new ValueParameter(),new TimedEntry(),session));
        pendingEvents.Add(new ActionRequest(GetJobName(),"CBXCHANGES",Source.Changes,new ValueParameter(),new TimedEntry(),session));
        connection.GetCommandContext().QueueJobs(pendingEvents,null,CancellationToken.None);
        eventsDeadlineTicks=Environment.TickCount+connection.GetRequestTimeout();
    }

    /// <summary>Takes the answered EVENT jobs as the channel's subscriptions; one the machine did not answer in time (or at the close) is taken back.</summary>
    private void ResolveEvents(bool closing) {
        foreach(var job in pendingEvents.ToList()) {
            job.Update();
            if(job.GetOutcome()==null) {
                if(closing||Environment.TickCount-eventsDeadlineTicks>0) {
                    job.Cancel();
                    pendingEvents.Remove(job);
                    Log("The machine did not answer the EVENT request in time.",CodabixRuntimeLogCategory.Warning);
                }
                continue;
            }

            pendingEvents.Remove(job);
            try {
                if(job.GetSource()==Source.Changes)
                    changesBinding=job.GetOutcome().GetResult();
                else
                    alarmsBinding=job.GetOutcome().GetResult();
            }
            catch(Exception ex) when(ex.CanCatch()) {
                Log(ex.Message,CodabixRuntimeLogCategory.Error);
            }
        }
    }

    /// <summary>Takes the started events' data files (the subscriptions the connection's close aborts), and writes the last row of each into the Data nodes its header names.</summary>
    private void UpdateEvents() {
        ResolveEvents(false);

        foreach(var (binding,member,filter) in new[]{(alarmsBinding,"Alarms","EventType"),(changesBinding,"Changes","Parameter")}) {
            if(binding==null)
                continue;
            StringTable table;
            try {
                table=binding.ReadTable();
            }
            catch(System.IO.FileNotFoundException) {
                continue;
            }

            // the Data members are read-only nodes of the channel's entity: written through the entity service
            using(var nodeLock=EntityService.LockWrite()) {
                var events=Channel.Binding.Node.FindNode(new[]{"Events",member});
                var data=member=="Alarms"?(CodabixEntityObject)GetDeviceChannel().Events?.Alarms?.Data:GetDeviceChannel().Events?.Changes?.Data;
                if(events==null||data==null)
                    continue;
                // Settings/EventType (Alarms) or Settings/Parameter (Changes): only the rows of that value, if not empty (or -1)
                var filterNode=events.FindNode(new[]{"Settings",filter});
                var only=filterNode==null?null:Convert.ToString(nodeLock.ReadNodeValues(new[]{filterNode},null)[0]?.Value,CultureInfo.InvariantCulture);
                var columns=table.GetColumns().ToList();
                var column=columns.IndexOf(filter);
                var row=table.GetRows().LastOrDefault(r=>string.IsNullOrEmpty(only)||only=="-1"||column<0||column<r.Count&&r[column]==only);
                if(row==null)
                    continue;

                for(var index=0;index<columns.Count&&index<row.Count;index++) {
                    if(data.GetMember(columns[index]) is ICodabixEntity value&&value.Binding.IsBound) {
                        try {
                            EntityService.UpdateNodeValue(value,ToNodeValue(row[index],value.Binding.Node.ValueType));
                        }
                        catch(Exception ex) when(ex is FormatException||ex is OverflowException) {
                            Log(ex.Message,CodabixRuntimeLogCategory.Warning);
                        }
                    }
                }
            }
        }
    }

    private static object ToNodeValue(string text,CodabixType type)=>type?.TypeCode switch {
        CodabixTypeCode.Int32=>int.Parse(text,CultureInfo.InvariantCulture),
        CodabixTypeCode.Boolean=>text=="1"||string.Equals(text,"true",StringComparison.OrdinalIgnoreCase),
        CodabixTypeCode.DateTime=>DateTime.Parse(text,CultureInfo.InvariantCulture,DateTimeStyles.AssumeLocal),
        _=>text,
    };
    #endregion

    private FileDeviceChannel GetDeviceChannel()=>(FileDeviceChannel)Channel;

    /// <summary>The job name of the channel's jobs (an identifier).</summary>
    private string GetJobName()=>"CODABIX";

    /// <summary>A new report name of a read.</summary>
    private string CreateReadReportName()=>"READ"+RandomNameSource.CreateName(4);

    /// <summary>A new job name.</summary>
    internal static string CreateJobName()=>"J"+RandomNameSource.CreateName(7);

    #region                     Entity methods (run in the worker thread)
    /// <summary>Runs the job (UPLOAD, DOWNLOAD) in the worker; null: Browse (GETINFO, the parameters become nodes).</summary>
    internal Task RunRequestAsync(BaseRequest request)=>Queue(new CallbackState(request,null,null));

    /// <summary>Downloads the content into the machine's data set (DOWNLOAD of a file the worker writes and removes).</summary>
    internal Task DownloadAsync(string dataSet,ReadOnlyMemory<byte> content) {
        var file=RandomNameSource.CreateName(8)+".DAT";
        return Queue(new CallbackState(new DownloadRequest(CreateJobName(),file,dataSet),file,content));
    }

    /// <summary>Uploads the machine's data set (UPLOAD into a file the worker reads and removes).</summary>
    internal async Task<byte[]> UploadAsync(string dataSet) {
        var file=RandomNameSource.CreateName(8)+".DAT";
        var state=new CallbackState(new UploadRequest(CreateJobName(),file,dataSet),file,null);
        await Queue(state);
        return state.Data;
    }

    private Task Queue(CallbackState state) {
        var completion=new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        state.SetCallbacks((ex,data)=>{
            if(ex!=null)
                completion.TrySetException(ex);
            else
                completion.TrySetResult();
        });
        if(!QueueCustomWorkerItem(state))
            throw new InvalidOperationException("The channel is not running.");
        return completion.Task;
    }

    protected override void HandleCustomWorkerItem(CodabixBasicChannelWorker<DeviceRequest,DeviceVariable,ConnectionSettings>.ConnectionState connectionState,object item) {
        var state=(CallbackState)item;
        try {
            if(connectionState.ConnectionErrorState!=null)
                throw connectionState.ConnectionErrorState;

            state.Run(this,connectionState.Connection);
        }
        catch(Exception ex) when(ex.CanCatch()) {
            state.Fail(ex);
        }
    }

    /// <summary>Queues the job and waits for its result (at most the operation timeout).</summary>
    private static void RunJob(ConnectionSettings connection,BaseRequest job) {
        using(var timeoutTokenSource=new CancellationTokenSource(connection.GetRequestTimeout())) {
            connection.GetCommandContext().QueueJobs(new[]{job},null,timeoutTokenSource.Token);
            try {
                while(job.GetOutcome()==null) {
                    timeoutTokenSource.Token.ThrowIfCancellationRequested();
                    Thread.Sleep(100);
                    job.Update();
                }
            }
            catch(OperationCanceledException) {
                job.Cancel();
            }
        }
        job.GetOutcome().ThrowForError();
    }

    /// <summary>Browse: GETINFO lists the machine's parameters (name, description, unit, kind A/B/N); each one not yet under the channel's Parameters becomes a value node whose path is its name.</summary>
    private void Browse(ConnectionSettings connection) {
        var job=new Handler(GetJobName(),null);
        RunJob(connection,job);
        var binding=job.GetOutcome().GetResult();
        StringTable table;
        try {
            table=binding.ReadTable();
        }
        finally {
            try {binding.Release();}catch(Exception ex) when(ex.CanCatch()) {}
        }

        var descriptors=table.GetRows().Where(row=>row.Count>0&&row[0].Length>0).Select(row=>new NodeDescriptor(row)).ToList();
        using(var nodeLock=EntityService.LockWrite())
        using(var transaction=nodeLock.BeginTransaction()) {
            var parent=Channel.Variables.Binding.Node;
            foreach(var descriptor in descriptors) {
                if(parent.Children.Any(child=>child.Name==descriptor.Name))
                    continue;

                nodeLock.CreateNode(descriptor.ToStructure(parent));
            }
            transaction.Commit();
        }
    }

    private sealed partial class CallbackState
    {
        public CallbackState(BaseRequest request,string name,ReadOnlyMemory<byte>? data) {
            this.request=request;
            pendingData=(name,data);
        }

        public byte[] Data {get;private set;}

        public void SetCallbacks(Action<Exception,byte[]> completed) {
            onCompleted=completed;
            onFailed=ex=>completed(ex,null);
        }

        public void Run(EuromapDeviceWorker worker,ConnectionSettings connection) {
            if(request==null) {
                worker.Browse(connection);
                onCompleted(null,null);
                return;
            }

            var source=connection.GetCommandContext().GetSource();
            if(pendingData.data.HasValue)
                source.WriteBytes(pendingData.name,pendingData.data.Value.ToArray());
            try {
                RunJob(connection,request);
                if(request is UploadRequest&&pendingData.name!=null)
                    Data=source.ReadBytes(pendingData.name);
            }
            finally {
                if(pendingData.name!=null) {
                    try {source.Delete(pendingData.name);}catch(Exception ex) when(ex.CanCatch()) {}
                }
            }
            onCompleted(null,Data);
        }

        public void Fail(Exception ex)=>onFailed(ex);
    }

    private sealed partial class NodeDescriptor
    {
        public NodeDescriptor(IReadOnlyList<string> row) {
            name=row[0];
            path=row[0];
            description=row.Count>1?row[1]:null;
            unit=row.Count>2?row[2]:null;
            nodeType=CodabixNodeType.Value;
            valueType=(row.Count>3?row[3]:null) switch {
                "B"=>CodabixType.GetType(CodabixTypeCode.Boolean),
                "N"=>CodabixType.GetType(CodabixTypeCode.Double),
                _=>CodabixType.GetType(CodabixTypeCode.String),
            };
        }

        public string Name=>name;

        public CodabixNodeStructure ToStructure(ICodabixNode parent)=>new CodabixNodeStructure {
            ParentIdentifier=parent.Identifier,
            Name=name,
            Description=description,
            Unit=string.IsNullOrEmpty(unit)?null:unit,
            Type=nodeType,
            ValueType=valueType,
            Path=path,
            PathType=CodabixType.GetType(CodabixTypeCode.String),
        };
    }
    #endregion

    internal sealed partial class ConnectionSettings
    {
        public int GetRequestTimeout()=>requestTimeout;
        public CommandContext GetCommandContext()=>commandContext;
        public DeviceReadValueMode GetReadValueMode()=>readValueMode;
        public DeviceEventDataMode GetEventDataMode()=>eventDataMode;
        public ResourceProvider GetResourceProvider()=>resourceProvider;
        public DeviceConfig GetDeviceConfig()=>deviceConfig;
    }

    internal sealed partial class NodeMapping
    {
        public ReportDefinition Report=>report;
        public CommandBinding Binding=>binding;
        public List<ICodabixNode> Nodes=>nodes;
    }
}

internal sealed partial class CommandContext
{
    internal CsvSource GetSource()=>m_producer.GetSource();
}
