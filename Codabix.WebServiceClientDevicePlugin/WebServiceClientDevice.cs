/*
 * Declares the web service client device type, with a display name and a fixed entity identifier,
 * whose channels are WebServiceChannel instances. Saving stores an attached item configuration for
 * the channels, starting sets a running status, and stopping always reports success.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Codabix.EntityModel.Modules;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.Plugin;
using Codabix.WebServiceClientDevicePlugin;

[CodabixDeviceAttribute("WebService Client Device")]
[CodabixEntity(Name = "WebService Client Device")]
[CodabixEntityIdentifier("b6a698a3-45e3-4709-88f1-60c7daa5bbe5")]
internal sealed class WebServiceClientDevice : CodabixDevice<WebServiceChannel>
{
   protected override void SaveCore(CodabixEntitySaveSettings settings)
   {
      base.SaveCore(settings);

      // Runs after the base save. The key comes from the string table, followed by four node paths
      // under "Codabix Web Service Client": SOAP, WebService Operations, REST and REST Operations.
      Channels.SetAttachedItemConfiguration(StringTable.Get(1529661497), new CodabixNodePath("Codabix Web Service Client", "SOAP"), new CodabixNodePath("Codabix Web Service Client", "WebService Operations"), new CodabixNodePath("Codabix Web Service Client", "REST"), new CodabixNodePath("Codabix Web Service Client", "REST Operations"));
   }

   protected override bool StartCore()
   {
      bool result = base.StartCore();
      
      // The status is set with code 100 and a message key even if base.StartCore returned false;
      // that result is still returned unchanged.
      Status.Update((CodabixEntityStatusType)100, "Codabix.WebServiceClientDevicePlugin.WebServiceClientDevice.running");

      return result;
   }

   protected override bool StopCore()
   {
      bool result = base.StopCore();

      // Returns true whatever base.StopCore reports.
      return true;
   }
}
