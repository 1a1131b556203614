/*
 * Plugin entry class. StartCore keeps the started instance in a static field for GetInstance, and
 * GetTypes offers MelsecQjDevice as the entity type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.MelsecDevicePlugin;
using Codabix.Plugin;

namespace Codabix.MelsecDevicePlugin;

[CodabixPlugin("b8020a35-da9f-452a-babd-08b3a2db1f8b")]
public class MelsecPlugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static MelsecPlugin instance;

	/// <summary>
	/// Returns null until StartCore has run.
	/// </summary>
	internal static MelsecPlugin GetInstance()
	{
		return instance;
	}

	IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
	{
		yield return typeof(MelsecQjDevice);
	}

	protected override void StartCore()
	{
		// Set before base.StartCore, so GetInstance already returns this plugin while the base
		// start runs.
		instance = this;
		base.StartCore();
	}
}
