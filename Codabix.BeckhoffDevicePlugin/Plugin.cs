/*
 * Plugin entry point: it offers AdsDevice as its only entity type and publishes itself through
 * Current when started, which AdsChannel uses to reach the license volume manager.
 */
using System;
using System.Collections.Generic;

using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;
using Codabix.Plugin.NodeActions;

namespace Codabix.BeckhoffDevicePlugin;

[CodabixPlugin("1989814e-6abb-4a12-9996-607d2b23b1eb")]
public class Plugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixEntityTypeProvider
{
	private static Plugin? plugin;

	internal static Plugin? Current => plugin;

	IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
	{
		yield return typeof(AdsDevice);
	}

	protected override void StartCore()
	{
		plugin = this;

		base.StartCore();
	}
}
