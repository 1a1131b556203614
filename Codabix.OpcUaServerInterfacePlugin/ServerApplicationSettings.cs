/*
 * Holds the singleton server application settings: name, certificate, transport, port, hostname
 * mode and node id separator, each stored through GetValue and SetValue by member name. The
 * certificate setter always encrypts the bytes before storing them. The getter decrypts only when
 * LoadCore has found that the bound node's value type is PasswordBlob. Until LoadCore runs, reads
 * return the stored bytes as they are.
 */
using System;
using Codabix.EntityModel;
using Codabix.OpcUa.ServerInterfacePlugin;
using Lorvirix;

[CodabixEntity(Name = "Application", KeyType = CodabixEntityKeyType.Singleton), CodabixEntityResources(typeof(ResourceStrings), Name = "Settings_Application")]
internal sealed class ServerApplicationSettings : CodabixEntityObject
{
    /// <summary>
    /// Set only in LoadCore. While it is false, the certificate getter skips decryption.
    /// </summary>
    bool _isPasswordBlob = false;

    [CodabixEntity(Order = 10, DefaultValue = "Codabix")]
    public string? ApplicationName { get => GetValue<string>(nameof(ApplicationName)); set => SetValue(nameof(ApplicationName), value); }

#pragma warning disable CS8603 // Possible null reference return.
    [CodabixEntity(Order = 20)]
    [CodabixEntityValueType(typeof(CodabixEntityPasswordBlobValueTypeProvider))]
    public Codabix.CodabixBlob ApplicationCertificate
    {
        get
        {
            var value = GetValue<Codabix.CodabixBlob>(nameof(ApplicationCertificate));

            if (_isPasswordBlob)
            {
                try
                {
                    // If the value was not set then we cannot decrypt.
                    if (value.Count == 0)
                    {
                        return value;
                    }

                    // return decrypted certificate.
                    var memory = value.Memory;
                    var decryptedPassword = Codabix.Security.CodabixPasswordSecurity.Instance.DecryptPassword(memory.Span, false);
                    // Only the bytes are replaced; the stored media type and file name are kept.
                    value = new Codabix.CodabixBlob(decryptedPassword.ToArray(), value.MediaType, value.FileName);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    // Any catchable decryption failure yields an empty blob instead of an
                    // exception, and the media type and file name are dropped.
                    value = new Codabix.CodabixBlob();
                }
            }

            return value;
        }
        set
        {
            // We use secure blob to store the private key.
            var memory = value.Memory;
            // This runs whatever the value of _isPasswordBlob, so the stored bytes are always the
            // encrypted form.
            var encryptedPassword = Codabix.Security.CodabixPasswordSecurity.Instance.EncryptPassword(memory.Span, false);
            var blob = new Codabix.CodabixBlob(encryptedPassword, value.MediaType, value.FileName);
            SetValue(nameof(ApplicationCertificate), blob);
        }
    }
#pragma warning restore CS8603 // Possible null reference return.

    [CodabixEntity(Order = 25, DefaultValue = Codabix.OpcUa.ServerInterfacePlugin.TransportProtocol.OpcUaTcp)]
    public Codabix.OpcUa.ServerInterfacePlugin.TransportProtocol TransportProtocol { get => GetValue(nameof(TransportProtocol), Codabix.OpcUa.ServerInterfacePlugin.TransportProtocol.OpcUaTcp); set => SetValue(nameof(TransportProtocol), value); }

    [CodabixEntity(Order = 30, DefaultValue = 4840)]
    public int Port { get => GetValue(nameof(Port), 4840); set { Lorvirix.Guard.DenyOutOfRange(value, nameof(value), 0, ushort.MaxValue); SetValue(nameof(Port), value); } }

    [CodabixEntity(Order = 40, DefaultValue = Codabix.OpcUa.ServerInterfacePlugin.HostnameMode.MachineName)]
    public Codabix.OpcUa.ServerInterfacePlugin.HostnameMode HostnameMode { get => GetValue(nameof(HostnameMode), Codabix.OpcUa.ServerInterfacePlugin.HostnameMode.MachineName); set => SetValue(nameof(HostnameMode), value); }

    [CodabixEntity(Order = 50)]
    public string? CustomHostName { get => GetValue<string>(nameof(CustomHostName)); set => SetValue(nameof(CustomHostName), value); }

    [CodabixEntity(Order = 60, DefaultValue = "/")]
    public string? NodeIdSeparator { get => GetValue<string>(nameof(NodeIdSeparator)); set => SetValue(nameof(NodeIdSeparator), value); }

    protected override void LoadCore(CodabixEntityLoadSettings settings)
    {
        base.LoadCore(settings);

        // Needed to distinguish.
        var member = GetMember(nameof(ApplicationCertificate));
        // Any missing link makes the flag false: not a value member, no binding, no node or no
        // value. Only an exact PasswordBlob type turns decryption on.
        _isPasswordBlob = (member as CodabixEntityValueMember)?.Binding?.Node?.Value?.ValueType == Codabix.CodabixTypes.PasswordBlob;
    }
}
