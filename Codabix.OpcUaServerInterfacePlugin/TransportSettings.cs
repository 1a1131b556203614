/*
 * Two settings entities: TransportSettings holds transport limits and lifetimes, and
 * DiagnosticsSettings holds the server diagnostics switch and the logging filters. Every property
 * is stored under its own name, and each getter fallback repeats the attribute default, so both
 * must be changed together. DiagnosticsFlags keeps one private flag per logging property.
 */
using System;
using System.Diagnostics;
using Codabix.EntityModel;

#pragma warning disable 8618

[CodabixEntity(Name = "Transport", KeyType = CodabixEntityKeyType.Id)]
[CodabixEntityResources(typeof(ResourceStrings), Name = "Settings_Transport")]
sealed class TransportSettings : Codabix.EntityModel.CodabixEntityObject
{
    /// <summary>
    /// 600000 is ten times the OperationTimeout default of 60000.
    /// </summary>
    [CodabixEntity(DefaultValue = 600000)]
    public int ChannelLifetime
    {
        get
        {
            return GetValue<int>("ChannelLifetime", 600000);
        }
        set
        {
            SetValue<int>("ChannelLifetime", value);
        }
    }

    /// <summary>
    /// 65535 is 2^16 − 1, the largest unsigned 16-bit value; the buffer, byte string and string
    /// limits share this default.
    /// </summary>
    [CodabixEntity(DefaultValue = 65535)]
    public int MaxArrayLength
    {
        get
        {
            return GetValue<int>("MaxArrayLength", 65535);
        }
        set
        {
            SetValue<int>("MaxArrayLength", value);
        }
    }

    /// <summary>
    /// Same 65535 default as MaxArrayLength; to change it, edit both the attribute and the getter
    /// fallback.
    /// </summary>
    [CodabixEntity(DefaultValue = 65535)]
    public int MaxBufferSize
    {
        get
        {
            return GetValue<int>("MaxBufferSize", 65535);
        }
        set
        {
            SetValue<int>("MaxBufferSize", value);
        }
    }

    [CodabixEntity(DefaultValue = 65535)]
    public int MaxByteStringLength
    {
        get
        {
            return GetValue<int>("MaxByteStringLength", 65535);
        }
        set
        {
            SetValue<int>("MaxByteStringLength", value);
        }
    }

    /// <summary>
    /// 4194304 is 4 × 1048576, that is 2^22, and far above the 65535 buffer and string limits.
    /// </summary>
    [CodabixEntity(DefaultValue = 4194304)]
    public int MaxMessageSize
    {
        get
        {
            return GetValue<int>("MaxMessageSize", 4194304);
        }
        set
        {
            SetValue<int>("MaxMessageSize", value);
        }
    }

    [CodabixEntity(DefaultValue = 100)]
    public int MaxMessageQueueSize
    {
        get
        {
            return GetValue<int>("MaxMessageQueueSize", 100);
        }
        set
        {
            SetValue<int>("MaxMessageQueueSize", value);
        }
    }

    /// <summary>
    /// 1000 is ten times the MaxMessageQueueSize default of 100.
    /// </summary>
    [CodabixEntity(DefaultValue = 1000)]
    public int MaxNotificationsPerPublish
    {
        get
        {
            return GetValue<int>("MaxNotificationsPerPublish", 1000);
        }
        set
        {
            SetValue<int>("MaxNotificationsPerPublish", value);
        }
    }

    [CodabixEntity(DefaultValue = 65535)]
    public int MaxStringLength
    {
        get
        {
            return GetValue<int>("MaxStringLength", 65535);
        }
        set
        {
            SetValue<int>("MaxStringLength", value);
        }
    }

    /// <summary>
    /// 60000 is the base the other two timings are multiples of: ChannelLifetime is 10 of these and
    /// SecurityTokenLifetime 60.
    /// </summary>
    [CodabixEntity(DefaultValue = 60000)]
    public int OperationTimeout
    {
        get
        {
            return GetValue<int>("OperationTimeout", 60000);
        }
        set
        {
            SetValue<int>("OperationTimeout", value);
        }
    }

    /// <summary>
    /// 3600000 equals the channel's MaxSessionTimeout default and is six times ChannelLifetime's
    /// 600000.
    /// </summary>
    [CodabixEntity(DefaultValue = 3600000)]
    public int SecurityTokenLifetime
    {
        get
        {
            return GetValue<int>("SecurityTokenLifetime", 3600000);
        }
        set
        {
            SetValue<int>("SecurityTokenLifetime", value);
        }
    }
}

[CodabixEntity(Name = "Diagnostics", KeyType = CodabixEntityKeyType.Id)]
[CodabixEntityResources(typeof(ResourceStrings), Name = "Settings_Diagnostics")]
sealed partial class DiagnosticsSettings : Codabix.EntityModel.CodabixEntityObject
{
    /// <summary>
    /// Defaults to false; it comes first by Order and has no counterpart among the flags in
    /// DiagnosticsFlags.
    /// </summary>
    [CodabixEntity(Order = 0, DefaultValue = false)]
    public Boolean ServerDiagnosticsEnabled
    {
        get
        {
            return GetValue<Boolean>("ServerDiagnosticsEnabled", false);
        }
        set
        {
            SetValue<Boolean>("ServerDiagnosticsEnabled", value);
        }
    }

    /// <summary>
    /// Off by default, while the session, subscription and monitored item filters below default to
    /// true; a fresh entity thus has LoggingEnabled false yet LogSessionEvents true.
    /// </summary>
    [CodabixEntity(Order = 5, DefaultValue = false)]
    public Boolean LoggingEnabled
    {
        get
        {
            return GetValue<Boolean>("LoggingEnabled", false);
        }
        set
        {
            SetValue<Boolean>("LoggingEnabled", value);
        }
    }

    [CodabixEntity(Order = 10, DefaultValue = true)]
    public Boolean LogSessionEvents
    {
        get
        {
            return GetValue<Boolean>("LogSessionEvents", true);
        }
        set
        {
            SetValue<Boolean>("LogSessionEvents", value);
        }
    }

    [CodabixEntity(Order = 20, DefaultValue = true)]
    public Boolean LogSubscriptionEvents
    {
        get
        {
            return GetValue<Boolean>("LogSubscriptionEvents", true);
        }
        set
        {
            SetValue<Boolean>("LogSubscriptionEvents", value);
        }
    }

    [CodabixEntity(Order = 30, DefaultValue = true)]
    public Boolean LogMonitoredItemEvents
    {
        get
        {
            return GetValue<Boolean>("LogMonitoredItemEvents", true);
        }
        set
        {
            SetValue<Boolean>("LogMonitoredItemEvents", value);
        }
    }

    /// <summary>
    /// From here on the filters default to false: read/write events, node manager trace and address
    /// space changes.
    /// </summary>
    [CodabixEntity(Order = 40, DefaultValue = false)]
    public Boolean LogReadWriteEvents
    {
        get
        {
            return GetValue<Boolean>("LogReadWriteEvents", false);
        }
        set
        {
            SetValue<Boolean>("LogReadWriteEvents", value);
        }
    }

    [CodabixEntity(Order = 50, DefaultValue = false)]
    public Boolean LogNodeManagerTrace
    {
        get
        {
            return GetValue<Boolean>("LogNodeManagerTrace", false);
        }
        set
        {
            SetValue<Boolean>("LogNodeManagerTrace", value);
        }
    }

    /// <summary>
    /// Last by Order at 60; its counterpart in DiagnosticsFlags is logAddressSpaceChanges.
    /// </summary>
    [CodabixEntity(Order = 60, DefaultValue = false)]
    public Boolean LogAddressSpaceChanges
    {
        get
        {
            return GetValue<Boolean>("LogAddressSpaceChanges", false);
        }
        set
        {
            SetValue<Boolean>("LogAddressSpaceChanges", value);
        }
    }


    public partial struct DiagnosticsFlags
    {
        /// <summary>
        /// Seven private flags, one for each logging property of DiagnosticsSettings from
        /// LoggingEnabled on; ServerChannelRuntime keeps a value of this struct in its diag field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool loggingEnabled;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool logSessionEvents;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool logSubscriptionEvents;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool logMonitoredItemEvents;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool logReadWriteEvents;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool logNodeManagerTrace;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool logAddressSpaceChanges;
    }
}
