/*
 * Specializes the module base for extension channels and names each extension when it is
 * constructed. After the base constructor has wired the events, InitializeExtension takes the name
 * from a CodabixExtensionAttribute on the runtime type, or from Schema.Name when the type has
 * none. The overridden Channels, Control, Settings and Status properties return the base values
 * unchanged and only add descriptions and ordering metadata.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Codabix.EntityModel.Modules.Extension
{
    [CodabixEntityAttribute(Name = "Extension")]
    public abstract class CodabixExtension<T> : 
        CodabixModule<T>,
        ICodabixExtension
        where T : CodabixExtensionChannel
    {
        protected CodabixExtension()
        {
            InitializeExtension();
        }

        protected CodabixExtension(Guid identifier) :
            base(identifier)
        {
            InitializeExtension();
        }

        protected CodabixExtension(ICodabixEntityObjectSchema schema,
                                   Guid identifier) :
            base(schema, identifier)
        {
            InitializeExtension();
        }

        /// <summary>
        /// This explicit interface view exposes the same collection, typed as
        /// CodabixExtensionChannel.
        /// </summary>
        IEnumerable<CodabixExtensionChannel> ICodabixExtension.Channels
        {
            get { return Channels; }
        }           

        [CodabixEntityAttribute(Description = "Defines the different channels associated with an extension.")]
        public override CodabixModuleChannelCollection<T> Channels
        {
            get { return base.Channels; }
        }

        [CodabixEntityAttribute(Description = "Provides extension control mechanism.",
                                Order = 20)]        
        public override CodabixModuleControl Control
        {
            get { return base.Control; }
        }

        [CodabixEntityAttribute(Description = "Defines the different settings which apply to an extension.",
                                Order = 10)]
        public override CodabixModuleSettings Settings
        {
            get { return base.Settings; }
        }

        [CodabixEntityAttribute(Description = "Provides information about the extension status.",
                                Order = 30)] 
        public override CodabixModuleStatus Status
        {
            get { return base.Status; }
        }

        private void InitializeExtension()
        {
            // GetType looks for the attribute on the concrete subclass. Because the attribute is
            // declared Inherited, one placed on an intermediate base class also counts.
            var attribute = GetType().GetCustomAttribute<CodabixExtensionAttribute>();

            (this as ICodabixEntityObject).BeginInit();

            // For example, a subclass marked CodabixExtensionAttribute("Logger") gets the Name
            // "Logger", and an unmarked one takes Schema.Name. The assignment is made between
            // BeginInit and EndInit.
            Name = attribute?.Name ?? Schema.Name;

            (this as ICodabixEntityObject).EndInit();
        }
    }
}
