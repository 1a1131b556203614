/*
 * Defines the settings tree for an OPC UA client channel: sub-entities for application, security,
 * session, transport and classic settings, plus browse and subscription limits with defaults.
 * ApplicationSettings holds the server address, login data, locales and subscription type. It
 * stores certificates as encrypted blobs. LoadCore checks whether each stored certificate node has
 * the PasswordBlob value type, and the certificate getters decrypt only when that check succeeded.
 * LoadCore must therefore run before the certificates are read; until then, both flags are false
 * and the stored bytes are returned unchanged.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Lorvirix;

using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.OpcUa.ClientDevicePlugin;

#region Entities

[CodabixEntityResources(typeof(Codabix.PluginResources.Strings.Settings))]
sealed class OpcClientChannelSettings : CodabixDeviceChannelSettings
{
    [CodabixEntity(Order = 10)]
    public ApplicationSettings Application { get { return this.GetValue<ApplicationSettings>(); } }

    [CodabixEntity(Order = 20)]
    public SecuritySettings Security { get { return this.GetValue<SecuritySettings>(); } }

    [CodabixEntity(Order = 30)]
    public SessionSettings Session { get { return this.GetValue<SessionSettings>(); } }

    [CodabixEntity(Order = 40)]
    public TransportSettings Transport { get { return this.GetValue<TransportSettings>(); } }

    [CodabixEntity(Order = 45)]
    public ClassicChannelSettings Classic { get { return this.GetValue<ClassicChannelSettings>(); } }

    [CodabixEntity(Order = 50, DefaultValue = 25000)]
    public int MaxBrowsedNodes { get { return this.GetValue<int>(); } set { SetValue(nameof(MaxBrowsedNodes), value); } }

    [CodabixEntity(Order = 52, DefaultValue = false)]
    public bool DeleteOldNodesAfterBrowse { get { return this.GetValue<bool>(); } set { SetValue(nameof(DeleteOldNodesAfterBrowse), value); } }

    [CodabixEntity(Order = 53, DefaultValue = false)]
    public bool BrowseArrayElementChildNodes { get { return this.GetValue<bool>(); } set { SetValue(nameof(BrowseArrayElementChildNodes), value); } }

    [CodabixEntity(Order = 55, DefaultValue = 0)]
    public int MaxMonitoredItemsPerSubscription { get { return this.GetValue<int>(); } set { SetValue(nameof(MaxMonitoredItemsPerSubscription), value); } }

    [CodabixEntity(Order = 57, DefaultValue = 100)]
    public int SubscriptionPublishingInterval { get { return this.GetValue<int>(); } set { SetValue(nameof(SubscriptionPublishingInterval), value); } }

    [CodabixEntity(Order = 60, DefaultValue = false)]
    public bool IsSimulation { get { return this.GetValue<bool>(); } set { SetValue(nameof(IsSimulation), value); } }
}

[CodabixEntity(Name = "Application", KeyType = CodabixEntityKeyType.Current)]
[CodabixEntityResources(typeof(Codabix.PluginResources.Strings.Settings), Name = "Settings_Application")]
sealed class ApplicationSettings : CodabixEntityObject
{
    /// <summary>
    /// Set only in LoadCore; they choose between decrypting the stored blob and returning it as
    /// stored.
    /// </summary>
    private bool _returnApplicationCertificatePassword;
    private bool _returnLoginCertificatePassword;

    [CodabixEntity(Order = 10, DefaultValue = "Codabix")]
    public string ApplicationName
    {
        get { return this.GetValue<string>(); }
        set { this.SetValue(nameof(ApplicationName), value); }
    }

    [CodabixEntity(Order = 20)]
    [CodabixEntityValueType(typeof(CodabixEntityPasswordBlobValueTypeProvider))]
    public CodabixBlob ApplicationCertificate
    {
        get
        {
            CodabixBlob value = this.GetValue<CodabixBlob>();
            // Decryption happens only when the stored node is a PasswordBlob; an empty or null
            // blob is returned as is.
            if(_returnApplicationCertificatePassword == true)
            {
                try
                {
                    if(value?.Count > 0)
                    {
                        var decryptedData = Codabix.Security.CodabixPasswordSecurity.Instance.DecryptPassword(value.Memory.Span, false);
                        // The decrypted blob keeps the stored media type and file name.
                        value = new CodabixBlob(decryptedData.ToArray(), value.MediaType, value.FileName);
                    }
                    else { return value; }
                }
                catch(Exception ex) when(ex.CanCatch()) { value = new CodabixBlob(); }
            }
            return value;
        }
        // The setter always encrypts, regardless of the flag, so values written here read back
        // decrypted once LoadCore has seen the PasswordBlob type.
        set
        {
            var encryptedData = Codabix.Security.CodabixPasswordSecurity.Instance.EncryptPassword(value.Memory.Span, false);
            var encryptedBlob = new CodabixBlob(encryptedData, value.MediaType, value.FileName);
            SetValue(nameof(ApplicationCertificate), encryptedBlob);
        }
    }

    [CodabixEntity(Order = 30, DefaultValue = "opc.tcp://localhost:4840")]
    public string ServerAddress
    {
        get { return this.GetValue<string>(); }
        set { this.SetValue(nameof(ServerAddress), value); }
    }

    [CodabixEntity(Order = 40, DefaultValue = OpcClientDeviceChannelLoginType.Anonymous)]
    public OpcClientDeviceChannelLoginType LoginType { get { return this.GetValue(nameof(LoginType), OpcClientDeviceChannelLoginType.Anonymous); } set { SetValue(nameof(LoginType), value); } }

    [CodabixEntity(Order = 50)]
    public string LoginName { get { return this.GetValue<string>(); } set { SetValue(nameof(LoginName), value); } }

    [CodabixEntity(Order = 60)]
    [CodabixEntityValueType(typeof(CodabixEntityPasswordValueTypeProvider))]
    public string LoginPassword
    {
        get { return this.GetValue<string>(); }
        set { this.SetValue(nameof(LoginPassword), value); }
    }

    [CodabixEntity(Order = 70)]
    [CodabixEntityValueType(typeof(CodabixEntityPasswordBlobValueTypeProvider))]
    public X509Certificate2 LoginCertificate
    {
        get
        {
            CodabixBlob value = this.GetValue<CodabixBlob>();
            // A null or empty blob throws InvalidOperationException before any parsing.
            if (!(value?.Count > 0)) { throw new InvalidOperationException(CodabixEntityResources.Instance.ErrorCertificateMissing); }
            byte[] bytes;
            // Unlike ApplicationCertificate, a decryption failure here is not caught and
            // propagates to the caller.
            if (_returnLoginCertificatePassword == true) 
            { 
                var decryptedData = Codabix.Security.CodabixPasswordSecurity.Instance.DecryptPassword(value.Memory.Span, false);
                bytes = decryptedData.ToArray(); 
            }
            else { bytes = value.ToArray(); }
            // Each read builds a new certificate from the bytes with an empty password;
            // EphemeralKeySet keeps the private key in memory without persisting it, and
            // Exportable allows the key to be exported.
            return new X509Certificate2(bytes, string.Empty, X509KeyStorageFlags.EphemeralKeySet | X509KeyStorageFlags.Exportable);
        }
    }

    [CodabixEntity(Order = 75)]
    public string[] Locales
    {
        get => this.GetValue<string[]>();
        set => SetValue(nameof(Locales), value);
    }

    [CodabixEntity(Order = 80, DefaultValue = OpcClientDeviceChannelSubscriptionType.OpcSubscription)]
    public OpcClientDeviceChannelSubscriptionType SubscriptionType
    {
        // Falls back to OpcSubscription when no value is stored.
        get { return this.GetValue(nameof(SubscriptionType), OpcClientDeviceChannelSubscriptionType.OpcSubscription); }
        set { SetValue(nameof(SubscriptionType), value); }
    }

    [CodabixEntity(Order = 90, DefaultValue = false)]
    public bool UseCustomDataTypes { get { return this.GetValue<bool>(); } set { SetValue(nameof(UseCustomDataTypes), value); } }

    /// <summary>
    /// Runs the base load first so that members are bound before their nodes are inspected.
    /// </summary>
    protected override void LoadCore(CodabixEntityLoadSettings settings)
    {
        base.LoadCore(settings);
        // A null member, binding, node or value anywhere in the chain makes the comparison false,
        // so the getter returns the stored bytes without decrypting.
        _returnApplicationCertificatePassword = (this.GetMember(nameof(ApplicationCertificate)) as CodabixEntityValueMember)?.Binding?.Node?.Value?.ValueType == CodabixTypes.PasswordBlob;
        _returnLoginCertificatePassword = (this.GetMember(nameof(LoginCertificate)) as CodabixEntityValueMember)?.Binding?.Node?.Value?.ValueType == CodabixTypes.PasswordBlob;
    }
}

#endregion
