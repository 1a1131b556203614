/*
 * Runs one device channel. When started, it reserves one licence volume unit, builds a real or
 * simulated worker from freshly loaded settings, and gives the unit back when stopping. The
 * outcome of the reservation is kept in two fields before base.StartCore runs, so any worker
 * created from then on sees it. Two node commands share the channel: the read command returns a
 * value together with an id and an error blob. The transfer command takes a value back with that
 * id and error blob and writes it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;
using Codabix.SinumerikDevicePlugin;
using Sinumerik.Advanced;
using static System.Diagnostics.DebuggerBrowsableState;

internal sealed partial class SinumerikChannel : CodabixBasicDeviceChannel<ChannelConfiguration,
    NckVariable, NckDeviceConnection>
{
    [DebuggerBrowsable(Never)]
    private ICodabixNodeService? nodeService;
    [DebuggerBrowsable(Never)]
    private ICodabixNode? channelNode;
    [DebuggerBrowsable(Never)]
    private VariableContextMenuAction? variableContextMenuAction;
    [DebuggerBrowsable(Never)]
    private ImportNodesAction? importNodesAction;
    [DebuggerBrowsable(Never)]
    private ICodabixNode? readCommandNode;
    [DebuggerBrowsable(Never)]
    private ICodabixNode? transferCommandNode;
    [DebuggerBrowsable(Never)]
    private ICodabixPluginLicenseVolumeResourceManager? volumeResourceManager;
    /// <summary>
    /// True only when the last reservation returned a positive result; a unit is then held and must
    /// be released on stop.
    /// </summary>
    [DebuggerBrowsable(Never)]
    private bool isResourceReleaseNeeded;
    /// <summary>
    /// Second value from the last reservation; it is handed to the worker only when no unit is
    /// held.
    /// </summary>
    [DebuggerBrowsable(Never)]
    private long volumeResourceValue;

    public SinumerikChannel(Guid entityId)
        : base(entityId)
    {
        // Handlers for channel and variable binding are attached once, when the channel object is
        // built.
        Binding.Bound += OnBindingBound;
        Binding.Unbound += OnBindingUnbound;

        Variables.Binding.Bound += OnVariablesBindingBound;
        Variables.Binding.Unbound += OnVariablesBindingUnbound;
        
        // Commands are created once and keep this channel so they can call its read and write
        // methods.
        readCommand = new ReadCommand(this);
        transferCommand = new TransferCommand(this);
    }

    [CodabixEntityType(typeof(SinumerikChannelSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;


    public SinumerikChannelSettings SinumerikSettings => (SinumerikChannelSettings) Settings;

    public new NckChannelWorker Worker => (NckChannelWorker) base.Worker;

    protected override CodabixBasicChannelWorker<ChannelConfiguration, NckVariable, NckDeviceConnection>
        CreateChannelWorker()
    {
        // Settings are reloaded under the binding service's read lock, so the choice between a
        // simulated and a real worker uses current values.
        using (Binding.Service.LockRead())
        {
            SinumerikSettings.Load();
            if (SinumerikSettings.IsSimulation)
            {
                // Both workers get null when a unit is held; otherwise they get the second
                // reservation value. For example, a result of 0 with value 7 passes 7.
                return new CodabixSimulationChannelWorker<ChannelConfiguration, NckVariable,
                    NckDeviceConnection>(this, isResourceReleaseNeeded ? null : (long?)volumeResourceValue);
            }

            return new NckChannelWorker(this, isResourceReleaseNeeded ? null : (long?)volumeResourceValue);
        }
    }

    protected override bool StartCore()
    {
        volumeResourceManager = Plugin.Current.GetLicenseVolumeResourceManager();
        (long result, long direction) =
            volumeResourceManager.TryAcquireVolumeResource(1L);
        // A positive result means a unit was taken and must later be given back.
        isResourceReleaseNeeded = result > 0;
        volumeResourceValue = direction;
        bool startCoreResult = base.StartCore();
        // If starting fails, the unit taken above is returned right away, so a failed start holds
        // none.
        if (!startCoreResult && isResourceReleaseNeeded)
            volumeResourceManager.ReleaseVolumeResource(1L);
        return startCoreResult;
    }

    protected override bool StopCore()
    {
        bool stopCore = base.StopCore();
        // Release only when a unit was held and the stop succeeded; the manager is assigned in
        // StartCore, hence the null-forgiving operator.
        if (isResourceReleaseNeeded && stopCore)
            volumeResourceManager!.ReleaseVolumeResource(1L);
        return stopCore;
    }

    #region Commands

    [DebuggerBrowsable(Never)]
    private readonly ReadCommand readCommand;
    [DebuggerBrowsable(Never)]
    private readonly TransferCommand transferCommand;

    private sealed class ReadCommand : ICodabixNodeAsyncCommand
    {
        [DebuggerBrowsable(Never)]
        private readonly SinumerikChannel channel;

        public ReadCommand(SinumerikChannel channel)
        {
            this.channel = channel;
        }

        public async Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            string? name = null;
            // A missing Name argument or a null value leaves name null, which throws below. Other
            // values become strings using the invariant culture; for example, the integer 42
            // becomes "42".
            if (context.InputArguments.FirstOrDefault(argument => argument.Name == "Name") is { } nameArgument)
                name = nameArgument.Value is { } nameValue
                    ? Convert.ToString(nameValue, CultureInfo.InvariantCulture)
                    : null;

            (string result, string id, CodabixBlob error) =
                await channel.ReadAsync(name ?? throw new ArgumentNullException("name"));
            
            // Each output is set only if the context declares it, and absent ones are skipped.
            // Error and variableid match inputs of the transfer command.
            CodabixNodeArgument? resultArgument =
                context.OutputArguments.FirstOrDefault(argument => argument.Name == "Result");
            if (resultArgument != null) resultArgument.Value = result;
            
            CodabixNodeArgument? errorArgument =
                context.OutputArguments.FirstOrDefault(argument => argument.Name == "Error");
            if (errorArgument != null) errorArgument.Value = error;
            
            CodabixNodeArgument? variableidArgument =
                context.OutputArguments.FirstOrDefault(argument => argument.Name == "variableid");
            if (variableidArgument != null) variableidArgument.Value = id;
        }
    }

    private sealed class TransferCommand : ICodabixNodeAsyncCommand
    {
        [DebuggerBrowsable(Never)]
        private readonly SinumerikChannel channel;

        public TransferCommand(SinumerikChannel channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// Not async, so missing arguments throw directly from this call rather than through the
        /// returned task; the write task is returned without awaiting.
        /// </summary>
        public Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            string? value = null;
            if (context.InputArguments.FirstOrDefault(argument => argument.Name == "Value") is { } valueArgument)
                value = valueArgument.Value is { } rawValue
                    ? Convert.ToString(rawValue, CultureInfo.InvariantCulture)
                    : null;
            string? id = null;
            if (context.InputArguments.FirstOrDefault(argument => argument.Name == "variableid") is {} variableidArgument)
                id = variableidArgument.Value is { } rawId
                    ? Convert.ToString(rawId, CultureInfo.InvariantCulture)
                    : null;
            // The Error value is cast, not converted, so it must already be a blob; any other type
            // throws InvalidCastException.
            CodabixBlob? error = null;
            if (context.InputArguments.FirstOrDefault(argument => argument.Name == "Error") is { } errorArgument)
                error = (CodabixBlob?)errorArgument.Value;

            // All three inputs are required; a missing or null one throws ArgumentNullException
            // naming it.
            return channel.WriteAsync(value ?? throw new ArgumentNullException(nameof(value)),
                id ?? throw new ArgumentNullException(nameof(id)), error ?? throw new ArgumentNullException(nameof(error)));
        }
    }

    #endregion
}
