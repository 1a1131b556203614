/*
 * Defines the persisted "Security" entity of the MQTT client device as four boolean TLS and
 * certificate options. Each option defaults to false, and the Order values set their order.
 */
using Codabix.EntityModel;

[CodabixEntity(Name = "Security", KeyType = CodabixEntityKeyType.Key), CodabixEntityResources(typeof(CodabixMqttClientDeviceResources))]
internal sealed class SecuritySettings : CodabixEntityObject
{
    /// <summary>
    /// The getter's fallback false matches the declared DefaultValue, so an unset value reads as
    /// false.
    /// </summary>
    [CodabixEntity(Order = 5, DefaultValue = false)]
    public bool UseTls { get => this.GetValue(StringLookup.GetString(1486696857), false); set => this.SetValue(StringLookup.GetString(1486696857), value); }
    [CodabixEntity(Order = 10, DefaultValue = false)]
    public bool AutoAcceptUntrustedCertificates { get => this.GetValue(StringLookup.GetString(1486696874), false); set => this.SetValue(StringLookup.GetString(1486696874), value); }
    [CodabixEntity(Order = 20, DefaultValue = false)]
    public bool IgnoreCertificateChainErrors { get => this.GetValue(StringLookup.GetString(1486696900), false); set => this.SetValue(StringLookup.GetString(1486696900), value); }
    [CodabixEntity(Order = 30, DefaultValue = false)]
    public bool IgnoreCertificateRevocationErrors { get => this.GetValue(StringLookup.GetString(1486696931), false); set => this.SetValue(StringLookup.GetString(1486696931), value); }
}
