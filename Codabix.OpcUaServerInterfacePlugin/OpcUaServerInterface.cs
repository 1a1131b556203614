/*
 * Top-level OPC UA server interface module. StartCore creates the diagnostics logger, adds a
 * default channel and schedules its activation when no channels exist, then starts the channels
 * through the base class. The logger exists only between a successful start and StopCore, and it
 * is disposed again if starting fails.
 */
using System.Diagnostics;
using Codabix;
using Codabix.Logging;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.NodeConfiguration;
using Codabix.EntityModel.Modules.Interface;
using System;

#pragma warning disable 8618

// The OPC UA Server interface module class.
/// <summary>
/// Defines an interface for OPC UA Server communication.
/// </summary>
[CodabixInterface("OPC UA Server Interface")]
[CodabixEntity(Name = "OPC UA Server Interface")]
[CodabixEntityIdentifier("{5EDB2FF9-3909-4570-8971-0BD71FACB9D7}")]
sealed class OpcUaServerInterface : CodabixInterface<OpcUaServerChannel>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private volatile CodabixLogger? logger;

    public CodabixLogger DiagnosticsLogger
    {
        // Null-forgiving: this yields null whenever the module is not started.
        get
        {
            return this.logger!;
        }
    }

    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);

        Channels.SetAttachedItemConfiguration
        (
            new CodabixNodePath("Interfaces", "Certificate")
        );
    }

    protected override bool StartCore()
    {
        this.logger = new CodabixLogger(enableCache: true, enableConsoleMessage: true, enableConsoleError: true, enablePopupError: false, enableProcessError: false);
        logger.Start();

        try
        {
            using (var lk = Binding.Service.LockWrite())
            {
                var channels = Channels;

                // Only an empty channel list gets the default channel, so existing channels are
                // left as configured.
                if(channels.Count == 0)
                {
                    var channel = new OpcUaServerChannel();
                    channel.Name = "OPC UA Server 1";
                    channel.Description = "OPC UA-Server server interface channel 1.";

                    channels.Add(channel);
                    channels.Save();

                    var control = channel.Control.Binding.Node.FindNode(nameof(channel.Control.IsActive));

                    // If the IsActive control node is not found, the channel stays saved but no
                    // activation write is scheduled.
                    if(control != null)
                        lk.WriteNodeValuesScheduled(new CodabixWriteNodeValueTuple(control, new CodabixNodeValue(true), null));
                }
            }

            // Turning a false base result into an exception routes it through the catch, which
            // disposes the logger before rethrowing.
            if(!base.StartCore())
                throw new InvalidOperationException();

            Status.Update(100);
        }
        catch
        {
            this.logger.Dispose();
            this.logger = null;
            throw;
        }

        return true;
    }

    protected override bool StopCore()
    {
        var result = base.StopCore();
        // The logger is released after the base stop, whatever result that stop returned.
        this.logger!.Dispose();
        this.logger = null;
        return result;
    }
}

#pragma warning restore 8618
