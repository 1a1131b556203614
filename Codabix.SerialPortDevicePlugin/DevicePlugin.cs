using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

namespace Codabix.SerialPortDevicePlugin
{
    /// <summary>
    /// This class provides the SerialPortDevicePlugin implementation.
    /// </summary>
    [CodabixPlugin("a85af666-8dc5-46bf-bc6c-41d4d3507c43")]
    public class DevicePlugin : Codabix.Plugin.CodabixPlugin, ICodabixDeviceProvider, ICodabixEntityTypeProvider
    {
        /// <summary>
        /// Static, so only one plugin object is reachable; it stays null until StartCore has run.
        /// </summary>
        private static DevicePlugin instance;

        /// <summary>
        /// Gets the started plugin instance.
        /// </summary>
        internal static DevicePlugin Instance => instance;

        #region [ IPlugin Implementation ]

        /// <summary>
        /// Starts the current plugin core.
        /// </summary>
        protected override void StartCore()
        {
            // Set before base.StartCore so that anything reading Instance during base startup
            // already gets this object.
            DevicePlugin.instance = this;

            base.StartCore();
        }

        #endregion

        #region [ IEntityTypeProvider Implementation ]

        /// <summary>
        /// Gets an enumeration of all contained types.
        /// </summary>
        /// <returns>The enumeration that provides access to the contained types.</returns>
        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            // Only SerialPortDevice is offered as an entity type.
            yield return typeof(SerialPortDevice);
        }

        #endregion
    }
}
