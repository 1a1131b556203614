using System;
using System.Security.Cryptography.X509Certificates;

using Lorvirix;

using Beltanix;
using Beltanix.EntityModel;
using Beltanix.EntityModel.Modules.Device;
using Beltanix.OpcUa.ClientDevicePlugin;

#region Entities

[BeltanixEntityResources(typeof(Beltanix.PluginResources.Strings.Settings))]
sealed class OpcClientChannelSettings : BeltanixDeviceChannelSettings
{
    [BeltanixEntity(Order = 10)]
    public ApplicationSettings Application { get { return this.GetValue<ApplicationSettings>(); } }

    [BeltanixEntity(Order = 20)]
    public SecuritySettings Security { get { return this.GetValue<SecuritySettings>(); } }

    [BeltanixEntity(Order = 30)]
    public SessionSettings Session { get { return this.GetValue<SessionSettings>(); } }

    [BeltanixEntity(Order = 40)]
    public TransportSettings Transport { get { return this.GetValue<TransportSettings>(); } }

    [BeltanixEntity(Order = 45)]
    public ClassicChannelSettings Classic { get { return this.GetValue<ClassicChannelSettings>(); } }

    [BeltanixEntity(Order = 50, DefaultValue = 25000)]
    public int MaxBrowsedNodes { get { return this.GetValue<int>(); } set { SetValue(value); } }

    [BeltanixEntity(Order = 52, DefaultValue = false)]
    public bool DeleteOldNodesAfterBrowse { get { return this.GetValue<bool>(); } set { SetValue(value); } }

    [BeltanixEntity(Order = 53, DefaultValue = false)]
    public bool BrowseArrayElementChildNodes { get { return this.GetValue<bool>(); } set { SetValue(value); } }

    [BeltanixEntity(Order = 55, DefaultValue = 0)]
    public int MaxMonitoredItemsPerSubscription { get { return this.GetValue<int>(); } set { SetValue(value); } }

    [BeltanixEntity(Order = 57, DefaultValue = 100)]
    public int SubscriptionPublishingInterval { get { return this.GetValue<int>(); } set { SetValue(value); } }

    [BeltanixEntity(Order = 60, DefaultValue = false)]
    public bool IsSimulation { get { return this.GetValue<bool>(); } set { SetValue(value); } }
}

[BeltanixEntity(Name = "Application", KeyType = BeltanixEntityKeyType.Current)]
[BeltanixEntityResources(typeof(Beltanix.PluginResources.Strings.Settings), Name = "Settings_Application")]
sealed class ApplicationSettings : BeltanixEntityObject
{
    private bool _returnApplicationCertificatePassword;
    private bool _returnLoginCertificatePassword;

    [BeltanixEntity(Order = 10, DefaultValue = "Beltanix")]
    public string ApplicationName
    {
        get { return this.GetValue<string>(); }
        set { this.SetValue(value); }
    }

    [BeltanixEntity(Order = 20)]
    [BeltanixEntityValueType(typeof(BeltanixEntityPasswordBlobValueTypeProvider))]
    public BeltanixBlob ApplicationCertificate
    {
        get
        {
            BeltanixBlob value = this.GetValue<BeltanixBlob>();
            if(_returnApplicationCertificatePassword == true)
            {
                try
                {
                    if(value?.Count > 0)
                    {
                        var decryptedData = Beltanix.Security.BeltanixPasswordSecurity.Instance.DecryptPassword(value.Memory.Span, false);
                        value = new BeltanixBlob(decryptedData.ToArray(), value.MediaType, value.FileName);
                    }
                    else { return value; }
                }
                catch(Exception ex) when(ex.CanCatch()) { value = new BeltanixBlob(); }
            }
            return value;
        }
        set
        {
            var encryptedData = Beltanix.Security.BeltanixPasswordSecurity.Instance.EncryptPassword(value.Memory.Span, false);
            var encryptedBlob = new BeltanixBlob(encryptedData, value.MediaType, value.FileName);
            SetValue(encryptedBlob);
        }
    }

    [BeltanixEntity(Order = 30, DefaultValue = "opc.tcp://localhost:4840")]
    public string ServerAddress
    {
        get { return this.GetValue<string>(); }
        set { this.SetValue(value); }
    }

    [BeltanixEntity(Order = 40, DefaultValue = OpcClientDeviceChannelLoginType.Anonymous)]
    public OpcClientDeviceChannelLoginType LoginType { get { return this.GetValue(OpcClientDeviceChannelLoginType.Anonymous); } set { SetValue(value); } }

    [BeltanixEntity(Order = 50)]
    public string LoginName { get { return this.GetValue<string>(); } set { SetValue(value); } }

    [BeltanixEntity(Order = 60)]
    [BeltanixEntityValueType(typeof(BeltanixEntityPasswordValueTypeProvider))]
    public string LoginPassword
    {
        get { return this.GetValue<string>(); }
        set { this.SetValue(value); }
    }

    [BeltanixEntity(Order = 70)]
    [BeltanixEntityValueType(typeof(BeltanixEntityPasswordBlobValueTypeProvider))]
    public X509Certificate2 LoginCertificate
    {
        get
        {
            BeltanixBlob value = this.GetValue<BeltanixBlob>();
            if (!(value?.Count > 0)) { throw new InvalidOperationException(BeltanixEntityResources.Instance.ErrorCertificateMissing); }
            byte[] bytes;
            if (_returnLoginCertificatePassword == true) 
            { 
                var decryptedData = Beltanix.Security.BeltanixPasswordSecurity.Instance.DecryptPassword(value.Memory.Span, false);
                bytes = decryptedData.ToArray(); 
            }
            else { bytes = value.ToArray(); }
            return new X509Certificate2(bytes, string.Empty, X509KeyStorageFlags.EphemeralKeySet | X509KeyStorageFlags.Exportable);
        }
    }

    [BeltanixEntity(Order = 75)]
    public string[] Locales
    {
        get => this.GetValue<string[]>();
        set => SetValue(value);
    }

    [BeltanixEntity(Order = 80, DefaultValue = OpcClientDeviceChannelSubscriptionType.OpcSubscription)]
    public OpcClientDeviceChannelSubscriptionType SubscriptionType
    {
        get { return this.GetValue(OpcClientDeviceChannelSubscriptionType.OpcSubscription); }
        set { SetValue(value); }
    }

    [BeltanixEntity(Order = 90, DefaultValue = false)]
    public bool UseCustomDataTypes { get { return this.GetValue<bool>(); } set { SetValue(value); } }

    protected override void LoadCore(BeltanixEntityLoadSettings settings)
    {
        base.LoadCore(settings);
        _returnApplicationCertificatePassword = (this.GetMember(nameof(ApplicationCertificate)) as BeltanixEntityValueMember)?.Binding?.Node?.Value?.ValueType == BeltanixTypes.PasswordBlob;
        _returnLoginCertificatePassword = (this.GetMember(nameof(LoginCertificate)) as BeltanixEntityValueMember)?.Binding?.Node?.Value?.ValueType == BeltanixTypes.PasswordBlob;
    }
}

#endregion
