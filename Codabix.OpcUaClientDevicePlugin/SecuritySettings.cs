/*
 * Security options for the OPC connection, stored as named entity values through GetValue and
 * SetValue. Each getter supplies its own fallback when no value is stored, and each setter writes
 * the value under the same name. The Order values set the display sequence from 10 to 60, and
 * resources come from OpcConnectSettings under "Settings_Security".
 */
#nullable enable

using System.Xml.Serialization;
using Codabix.EntityModel;
using Codabix.OpcUa.ClientDevicePlugin;

[CodabixEntity(Name = "Security", KeyType = CodabixEntityKeyType.Resource)]
[CodabixEntityResources(typeof(OpcConnectSettings), Name = "Settings_Security")]
internal sealed class SecuritySettings : CodabixEntityObject
{
    /// <summary>
    /// Untrusted certificates are auto-accepted unless this is set to false; the attribute default
    /// and the getter fallback are both true.
    /// </summary>
    [CodabixEntity(Order = 10, DefaultValue = true)]
    public bool AutoAcceptUntrustedCertificates
    {
        get
        {
            return GetValue(nameof(AutoAcceptUntrustedCertificates), true);
        }
        set
        {
            SetValue(nameof(AutoAcceptUntrustedCertificates), value);
        }
    }

    /// <summary>
    /// Both the attribute and the getter fall back to None.
    /// </summary>
    [CodabixEntity(
        Order = 20,
        DefaultValue = OpcClientDeviceChannelPolicyAlgorithm.None
    )]
    public OpcClientDeviceChannelPolicyAlgorithm PolicyAlgorithm
    {
        get
        {
            return GetValue(nameof(PolicyAlgorithm), OpcClientDeviceChannelPolicyAlgorithm.None);
        }
        set
        {
            SetValue(nameof(PolicyAlgorithm), value);
        }
    }

    /// <summary>
    /// This property has no attribute DefaultValue; the getter returns 0 when nothing is stored.
    /// </summary>
    [CodabixEntity(Order = 30)]
    public int PolicyLevel
    {
        get
        {
            return GetValue(nameof(PolicyLevel), 0);
        }
        set
        {
            SetValue(nameof(PolicyLevel), value);
        }
    }

    /// <summary>
    /// Both the attribute and the getter fall back to None, matching PolicyAlgorithm.
    /// </summary>
    [CodabixEntity(
        Order = 40,
        DefaultValue = OpcClientDeviceChannelPolicyMode.None
    )]
    public OpcClientDeviceChannelPolicyMode PolicyMode
    {
        get
        {
            return GetValue(nameof(PolicyMode), OpcClientDeviceChannelPolicyMode.None);
        }
        set
        {
            SetValue(nameof(PolicyMode), value);
        }
    }

    /// <summary>
    /// Domain checks are off unless enabled; the attribute and getter fallbacks are both false.
    /// </summary>
    [CodabixEntity(Order = 50, DefaultValue = false)]
    public bool UseDomainChecks
    {
        get
        {
            return GetValue(nameof(UseDomainChecks), false);
        }
        set
        {
            SetValue(nameof(UseDomainChecks), value);
        }
    }

    [CodabixEntity(Order = 60, DefaultValue = true)]
    public bool UseSecureEndpoint
    {
        get
        {
            return GetValue(nameof(UseSecureEndpoint), false);
        }
        set
        {
            SetValue(nameof(UseSecureEndpoint), value);
        }
    }
}
