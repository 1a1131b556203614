/*
 * Declares a Codabix device type with MQTT channels that, on save, registers the device-channels
 * node path as its channels' attached item configuration.
 */
using Codabix;
using Codabix.Configuration.Networking;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;

[CodabixDevice("MQTT Client Device")]
[CodabixEntity(Name = "MQTT Client Device")]
[CodabixEntityIdentifier("DD86D480-4F47-4D48-88B8-50AF4A9C3731")]
internal sealed class MqttClientDevice : CodabixDevice<MqttDeviceChannel>
{
	protected override void SaveCore( CodabixEntitySaveSettings settings )
	{
		base.SaveCore( settings );
		// Set only after the base save has completed.
		this.Channels.SetAttachedItemConfiguration(new[]{
			new CodabixNodePath(CodabixConfigurationConst.DEVICE, CodabixConfigurationConst.DEVICE__CHANNELS)
		} );
	}
}
