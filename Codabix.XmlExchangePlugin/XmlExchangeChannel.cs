/*
 * Exposes an XML exchange channel whose Browse, Load and Save commands are forwarded to its
 * worker. StartCore takes one unit of license volume from the plugin's manager before the base
 * start runs, and StopCore gives it back. The licensing result stored in the fields decides which
 * volume value CreateChannelWorker passes to each new worker.
 */
using System;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;
using Codabix.XmlExchangePlugin;
using System.Diagnostics;

/// <summary>
/// Represents an exchange channel with Xml
/// </summary>
internal sealed partial class XmlExchangeChannel : CodabixBasicExchangeChannel<XmlExchangeVariables, XmlExchangeVariable, object>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixPluginLicenseVolumeResourceManager licenseResourceManager;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool licenseResourceAcquired;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long resourceVolume;
    
    /// <summary>
    /// Channel settings
    /// </summary>
    [CodabixEntityType(typeof(XmlExchangeChannelSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;


    /// <summary>
    /// Variables exchange channel
    /// </summary>
    [CodabixEntityAttribute(Name = "DocumentElement", KeyType = CodabixEntityKeyType.XmlNodeName)]
    public override XmlExchangeVariables? Variables => this.GetValue<XmlExchangeVariables>("DocumentElement");
    
    /// <summary>
    /// Browse xml model
    /// </summary>
    [CodabixEntityAttribute]
    public System.Threading.Tasks.Task Browse()
    {
        var worker = this.GetWorker();
        
        // GetWorker yields null when no worker exists or it is not an XmlExchangeChannelWorker, so
        // the command cannot be queued.
        if (worker == null) 
            throw new InvalidOperationException("MessageBrowseWorkerIsNull");
        
        return worker.ExecuteCommand(XmlExchangeChannelWorker.Command.Browse);
    }

    /// <summary>
    /// Load xml model
    /// </summary>
    [CodabixEntityAttribute]
    public System.Threading.Tasks.Task Load()
    {
        var worker = this.GetWorker();
        
        if (worker == null) 
            throw new InvalidOperationException("MessageBrowseWorkerIsNull");
        
        return worker.ExecuteCommand(XmlExchangeChannelWorker.Command.Load);
    }

    /// <summary>
    /// Save xml model
    /// </summary>
    [CodabixEntityAttribute]
    public System.Threading.Tasks.Task Save()
    {
        var worker = this.GetWorker();
        
        if (worker == null) 
            throw new InvalidOperationException("MessageBrowseWorkerIsNull");
        
        return worker.ExecuteCommand(XmlExchangeChannelWorker.Command.Save);
    }

    /// <summary>
    /// Creates a new worker of the exchange channel
    /// </summary>
    /// <returns>Worker of the exchange channel</returns>
    protected override CodabixBasicChannelWorker<XmlExchangeVariables, XmlExchangeVariable, object> CreateChannelWorker()
    {
        long? unlimitedResourceVolume = null;
        
        // When the license unit was acquired the worker gets null, otherwise the actual volume;
        // for example, an acquire result of (0, 5) gives the worker 5, and (1, 3) gives it null.
        return new XmlExchangeChannelWorker(this, this.licenseResourceAcquired ? unlimitedResourceVolume : this.resourceVolume);
    }

    /// <summary>
    /// Start exchange channel
    /// </summary>
    /// <returns></returns>
    protected override bool StartCore()
    {
        // This relies on XmlPlugin having started, because GetInstance returns the instance stored
        // in the plugin's StartCore.
        this.licenseResourceManager = XmlPlugin.GetInstance().GetLicenseVolumeResourceManager();

        var (finalResourceLicenseVolume, actualResourceLicenseVolume) = this.licenseResourceManager.TryAcquireVolumeResource(1);

        // Only the first tuple item decides whether a unit is held; the second is kept as the
        // volume value passed to workers.
        this.licenseResourceAcquired = finalResourceLicenseVolume > 0;

        this.resourceVolume = actualResourceLicenseVolume;

        // Both fields are set before base.StartCore runs, so a worker created from then on sees
        // the licensing result.
        var ok = base.StartCore();

        // If the base start fails, the unit taken above is returned so that the failed start keeps
        // none.
        if (this.licenseResourceAcquired && !ok)
            this.licenseResourceManager.ReleaseVolumeResource(1);
        
        return ok;
    }
    
    /// <summary>
    /// Stops the exchange channel
    /// </summary>
    /// <returns></returns>
    protected override bool StopCore()
    {
        var result = base.StopCore();

        // The unit is released only when the base stop succeeded, so a failed stop keeps it held
        // for the channel.
        if (this.licenseResourceAcquired && result)
            this.licenseResourceManager.ReleaseVolumeResource(1);
        
        return result;
    }
}

internal sealed partial class XmlExchangeChannel
{
    private XmlExchangeChannelWorker GetWorker() => this.Worker as XmlExchangeChannelWorker;
}
