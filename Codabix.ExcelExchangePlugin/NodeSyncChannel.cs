using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NPOI.HSSF.UserModel;
using Codabix;
using Codabix.EntityModel;
using Lorvirix;

internal sealed partial class NodeSyncChannel
{
    private readonly ExcelExporter Exporter;

    private readonly ExcelChannel Channel;

    private readonly IInitializable? Initializer;

    private readonly ICodabixNodeService NodeService;

    private readonly NodeServiceProvider ServiceProvider;

    private readonly List<(ExcelSheetEntity, ICodabixNodeReader?, ICodabixNodeWriter?, List<(ExcelRangeEntity, ICodabixNodeReader?, ICodabixNodeWriter?)>)> Sheets;

    private readonly List<WorkRequest> Jobs;

    private readonly SemaphoreSlim NewJobs;

    private bool Stop;

    private bool Active;

    private bool Shutdown;

    private Thread? Thread;

    private string Password;

    private string LastPassword;

    private bool UseSharedTimeZone;

    private bool NamedNodesReindex;

    private bool NamedNodes;

    private bool CodabixUpdate;

    private bool WriteCyclical;

    #region Read/Write Helper
    private readonly ConditionalWeakTable<ICodabixNode, CachedNodeState> NodeValueCache = new ConditionalWeakTable<ICodabixNode, CachedNodeState>();
    #endregion

    public NodeSyncChannel(ICodabixNodeService nodeService, NodeServiceProvider provider, ExcelExporter exporter, ExcelChannel channel, IInitializable? initializer = null)
    {
        Guard.DenyNull(nodeService, StringCache.Get(417939760));
        Guard.DenyNull(provider, StringCache.Get(417939750));
        Guard.DenyNull(exporter, StringCache.Get(417939724));

        NodeService = nodeService;
        ServiceProvider = provider;
        Exporter = exporter;
        Channel = channel;
        Initializer = initializer;
        Jobs = new List<WorkRequest>();
        NewJobs = new SemaphoreSlim(0);
        Shutdown = false;
        Sheets = new List<(ExcelSheetEntity, ICodabixNodeReader?, ICodabixNodeWriter?, List<(ExcelRangeEntity, ICodabixNodeReader?, ICodabixNodeWriter?)>)>();

        Password = exporter.GetStorage().Password();
        LastPassword = Password;
        Active = false;
        NamedNodesReindex = false;
        NamedNodes = false;
    }

    #region Write Implementation
    private sealed partial class CellNodeWriter : CodabixNodeWriter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeSyncChannel Owner;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelRangeEntity Range;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelSheetEntity Sheet;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelChannel Channel;

        public CellNodeWriter(NodeSyncChannel owner, ExcelRangeEntity range, ExcelChannel channel, ExcelSheetEntity sheet)
        {
            Owner = owner;
            Range = range;
            Channel = channel;
            Sheet = sheet;
        }

        public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> values)
        {
            var closure = new WriteClosure();
            closure.writer = this;
            Channel.Settings.Load();
            ExcelExchangeSettings settings = (ExcelExchangeSettings)Channel.Settings;
            EntityHelper.LoadAll(Range.Cells);
            Range.GetMember(StringCache.Get(417939907)).Load();
            var member = Range.GetMember(StringCache.Get(417939962));
            member.Load();
            member = Range.GetMember(StringCache.Get(417939945));
            member.Load();
            Range.GetMember(StringCache.Get(417939929)).Load();
            Range.GetMember(StringCache.Get(417939924)).Load();

            closure.completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
            NodeSyncChannel owner = Owner;
            var request = new WorkRequest(WriteMode.Write);
            request.Items = values.Select(closure.CreateItem).ToList();
            request.Set(Range.Parent.Parent.Binding.Node.Name);
            request.Set(Sheet);
            request.Set(new Action<IReadOnlyList<CodabixNodeValueStatus?>>(closure.Complete));
            request.SetWriteIndex(Range.WriteIndex);
            request.SetLayout(Range.ColumnOffset);
            request.Set(Range.RowOffset);
            request.Set(Range.Type);
            request.SetLayout(Range.Area);
            request.Set(true);
            request.Set(Range);
            request.SetInput(settings.FileName);
            owner.EnqueueJob(request);
            return closure.completion.Task;
        }

        internal sealed partial class WriteClosure
        {
            public CellNodeWriter writer = null!;

            public TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>> completion = null!;
        }
    }

    private sealed partial class RegionNodeWriter : CodabixNodeWriter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeSyncChannel Owner;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelSheetEntity Sheet;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelChannel Channel;

        public RegionNodeWriter(NodeSyncChannel owner, ExcelSheetEntity sheet, ExcelChannel channel)
        {
            Owner = owner;
            Sheet = sheet;
            Channel = channel;
        }

        public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> values)
        {
            var closure = new RegionWriteClosure();
            closure.writer = this;
            Channel.Settings.Load();
            ExcelExchangeSettings settings = (ExcelExchangeSettings)Channel.Settings;
            EntityHelper.LoadAll(Sheet.Cells);
            EntityHelper.LoadAll(Sheet.Regions);

            closure.completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
            NodeSyncChannel owner = Owner;
            var request = new WorkRequest(WriteMode.Write);
            request.Items = values.Select(closure.CreateItem).ToList();
            request.Set(new Action<IReadOnlyList<CodabixNodeValueStatus?>>(closure.Complete));
            request.Set(Sheet.Binding.Node.Name);
            request.Set(Sheet);
            request.SetInput(settings.FileName);
            owner.EnqueueJob(request);
            return closure.completion.Task;
        }

        internal sealed partial class RegionWriteClosure
        {
            public RegionNodeWriter writer = null!;

            public TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>> completion = null!;
        }
    }
    #endregion

    #region Read Implementation
    private sealed partial class CellNodeReader : CodabixNodeReader
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeSyncChannel Owner;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelRangeEntity Range;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelSheetEntity Sheet;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelChannel Channel;

        public CellNodeReader(NodeSyncChannel owner, ExcelRangeEntity range, ExcelChannel channel, ExcelSheetEntity sheet)
        {
            Owner = owner;
            Range = range;
            Channel = channel;
            Sheet = sheet;
        }

        public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
        {
            var closure = new ReadClosure();
            closure.reader = this;
            Channel.Settings.Load();
            ExcelExchangeSettings settings = (ExcelExchangeSettings)Channel.Settings;
            foreach (CellEntity cell in Range.Cells)
            {
                cell.Load();
            }
            Range.GetMember(StringCache.Get(417939850)).Load();
            var member = Range.GetMember(StringCache.Get(417939962));
            member.Load();
            member = Range.GetMember(StringCache.Get(417939945));
            member.Load();
            Range.GetMember(StringCache.Get(417939929)).Load();
            Range.GetMember(StringCache.Get(417939924)).Load();

            closure.completion = new TaskCompletionSource();
            NodeSyncChannel owner = Owner;
            var request = new WorkRequest(WriteMode.Read);
            request.Items = nodes.Select(closure.CreateItem).ToList();
            request.Set(Range.Parent.Parent.Binding.Node.Name);
            request.Set(Sheet);
            request.Callbacks = new List<Action> { closure.Complete };
            request.SetInput(Range.ReadIndex);
            request.SetLayout(Range.ColumnOffset);
            request.Set(Range.RowOffset);
            request.Set(Range.Type);
            request.Set(true);
            request.Set(Range);
            request.SetLayout(Range.Area);
            request.SetInput(settings.FileName);
            owner.EnqueueJob(request);
            return closure.completion.Task;
        }

        internal sealed partial class ReadClosure
        {
            public CellNodeReader reader = null!;

            public TaskCompletionSource completion = null!;
        }
    }

    private sealed partial class RegionNodeReader : CodabixNodeReader
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeSyncChannel Owner;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelSheetEntity Sheet;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ExcelChannel Channel;

        public RegionNodeReader(NodeSyncChannel owner, ExcelSheetEntity sheet, ExcelChannel channel)
        {
            Owner = owner;
            Sheet = sheet;
            Channel = channel;
        }

        public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
        {
            Channel.Settings.Load();
            ExcelExchangeSettings settings = (ExcelExchangeSettings)Channel.Settings;
            EntityHelper.LoadAll(Sheet.Cells);
            EntityHelper.LoadAll(Sheet.Regions);

            var completion = new TaskCompletionSource();
            NodeSyncChannel owner = Owner;
            var request = new WorkRequest(WriteMode.Read);
            request.Items = nodes.Select(CreateItem).ToList();
            request.Set(Sheet.Binding.Node.Name);
            request.Set(Sheet);
            request.Callbacks = new List<Action> { completion.SetResult };
            request.SetInput(settings.FileName);
            owner.EnqueueJob(request);
            return completion.Task;
        }
    }
    #endregion

    #region Job Implementation
    private partial struct WorkRequest
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WriteMode Mode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<NodeWriteItem>? NodeItems;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HSSFWorkbook? Workbook;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExcelSheetEntity? Sheet;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CellCollection? Cells;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IReadOnlyList<(int?, bool)>? SheetSelection;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object? Data;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? Label;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool TypeCheck;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExcelRangeEntity? Range;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? SheetName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? FileName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ValueKind Kind;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int ReadIndex;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int WriteIndex;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int RowOffset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int ColumnOffset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool FormatClear;

        public WorkRequest(WriteMode mode)
        {
            Mode = mode;
            NodeItems = null;
            Workbook = null;
            Sheet = null;
            Set((string?)null);
            Cells = null;
            SheetSelection = null;
            Data = null;
            SetInput(0);
            SetWriteIndex(0);
            SetLayout(0);
            Set(0);
            Set(false);
            Set(default(ValueKind));
            SetLayout(null);
            Set((ExcelRangeEntity?)null);
            Label = null;
            SetLayout(false);
        }
    }

    private sealed class PendingEntry
    {
        private readonly ICodabixNode Node;

        private readonly string Name;

        private readonly int Index;

        private readonly bool Enabled;

        private int Attempts;

        private bool Completed;

        public PendingEntry(ICodabixNode node, string name, int index, bool enabled)
        {
            Node = node;
            Name = name;
            Index = index;
            Enabled = enabled;
        }
    }

    private sealed class CachedNodeState
    {
        private bool IsInitialized;

        private CodabixNodeValue? SourceValue;

        private CodabixNodeValue? DestinationValue;
    }

    private sealed partial class NodeWriteItem
    {
        private ICodabixNode? Node;

        private CellEntity? Cell;

        private CodabixNodeValue? SourceValue;

        private CodabixNodeValue? DestinationValue;

        private object? Value;

        private CodabixType? Type;
    }
    #endregion
}
