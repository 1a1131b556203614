/*
 * Groups a channel's settings into application, security and transport sections, which are shown
 * in Order 10, 20 and 40; each property is nullable.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;

[CodabixEntityResources(typeof(Resources))]
internal sealed class MqttChannelSettings: CodabixDeviceChannelSettings
{
    [CodabixEntity(Order = 10)]
    public ApplicationEntity? Application => GetValue<ApplicationEntity>();

    [CodabixEntity(Order = 20)]
    public SecuritySettings? Security => GetValue<SecuritySettings>();

    [CodabixEntity(Order = 40)]
    public TransportEntity? Transport => GetValue<TransportEntity>();

}
