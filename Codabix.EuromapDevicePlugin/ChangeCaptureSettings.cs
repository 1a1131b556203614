/*
 * Channel settings that hold a single optional parameter filter. It reads as null when nothing is
 * stored.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;

internal sealed class ChangeCaptureSettings : CodabixModuleChannelSettings
{
    [CodabixEntity(Description = "If not empty, only changes for the specified parameter will be captured.", Order = 10)]
    public string Parameter => base.GetValue(TextLookup.yg(-715692761), (string)null);
}
