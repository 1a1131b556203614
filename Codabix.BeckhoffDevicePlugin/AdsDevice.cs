/*
 * Registers the Beckhoff device type, whose channels are AdsChannel instances, under a fixed
 * entity identifier.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using Codabix.Plugin.NodeActions;

[Codabix.EntityModel.Modules.Device.CodabixDeviceAttribute("Beckhoff Device")]
[CodabixEntityAttribute(Name = "Beckhoff Device")]
[CodabixEntityIdentifierAttribute("2c245d2f-fd84-4d12-985a-63d596326c2c")]
sealed class AdsDevice : CodabixDevice<AdsChannel>
{
	protected override void SaveCore(CodabixEntitySaveSettings settings)
	{
		base.SaveCore(settings);

		// After the base save, this marks VariableRootPath as the attached item configuration for
		// the device's channels.
		this.Channels.SetAttachedItemConfiguration(new CodabixNodePath[]
		{
			(CodabixNodePath)"VariableRootPath",
		});
	}

	protected override bool StartCore()
	{
		bool r = base.StartCore();

		// After the base start, the device status is overwritten with a fixed product banner,
		// whatever the start returned.
		Status.Update(100, "Codabix.BeckhoffDevicePlugin 1.10.0.0 by Os\"Lorvirix\"Str, made for "
			+ "Codabix by Physical Computing Solutions e.U. All rights reserved.");

		return r;
	}
}
