/*
 * Exchange module that exposes its channels as a generated-key "Files" collection. On every save
 * it adds an attached item configuration for those channels, and once started it reports a running
 * status.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;

[CodabixExchange("CSV Exchange")]
[CodabixEntity(Name = "CSV Exchange")]
[CodabixEntityIdentifier("1491455a-6fb5-43ef-8559-af92a8c8bc84")]
internal sealed class CsvExchange : CodabixExchange<CsvExchangeChannel>
{
    [CodabixEntity(Name = "Files", Description = "Defines the different files associated with the CSV Exchange.", KeyType = CodabixEntityKeyType.Generated)]
    public override CodabixModuleChannelCollection<CsvExchangeChannel> Channels { get => GetValue<CodabixModuleChannelCollection<CsvExchangeChannel>>("Files")!; }

    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);

        // Runs after the base save and links the channel folder path to the channel file path in
        // the collection's attached item configuration.
        Channels.SetAttachedItemConfiguration(CsvExchangeChannel.MapPath_Folder, new CodabixNodePath[] { (CodabixNodePath)CsvExchangeChannel.MapPath_File });
    }

    protected override bool StartCore()
    {
        bool result = base.StartCore();

        // The status is set to 100 with the running message whatever the base start returned, and
        // that result is passed on unchanged.
        Status.Update(100, Resources.FileServer.Message_FileServerRunning);

        return result;
    }
}
