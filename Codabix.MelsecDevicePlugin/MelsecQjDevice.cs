using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;

/// <summary>
/// Verbindung zu einer Speicherprogrammierbaren Steuerung (SPS) der Marke <c>MITSUBISHI ELECTRIC</c> der Melsec-QJ-Reihe
/// </summary>
[CodabixDevice("Melsec QJ Device")]
[CodabixEntity(Name = "Melsec QJ Device")]
[CodabixEntityIdentifier("E6974932-3B43-4C60-8057-676CB98CEF66")]
internal sealed class MelsecQjDevice : CodabixDevice<MelsecDeviceChannel>
{
    #region Overrides

    /// <summary>
    /// Runs the base save first, then attaches the EditorAndSubscribe node configuration to the
    /// channel items.
    /// </summary>
    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        //<Section id="Inherit" name="Inherit">
        base.SaveCore(settings);

        //<Section id="ConfigureChannelNodeEditor" name="ConfigureChannelNodeEditor">
        Channels.SetAttachedItemConfiguration(new CodabixNodePath[] { (CodabixNodePath)"EditorAndSubscribe" });
    }

    /// <summary>
    /// Returns whatever the base start reports; the connected status is written whichever value
    /// that is.
    /// </summary>
    protected override bool StartCore()
    {
        //<Section id="Inherit" name="Inherit">
        bool success = base.StartCore();

        //<Section id="Success" name="Success">
        Status.Update(100, $"Connected to Melsec");

        return success;
    }

    #endregion
}
