/*
 * Transport limits for the OPC connection, stored as named entity values. For each property, the
 * getter's fallback equals its attribute DefaultValue, so an unset value reads the same as the
 * declared default. No Order is given, and resources come from OpcConnectSettings under
 * "Settings_Transport". The setters store any int without a range check.
 */
#nullable enable

using System.Xml.Serialization;
using Codabix.EntityModel;
using Codabix.OpcUa.ClientDevicePlugin;

[CodabixEntity(Name = "Transport", KeyType = CodabixEntityKeyType.Resource)]
[CodabixEntityResources(typeof(OpcConnectSettings), Name = "Settings_Transport")]
internal sealed class TransportSettings : CodabixEntityObject
{
    /// <summary>
    /// Falls back to 600000 when no value is stored.
    /// </summary>
    [CodabixEntity(DefaultValue = 600000)]
    public int ChannelLifetime
    {
        get
        {
            return GetValue(nameof(ChannelLifetime), 600000);
        }
        set
        {
            SetValue(nameof(ChannelLifetime), value);
        }
    }
    
    /// <summary>
    /// MaxArrayLength, MaxBufferSize, MaxByteStringLength and MaxStringLength all fall back to
    /// 65535, which is 2^16 - 1.
    /// </summary>
    [CodabixEntity(DefaultValue = 65535)]
    public int MaxArrayLength
    {
        get
        {
            return GetValue(nameof(MaxArrayLength), 65535);
        }
        set
        {
            SetValue(nameof(MaxArrayLength), value);
        }
    }
    
    [CodabixEntity(DefaultValue = 65535)]
    public int MaxBufferSize
    {
        get
        {
            return GetValue(nameof(MaxBufferSize), 65535);
        }
        set
        {
            SetValue(nameof(MaxBufferSize), value);
        }
    }
    
    [CodabixEntity(DefaultValue = 65535)]
    public int MaxByteStringLength
    {
        get
        {
            return GetValue(nameof(MaxByteStringLength), 65535);
        }
        set
        {
            SetValue(nameof(MaxByteStringLength), value);
        }
    }
    
    /// <summary>
    /// Falls back to 4194304, which is 4 × 1024 × 1024, or 64 times the 65535-based limits rounded
    /// up.
    /// </summary>
    [CodabixEntity(DefaultValue = 4194304)]
    public int MaxMessageSize
    {
        get
        {
            return GetValue(nameof(MaxMessageSize), 4194304);
        }
        set
        {
            SetValue(nameof(MaxMessageSize), value);
        }
    }
    
    [CodabixEntity(DefaultValue = 65535)]
    public int MaxStringLength
    {
        get
        {
            return GetValue(nameof(MaxStringLength), 65535);
        }
        set
        {
            SetValue(nameof(MaxStringLength), value);
        }
    }
    
    /// <summary>
    /// Falls back to 60000, one tenth of the ChannelLifetime default.
    /// </summary>
    [CodabixEntity(DefaultValue = 60000)]
    public int OperationTimeout
    {
        get
        {
            return GetValue(nameof(OperationTimeout), 60000);
        }
        set
        {
            SetValue(nameof(OperationTimeout), value);
        }
    }
    
    /// <summary>
    /// Falls back to 3600000, six times the ChannelLifetime default.
    /// </summary>
    [CodabixEntity(DefaultValue = 3600000)]
    public int SecurityTokenLifetime
    {
        get
        {
            return GetValue(nameof(SecurityTokenLifetime), 3600000);
        }
        set
        {
            SetValue(nameof(SecurityTokenLifetime), value);
        }
    }
}
