using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

namespace Codabix.SinumerikDevicePlugin;

[CodabixPlugin("5b0f3c55-8f4e-4f57-9d8e-2a61c8b1d7e3")]
public class Plugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixEntityTypeProvider
{
	private static Plugin? plugin;

	internal static Plugin Current => plugin!;

	IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
	{
		yield return typeof(SinumerikDevice);
	}

	protected override void StartCore()
	{
		plugin = this;

		base.StartCore();
	}
}
