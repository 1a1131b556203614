/*
 * Plugin entry point that supplies devices, modules and entity types to the host. The static
 * constructor runs once, before the class is first used, and configures the OPC UA library: it
 * sets the library's license key, turns off dynamic type registration and routes task scheduling
 * to ScheduleCallback. StartCore puts the running instance in a static field so that GetInstance
 * can reach it. Before the plugin starts, GetInstance returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Codabix.EntityModel;
using Codabix.Plugin;
using Codabix.OpcUa.ClientDevicePlugin;
using Opc.UaFx.Client;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Opc.UaFx;

namespace Codabix.OpcUa.ClientDevicePlugin;

[CodabixPlugin("35094bd6-aec3-4f4b-a88b-f2d292d2b475")]
public partial class OpcClientPlugin : CodabixPlugin, ICodabixDeviceProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
{
    /// <summary>
    /// Assigned only in StartCore and hidden from the debugger's variable view.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static OpcClientPlugin? instance;

    static OpcClientPlugin()
    {
        Licenser.LicenseKey = "CN=\"CODABIX - Copyright (c) 2023\", OID=1.3.6.1.4.1.45996.1.5.0, ISD=2023-05-21, LOC=AT-LA, SID=18aebbd956e319d24d2ee11ce7d85191ed55f423, OID1=1.3.6.1.4.1.45996.1.2.1.1.0=200017,OID2=1.3.6.1.4.1.45996.1.2.1.2.0=25,OID3=1.3.6.1.4.1.45996.1.2.1.3.0=30.08.2023,OID4=1.3.6.1.4.1.45996.1.2.1.4.0=3,OID5=1.3.6.1.4.1.45996.1.2.1.5.0=1,OID9=1.3.6.1.4.1.45996.1.3.1.15.0=True, SIG=pTJAW1Cs7+qEuPY8oz3heNr5rWjVFs7gYVxHYTP51jPXZQr9nn3gXFHjCk155+9fBZ/2QYtvyNfeKCTo1GO98yihDPgWGyOSLAZoo91Z0/7FoVNMKwhDF564J4QGkBEp1cQzdYIAugqOVKEuHEAgQnk4VrdQH3vhZkIquaVLIVTGPwvm3vmxUtESJ/aXXZ/Cto05zFu5D5cMPo1XzQmDe3gKFAassr3mdtsHNI+R24rbBOdp5Z6luSw6F3rXnJ3xAWN3uaC6I75McVA2ksd5aQKvOICrT7KkwXOLpR8uBAj7MgcKNJsp6NIBcjMHt6FeGcQHxLCMkWrhVr+hsZmh3w==";

        OpcAutomatism.UseDynamicTypeRegistration = false;

        // The library's task scheduling is handed to ScheduleCallback rather than left to the
        // library's own scheduler.
        OpcTaskSchedule.CustomScheduler = new OpcTaskSchedule.Scheduler(ScheduleCallback);
    }

    internal static OpcClientPlugin? GetInstance() => instance;

    IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
    {
        // OpcUaClientDevice is the only entity type this provider reports.
        yield return typeof(OpcUaClientDevice);
    }

    protected override void StartCore()
    {
        // The instance is stored before the base start runs, so code reached during base.StartCore
        // can already get it through GetInstance.
        instance = this;

        base.StartCore();
    }
}
