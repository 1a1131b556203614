/*
 * Channel settings named SyncActions that choose what happens to a file before and after a sync,
 * each with a target path for moving the file.
 */
using Codabix.CsvExchangePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;

[CodabixEntity(Name = "SyncActions", KeyType = CodabixEntityKeyType.Generated)]
[CodabixEntityResources(typeof(CsvLabels), Name = "SyncActions")]
internal sealed class FileSyncChannelSettings : CodabixDeviceChannelSettings
{
    /// <summary>
    /// The before and after actions default to Keep.
    /// </summary>
    [CodabixEntity(Order = 10, DefaultValue = FileSyncAction.Keep)]
    public FileSyncAction BeforeSync { get => GetValue(defaultValue: FileSyncAction.Keep); set => SetValue(value: value); }

    /// <summary>
    /// The move target paths declare an empty string as their default in the entity attributes.
    /// </summary>
    [CodabixEntity(Order = 20, DefaultValue = "")]
    public string? BeforeSyncMoveTo { get => GetValue<string?>(); set => SetValue(value: value); }

    [CodabixEntity(Order = 30, DefaultValue = FileSyncAction.Keep)]
    public FileSyncAction AfterSync { get => GetValue(defaultValue: FileSyncAction.Keep); set => SetValue(value: value); }

    [CodabixEntity(Order = 40, DefaultValue = "")]
    public string? AfterSyncMoveTo { get => GetValue<string?>(); set => SetValue(value: value); }
}
