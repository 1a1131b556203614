/*
 * Registers the socket device plugin with Codabix as a device, module and entity-type provider. On
 * start it publishes itself through a static Instance. It reports SocketDevice as the only entity
 * type it contributes.
 */
namespace Codabix.SocketDevicePlugin {
    [global::Codabix.Plugin.CodabixPluginAttribute("5b3b7ab6-d1c1-486a-9788-e9084b62aee2")]
    public partial class DevicePlugin : global::Codabix.Plugin.CodabixPlugin, global::Codabix.EntityModel.Modules.Device.ICodabixDeviceProvider, global::Codabix.EntityModel.Modules.ICodabixModuleProvider, global::Codabix.EntityModel.ICodabixEntityTypeProvider {
        /// <summary>
        /// Null until StartCore runs, so Instance returns null before the plugin starts.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] private static global::Codabix.SocketDevicePlugin.DevicePlugin instance;
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static global::Codabix.SocketDevicePlugin.DevicePlugin Instance {
            get {
                return instance;
            }
        }
        /// <summary>
        /// Lazily yields exactly one type, SocketDevice.
        /// </summary>
        global::System.Collections.Generic.IEnumerable<global::System.Type> global::Codabix.EntityModel.ICodabixEntityTypeProvider.GetTypes() {
            yield return typeof(global::SocketDevice);
        }
        /// <summary>
        /// Sets the static instance before the base start logic runs, so code reached from
        /// base.StartCore can already see Instance.
        /// </summary>
        protected override void StartCore() {
            instance = this;
            base.StartCore();
        }
    }
}
