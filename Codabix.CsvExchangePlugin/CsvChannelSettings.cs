/*
 * Holds a CSV exchange channel's configuration as entity values, each property reading and writing
 * its stored value under its own property name. The Order attributes fix their sequence from 10 to
 * 100, and DefaultValue gives the initial setting. The channel reads all of these once, under a
 * write lock, when it starts, so edits take effect on the next start.
 */
using Codabix.CsvExchangePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;

[CodabixEntityResources(typeof(CsvMessages))]
internal sealed class CsvChannelSettings : CodabixDeviceChannelSettings
{
    [CodabixEntity(Order = 10, DefaultValue = "%CodabixProjectDir%/userdata/SampleFile01.csv")]
    public string FilePath
    {
        get => this.GetValue<string>(nameof(FilePath));
        set => this.SetValue<string>(nameof(FilePath), value);
    }

    [CodabixEntity(Order = 20, DefaultValue = false)]
    public bool HasHeader
    {
        get => this.GetValue<bool>(nameof(HasHeader));
        set => this.SetValue<bool>(nameof(HasHeader), value);
    }

    /// <summary>
    /// Must be exactly one character: StartCore rejects null, empty or longer values such as ";;"
    /// before any file is touched.
    /// </summary>
    [CodabixEntity(Order = 30, DefaultValue = ";")]
    public string ColumnSeparator
    {
        get => this.GetValue<string>(nameof(ColumnSeparator));
        set => this.SetValue<string>(nameof(ColumnSeparator), value);
    }

    [CodabixEntity(Order = 40, DefaultValue = FileSyncMode.SystemToFile)]
    public FileSyncMode SyncMode
    {
        // Unlike most getters here, this one and StorageType pass a second argument to GetValue
        // equal to the attribute default.
        get => this.GetValue(nameof(SyncMode), FileSyncMode.SystemToFile);
        set => this.SetValue<FileSyncMode>(nameof(SyncMode), value);
    }

    /// <summary>
    /// Passed as-is to whichever storage object StartCore builds, local, SFTP or SCP alike.
    /// </summary>
    [CodabixEntity(Order = 50, DefaultValue = 2000)]
    public int SyncInterval
    {
        get => this.GetValue<int>(nameof(SyncInterval));
        set => this.SetValue<int>(nameof(SyncInterval), value);
    }

    [CodabixEntity(Order = 60, DefaultValue = FileStorageType.Local)]
    public FileStorageType StorageType
    {
        get => this.GetValue(nameof(StorageType), FileStorageType.Local);
        set => this.SetValue<FileStorageType>(nameof(StorageType), value);
    }

    /// <summary>
    /// Server, Username and Password are read only for the SFTP and SCP storage types; local
    /// storage ignores them.
    /// </summary>
    [CodabixEntity(Order = 70, DefaultValue = "")]
    public string Server
    {
        get => this.GetValue<string>(nameof(Server));
        set => this.SetValue<string>(nameof(Server), value);
    }

    [CodabixEntity(Order = 80, DefaultValue = "")]
    public string Username
    {
        get => this.GetValue<string>(nameof(Username));
        set => this.SetValue<string>(nameof(Username), value);
    }

    [CodabixEntity(Order = 90, DefaultValue = "")]
    [CodabixEntityValueType(typeof(CodabixEntityPasswordValueTypeProvider))]
    public string Password
    {
        get => this.GetValue<string>(nameof(Password));
        set => this.SetValue<string>(nameof(Password), value);
    }

    /// <summary>
    /// Has no setter: the nested settings object is edited in place, and StartCore reads its before
    /// and after sync actions and move targets from it.
    /// </summary>
    [CodabixEntity(Order = 100)]
    public FileSyncChannelSettings SyncActions => this.GetValue<FileSyncChannelSettings>(nameof(SyncActions));
}
