/*
 * Declares the stored state of four classes nested in the device worker. ConnectionSettings holds,
 * per connection, the resource provider, command context, device modes, request timeout and schema
 * flag, all fixed at construction. NodeMapping ties a report definition to a command binding and
 * the nodes it serves, with a use counter. CallbackState holds a pending request together with its
 * completion and failure callbacks and a named, optional data block. NodeDescriptor describes one
 * node (name, path, type, unit) and holds child descriptors, so descriptors form a tree.
 */
using System;
using System.Collections.Generic;

using Codabix;
using Codabix.EuromapDevicePlugin;

using Lorvirix;

internal sealed partial class EuromapDeviceWorker
{
    #region--Klassen--------------------------------------------------------
    #region                     -ConnectionSettings
    internal sealed partial class ConnectionSettings
    {
        private readonly ResourceProvider resourceProvider;
        private readonly DeviceConfig deviceConfig;
        private readonly CommandContext commandContext;
        private readonly DeviceReadValueMode readValueMode;
        private readonly DeviceEventDataMode eventDataMode;
        private readonly DeviceCommandResponseMode commandResponseMode;
        private readonly bool ignoreInvalidSchemaRequests;
        /// <summary>
        /// The worker uses the value from GetRequestTimeout() to build the CancellationTokenSource
        /// that bounds each wait for a queued job.
        /// </summary>
        private readonly int requestTimeout;

        /// <summary>
        /// Every argument is stored as given, with no validation, so null references are kept as
        /// they are.
        /// </summary>
        public ConnectionSettings(ResourceProvider resourceProvider,DeviceConfig deviceConfig,CommandContext commandContext,DeviceReadValueMode readValueMode,DeviceEventDataMode eventDataMode,DeviceCommandResponseMode commandResponseMode,int requestTimeout,bool ignoreInvalidSchemaRequests) {
            this.resourceProvider=resourceProvider;
            this.deviceConfig=deviceConfig;
            this.commandContext=commandContext;
            this.readValueMode=readValueMode;
            this.eventDataMode=eventDataMode;
            this.commandResponseMode=commandResponseMode;
            this.requestTimeout=requestTimeout;
            this.ignoreInvalidSchemaRequests=ignoreInvalidSchemaRequests;
        }
    }
    #endregion

    #region                     -NodeMapping
    internal sealed partial class NodeMapping
    {
        private readonly ReportDefinition report;
        private readonly CommandBinding binding;
        /// <summary>
        /// The caller's list is assigned by reference, so later changes to that list are visible
        /// through this mapping.
        /// </summary>
        private readonly List<ICodabixNode> nodes;
        /// <summary>
        /// The counter is not set by the constructor, so it starts at 0.
        /// </summary>
        private int useCount;

        public NodeMapping(ReportDefinition report,CommandBinding binding,List<ICodabixNode> nodes) {
            this.report=report;
            this.binding=binding;
            this.nodes=nodes;
        }
    }
    #endregion

    #region                     -CallbackState
    private sealed partial class CallbackState
    {
        private BaseRequest request;
        private Action<Exception,byte[]> onCompleted;
        /// <summary>
        /// The data part is nullable, so a name can be pending without any data.
        /// </summary>
        private (string name,ReadOnlyMemory<byte>? data) pendingData;
        private Action<Exception> onFailed;
    }
    #endregion

    #region                     -NodeDescriptor
    private sealed partial class NodeDescriptor
    {
        /// <summary>
        /// Child descriptors of the same type, which lets one descriptor be the root of a tree.
        /// </summary>
        private List<NodeDescriptor> children;
        private string name;
        private string path;
        private string description;
        private CodabixNodeType nodeType;
        private CodabixType valueType;
        private string unit;
    }
    #endregion
    #endregion
}
