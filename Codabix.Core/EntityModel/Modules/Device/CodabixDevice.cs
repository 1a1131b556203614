/*
 * Specializes the module base for device channels and names each device when it is constructed.
 * After the base constructor has wired the events, InitializeDevice takes the name from a
 * CodabixDeviceAttribute on the runtime type, or from Schema.Name when the type has none. The
 * overridden Channels, Control, Settings and Status properties return the base values unchanged
 * and only add descriptions and ordering metadata.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Codabix.EntityModel.Modules.Device
{
    [CodabixEntityAttribute(Name = "Device")]
    public abstract class CodabixDevice<T>: 
        CodabixModule<T>,
        ICodabixDevice
        where T : CodabixDeviceChannel
    {
        protected CodabixDevice()
        {
            InitializeDevice();
        }

        /// <summary>
        /// Internal.
        /// </summary>
        protected CodabixDevice(Guid identifier) :
            base(identifier)
        {
            InitializeDevice();
        }

        /// <summary>
        /// Internal.
        /// </summary>
        protected CodabixDevice(ICodabixEntityObjectSchema schema,
                                Guid identifier) :
            base(schema, identifier)
        {
            InitializeDevice();
        }

        /// <summary>
        /// This explicit interface view exposes the same collection, typed as CodabixDeviceChannel.
        /// </summary>
        IEnumerable<CodabixDeviceChannel> ICodabixDevice.Channels
        {
            get { return Channels; }
        }        

        [CodabixEntityAttribute(Description = "Defines the different channels associated with a device.")]
        public override CodabixModuleChannelCollection<T> Channels
        {
            get { return base.Channels; }
        }

        [CodabixEntityAttribute(Description = "Provides device control mechanism.",
                                Order = 20)]        
        public override CodabixModuleControl Control
        {
            get { return base.Control; }
        }

        [CodabixEntityAttribute(Description = "Defines the different settings which apply to a device.",
                                Order = 10)]
        public override CodabixModuleSettings Settings
        {
            get { return base.Settings; }
        }

        [CodabixEntityAttribute(Description = "Provides information about the device status.",
                                Order = 30)]
        public override CodabixModuleStatus Status
        {
            get { return base.Status; }
        }

        private void InitializeDevice()
        {
            // GetType looks for the attribute on the concrete subclass. Because the attribute is
            // declared Inherited, one placed on an intermediate base class also counts.
            var attribute = GetType().GetCustomAttribute<CodabixDeviceAttribute>();

            (this as ICodabixEntityObject).BeginInit();

            // For example, a subclass marked CodabixDeviceAttribute("Pump") gets the Name "Pump",
            // and an unmarked one takes Schema.Name. The assignment is made between BeginInit and
            // EndInit.
            Name = attribute?.Name ?? Schema.Name;

            (this as ICodabixEntityObject).EndInit();
        }
    }
}
