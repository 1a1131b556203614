using Beltanix.Core.Exceptions;
using Beltanix.EntityModel;
using Beltanix.EntityModel.Modules;
using Beltanix.Json;
using System.Text.Json;

namespace Beltanix.SignalRInterfacePlugin
{
    class PluginSettings : BeltanixModuleSettings
    {
        [BeltanixEntity(Order = 50)]
        public DiagnosticsSettings? Diagnostics => this.GetValue<DiagnosticsSettings?>("diagnostics");
    }
}
