/*
 * Registers the XML Exchange module, whose channels are stored under the "Documents" key. After
 * saving, it attaches a per-file node configuration, and on start it reports that it is running.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;

[CodabixExchange("XML Exchange")]
[CodabixEntity(Name = "XML Exchange")]
[CodabixEntityIdentifier("12D22599-A532-4211-8898-4CB6A93B0447")]
sealed class XmlExchangeModule : CodabixExchange<XmlExchangeChannel>
{
    [CodabixEntity(KeyType = CodabixEntityKeyType.Constant, Name = "Documents", DisplayName = "Documents", Description = "Defines the different documents associated with the XML Exchange.")]
    public override CodabixModuleChannelCollection<XmlExchangeChannel> Channels
    {
        get
        {
            return GetValue<CodabixModuleChannelCollection<XmlExchangeChannel>>("Documents", null);
        }
    }

    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        // The base save runs first so that the channels exist before the node configuration is
        // attached to them.
        base.SaveCore(settings);

        // NodeConfiguration kann erst gespeichert werden, wenn Channels selbst gespeichert sind.
        Channels.SetAttachedItemConfiguration(nameof(Channels), new[] { (CodabixNodePath)"CodabixRuntime/Configuration/ChannelIterate/$file.name$" });
    }

    protected override bool StartCore()
    {
        var result = base.StartCore();
        // Progress 100 is reported whatever the base start returned, and that result is passed
        // through unchanged.
        Status.Update(100, "XmlExchange is running.");
        return result;
    }
}
