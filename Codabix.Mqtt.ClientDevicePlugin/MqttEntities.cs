/*
 * Defines two settings entities, one for transport and one for application, each keyed by a Guid.
 * Each property reads and writes through GetValue and SetValue under a key from Constants. Each
 * getter passes a fallback value along with the key. Attributes give each property a display order
 * and, for most, a declared default. The password property is the only one that transforms its
 * value: it encrypts on write and decrypts on read.
 */
using Codabix.EntityModel;
using Codabix.Mqtt.ClientDevicePlugin;
using Codabix.UniversalProperties;

[CodabixEntity
(
    Name = "Transport",
    KeyType = CodabixEntityKeyType.Guid
)]
[CodabixEntityResources (typeof (CodabixResources.Strings.Transport))]
internal sealed class TransportEntity : CodabixEntityObject
{
    /// <summary>
    /// Order values sort the fields within their entity, so transport fields run 10, 20, 30 and
    /// application fields run 30 to 70.
    /// </summary>
    [CodabixEntity
    (
        Order = 10,
        DefaultValue = 30000
    )]
    public int ConnectTimeout
    {
        // Getter and setter share Constants.ConnectTimeoutKey, so a renamed key in Constants moves
        // both at once.
        get => GetValue (Constants.ConnectTimeoutKey, 60000);
        set => SetValue (Constants.ConnectTimeoutKey, value);
    }

    [CodabixEntity
    (
        Order = 20,
        DefaultValue = 15000
    )]
    public int KeepAlivePeriod
    {
        get => GetValue (Constants.KeepAlivePeriodKey, 15000);
        set => SetValue (Constants.KeepAlivePeriodKey, value);
    }

    [CodabixEntity
    (
        Order = 30,
        DefaultValue = ProtocolVersion.V311
    )]
    public ProtocolVersion ProtocolVersion
    {
        get => GetValue (Constants.ProtocolVersionKey, ProtocolVersion.V311);
        set => SetValue (Constants.ProtocolVersionKey, value);
    }
}

[CodabixEntity
(
    Name = "Application",
    KeyType = CodabixEntityKeyType.Guid
)]
[CodabixEntityResources (typeof (CodabixResources.Strings.Application))]
internal sealed partial class ApplicationEntity : CodabixEntityObject
{
    [CodabixEntity
    (
        Order = 30,
        DefaultValue = "mqtt.tcp://localhost:1883"
    )]
    public string? ServerAddress
    {
        // The getter passes null as its fallback, so callers must handle a missing address.
        get => GetValue <string?> (Constants.ServerAddressKey, null);
        set => SetValue (Constants.ServerAddressKey, value);
    }

    [CodabixEntity
    (
        Order = 35,
        DefaultValue = ""
    )]
    public string? ClientId
    {
        get => GetValue <string?> (Constants.ClientIdKey, null);
        set => SetValue (Constants.ClientIdKey, value);
    }

    [CodabixEntity
    (
        Order = 40,
        DefaultValue = LoginType.None
    )]
    public LoginType LoginType
    {
        get => GetValue (Constants.LoginTypeKey, LoginType.None);
        set => SetValue (Constants.LoginTypeKey, value);
    }

    /// <summary>
    /// No DefaultValue is declared here, unlike the neighbouring fields.
    /// </summary>
    [CodabixEntity
    (
        Order = 50
    )]
    public string? LoginName
    {
        get => GetValue <string?> (Constants.LoginNameKey, null);
        set => SetValue (Constants.LoginNameKey, value);
    }

    [CodabixEntity
    (
        Order = 60
    )]
    [CodabixEntityValueType (typeof (CodabixEntityPasswordValueTypeProvider))]
    public string? LoginPassword
    {
        // The stored value is ciphertext, so reading goes through TryDecryptPassword. If
        // decryption does not succeed, the getter returns an empty string instead of null or the
        // raw stored text.
        get => TryDecryptPassword (GetValue <string?> (Constants.LoginPasswordKey, null), out string? temp) ? temp : string.Empty;
        // The setter stores what EncryptPassword returns, never the text it was given, which keeps
        // it symmetric with the getter's decryption.
        set => SetValue (Constants.LoginPasswordKey, EncryptPassword (value));
    }

    [CodabixEntity
    (
        Order = 70,
        DefaultValue = QualityOfService.AtLeastOnce
    )]
    public QualityOfService SubscriptionQoS
    {
        get => GetValue (Constants.SubscriptionQoSKey, QualityOfService.AtMostOnce);
        set => SetValue (Constants.SubscriptionQoSKey, value);
    }
}
