/*
 * These global using directives make the Codabix, FluentFTP, logging and System namespaces visible
 * in every file of the project. That is why other files can name types such as Uri or IEnumerable
 * without their own using directives. The plugin class is registered under a fixed GUID through
 * CodabixPlugin and contributes EuromapDevice as its entity type. It publishes the running
 * instance through a static accessor once StartCore has run.
 */
global using Codabix.Core;
global using Codabix.Core.Commands;
global using Codabix.Core.Modules;
global using Codabix.Core.Types;
global using Codabix.Engine;
global using Codabix.EntityModel;
global using Codabix.EntityModel.Attributes;
global using Codabix.EntityModel.Builders;
global using Codabix.EntityModel.Modules;
global using Codabix.EntityModel.Modules.Conversion;
global using Codabix.EntityModel.Modules.Device;
global using Codabix.EntityModel.Modules.Device.Attributes;
global using Codabix.EntityModel.Modules.Values;
global using Codabix.EntityModel.References;
global using Codabix.EntityModel.Types;
global using Codabix.EntityModel.Values;
global using Codabix.EntityModel.Values.Attributes;
global using Codabix.JobEngine.Attributes;
global using Codabix.JobEngine.Enums;
global using Codabix.JobEngine.Types;
global using Codabix.NumericModel;
global using Codabix.Plugin;
global using FluentFTP;
global using Microsoft.Extensions.Logging;
global using System;
global using System.IO;
global using System.Collections;
global using System.Collections.Generic;
global using System.ComponentModel;
global using System.Globalization;
global using System.Linq;
global using System.Net;
global using System.Runtime.InteropServices;
global using System.Text;
global using System.Text.RegularExpressions;
global using System.Threading;
global using System.Threading.Tasks;
using System.Diagnostics;

namespace Codabix.EuromapDevicePlugin;

/// <summary>
/// Describes the EUROMAP device plugin.
/// </summary>
[CodabixPlugin("f3e4a496-703b-4dad-970a-873c745281cc")]
public class Plugin: CodabixPlugin, ICodabixDeviceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
{
	/// <summary>
	/// Holds the started instance. Only StartCore assigns it, so Current returns null until the
	/// plugin has started.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static Plugin current;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Plugin Current => current;

	/// <summary>
	/// Explicit interface iterator that runs lazily when enumerated and yields exactly one type,
	/// EuromapDevice.
	/// </summary>
	IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
	{
		yield return typeof(EuromapDevice);
	}

	/// <inheritdoc />
	protected override void StartCore()
	{
		// Set before base.StartCore so that anything the base startup triggers already sees a
		// non-null Current.
		current = this;
		base.StartCore();
	}
}
