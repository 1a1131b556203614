/*
 * Declares entity-backed settings objects for the OPC UA client device, plus a context-menu
 * action. Each property reads and writes a named value in the base CodabixEntityObject store
 * through GetValue and SetValue, keyed by nameof the property. The attribute's Order and
 * DefaultValue describe each entry. The action wraps a callback: one constructor flag picks the
 * menu label and is also passed back to the callback together with the clicked node.
 */
using System;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.OpcUa.ClientDevicePlugin;

[CodabixEntity(Name = "Settings", KeyType = CodabixEntityKeyType.Raw)]
[CodabixEntityResources(typeof(IOpcClientDeviceChannelResources))]
internal sealed class SettingsEntity : CodabixEntityObject
{
    /// <summary>
    /// The default is an OPC UA node id string in the numeric "i=" notation.
    /// </summary>
    [CodabixEntity(Order = 10, DefaultValue = "i=2253")]
    public string NodeId
    {
        // No fallback is passed here, unlike the bool getters, so an unset value comes back as
        // whatever GetValue<string> returns for a missing entry.
        get => GetValue<string>(nameof(NodeId));
        set => SetValue(nameof(NodeId), value);
    }

    [CodabixEntity(Order = 20, DefaultValue = false)]
    public bool IsActive
    {
        get => GetValue(nameof(IsActive), false);
        set => SetValue(nameof(IsActive), value);
    }

    [CodabixEntity(Order = 30)]
    public string TypeId
    {
        get => GetValue<string>(nameof(TypeId));
        set => SetValue(nameof(TypeId), value);
    }
    
    [CodabixEntity(Order = 40, DefaultValue = true)]
    public bool AutoRefreshConditions
    {
        get => GetValue(nameof(AutoRefreshConditions), false);
        set => SetValue(nameof(AutoRefreshConditions), value);
    }
}

[CodabixEntity(Name = "Classic", KeyType = CodabixEntityKeyType.Raw)]
[CodabixEntityResources(typeof(IOpcClientDeviceSettingsResources), Name = "Settings_Classic")]
internal sealed class ClassicChannelSettings : CodabixEntityObject
{
    /// <summary>
    /// Query serves both as the declared default and as the getter's fallback when nothing is
    /// stored.
    /// </summary>
    [CodabixEntity(DefaultValue = OpcClientDeviceChannelClassicOrganization.Query)]
    public OpcClientDeviceChannelClassicOrganization Organization
    {
        get => GetValue(nameof(Organization), OpcClientDeviceChannelClassicOrganization.Query);
        set => SetValue(nameof(Organization), value);
    }

    [CodabixEntity(DefaultValue = true)]
    public bool SupportsBrowseTo
    {
        get => GetValue(nameof(SupportsBrowseTo), true);
        set => SetValue(nameof(SupportsBrowseTo), value);
    }
}

[CodabixEntity(Name = "Session", KeyType = CodabixEntityKeyType.Raw)]
[CodabixEntityResources(typeof(IOpcClientDeviceSettingsResources), Name = "Settings_Session")]
internal sealed class SessionSettings : CodabixEntityObject
{
    [CodabixEntity(DefaultValue = 10000)]
    public int DisconnectTimeout
    {
        get => GetValue(nameof(DisconnectTimeout), 0);
        set => SetValue(nameof(DisconnectTimeout), value);
    }
    
    /// <summary>
    /// Nullable and without a declared default, so callers must handle an unset session name.
    /// </summary>
    [CodabixEntity]
    public string? SessionName
    {
        get => GetValue<string>(nameof(SessionName));
        set => SetValue(nameof(SessionName), value);
    }

    [CodabixEntity(DefaultValue = 60000)]
    public int SessionTimeout
    {
        get => GetValue(nameof(SessionTimeout), 0);
        set => SetValue(nameof(SessionTimeout), value);
    }
    
    [CodabixEntity(DefaultValue = true)]
    public bool UseBreakDetection
    {
        get => GetValue(nameof(UseBreakDetection), false);
        set => SetValue(nameof(UseBreakDetection), value);
    }
}

internal sealed class DelegateContextMenuAction : CodabixContextMenuAction
{
    /// <summary>
    /// Fixed at construction; it decides the label and is also the second argument handed to the
    /// callback.
    /// </summary>
    private readonly bool _doCreate;
    private readonly Func<ICodabixNode, bool, Task> _handleAction;

    /// <summary>
    /// With doCreate true the label is "Create conditions", and with false it is "Refresh
    /// conditions". The All inheritance filter is passed through unchanged.
    /// </summary>
    public DelegateContextMenuAction(bool doCreate, Func<ICodabixNode, bool, Task> handleAction) : base(doCreate ? "Create conditions" : "Refresh conditions", CodabixContextMenuActionInheritanceFilter.All)
    {
        _doCreate = doCreate;
        _handleAction = handleAction;
    }

    public override async Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
    {
        // The callback is awaited before the result is built, so an exception it throws propagates
        // and no result is returned.
        await _handleAction(node, _doCreate);

        // The result is created only after the callback has completed.
        return new CodabixContextMenuVoidResult(true);
    }
}
