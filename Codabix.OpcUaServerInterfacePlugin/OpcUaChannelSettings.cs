/*
 * Channel configuration entity that groups the application, security, transport and diagnostics
 * sub-entities with the two session timeout bounds, each stored under its property name and listed
 * by its Order value. The four sub-entities are read-only references; only the two timeouts can be
 * written.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Interface;

#pragma warning disable 8618

[CodabixEntityResources(typeof(ResourceStrings))]
sealed class OpcUaChannelSettings : CodabixInterfaceChannelSettings
{
    [CodabixEntity(Order = 10)]
    public ServerApplicationSettings Application
    {
        get
        {
            return GetValue<ServerApplicationSettings>("Application");
        }
    }

    [CodabixEntity(Order = 20)]
    public SecuritySettings Security
    {
        get
        {
            return GetValue<SecuritySettings>("Security");
        }
    }

    [CodabixEntity(Order = 40)]
    public TransportSettings Transport
    {
        get
        {
            return GetValue<TransportSettings>("Transport");
        }
    }

    [CodabixEntity(Order = 50)]
    public DiagnosticsSettings Diagnostics
    {
        get
        {
            return GetValue<DiagnosticsSettings>("Diagnostics");
        }
    }

    /// <summary>
    /// The getter fallback repeats the attribute default, so a change to one needs the same change
    /// to the other.
    /// </summary>
    [CodabixEntity(Order = 60, DefaultValue = 10000)]
    public int MinSessionTimeout
    {
        get
        {
            return GetValue<int>("MinSessionTimeout", 10000);
        }
        set
        {
            SetValue<int>("MinSessionTimeout", value);
        }
    }

    /// <summary>
    /// Same default pairing as the minimum; 3600000 is 360 times the minimum's 10000.
    /// </summary>
    [CodabixEntity(Order = 70, DefaultValue = 3600000)]
    public int MaxSessionTimeout
    {
        get
        {
            return GetValue<int>("MaxSessionTimeout", 3600000);
        }
        set
        {
            SetValue<int>("MaxSessionTimeout", value);
        }
    }
}
