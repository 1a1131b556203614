/*
 * Module settings exposing the diagnostics sub-entity under key "Diagnostics", with null as
 * fallback.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;

namespace Codabix.RestInterfacePlugin
{
    internal class PluginSettings : CodabixModuleSettings
    {
        [CodabixEntity(Order = 50)]
        public DiagnosticsSettings Diagnostics => GetValue<DiagnosticsSettings>("Diagnostics", null);
    }
}
