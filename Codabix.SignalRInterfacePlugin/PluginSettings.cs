/*
 * Module settings with an optional Diagnostics section, read by its key and placed at order 50.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using System.Text.Json;

namespace Codabix.SignalRInterfacePlugin
{
    class PluginSettings : CodabixModuleSettings
    {
        [CodabixEntity(Order = 50)]
        public DiagnosticsSettings? Diagnostics => this.GetValue<DiagnosticsSettings?>("Diagnostics");
    }
}
