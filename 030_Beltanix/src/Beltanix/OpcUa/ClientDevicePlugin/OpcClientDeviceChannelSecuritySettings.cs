#nullable enable

using System.Xml.Serialization;
using Beltanix.EntityModel;
using Beltanix.OpcUa.ClientDevicePlugin;

[BeltanixEntity(Name = "Security", KeyType = BeltanixEntityKeyType.Resource)]
[BeltanixEntityResources(typeof(OpcConnectSettings), Name = "Settings_Security")]
internal sealed class SecuritySettings : BeltanixEntityObject
{
    [BeltanixEntity(Order = 10, DefaultValue = true)]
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

    [BeltanixEntity(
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

    [BeltanixEntity(Order = 30)]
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

    [BeltanixEntity(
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

    [BeltanixEntity(Order = 50, DefaultValue = false)]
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

    [BeltanixEntity(Order = 60, DefaultValue = true)]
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
