/*
 * Device entity with a fixed identifier whose channels are AllenBradleyChannel instances. After
 * the base save it sets a pattern-based attached-item configuration on its channels. After start
 * it sets the status to 100 "Connected" whatever the base result was.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.Plugin;

[CodabixDevice("Allen-Bradley Device")]
[CodabixEntity(Name = "Allen-Bradley Device")]
[CodabixEntityIdentifier("30450A65-37C6-412C-95CA-6C34C8A32556")]
internal sealed class AllenBradleyDevice : CodabixDevice<AllenBradleyChannel>
{
    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);
        base.Channels.SetAttachedItemConfiguration<AllenBradleyChannel>("ab:abd:abdc:*");
    }

    protected override bool StartCore() {
        var result = base.StartCore();
        Status.Update(100, "Connected");
        return result;
    }
}
