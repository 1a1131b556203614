using Beltanix.EntityModel;
using Beltanix.EntityModel.Modules;

namespace Beltanix.RestInterfacePlugin
{
    internal class PluginSettings : BeltanixModuleSettings
    {
        [BeltanixEntity(Order = 50)]
        public DiagnosticsSettings Diagnostics => GetValue<DiagnosticsSettings>("Diagnostics", null);
    }
}
