/*
 * Base class for interface modules whose channels are of type T. Each constructor sets the
 * module's Name from a CodabixInterfaceAttribute on the concrete runtime type, or from the schema
 * name when that attribute is absent. The overridden Channels, Control, Settings and Status
 * members only pass through to the base, so that entity descriptions and display order can be
 * attached to them.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Lorvirix;

namespace Codabix.EntityModel.Modules.Interface
{
    [CodabixEntity(Name = "Interface")]

    public abstract class CodabixInterface<T> : CodabixModule<T>, ICodabixInterface where T : CodabixInterfaceChannel
    {
        protected CodabixInterface()
        {
            UpdateFromAttributes();
        }

        protected CodabixInterface(Guid identifier) : base(identifier)
        {
            UpdateFromAttributes();
        }

        protected CodabixInterface(ICodabixEntityObjectSchema schema, Guid identifier) : base(schema, identifier)
        {
            UpdateFromAttributes();
        }

        /// <summary>
        /// Exposes the typed channel collection to callers that only know the non-generic
        /// interface.
        /// </summary>
        IEnumerable<CodabixInterfaceChannel> ICodabixInterface.Channels => Channels;

        [CodabixEntity(Description = "Defines the different channels associated with a interface.")]
        public override CodabixModuleChannelCollection<T> Channels => base.Channels;

        [CodabixEntity(Description = "Provides interface control mechanism.", Order = 20)]
        public override CodabixModuleControl Control => base.Control;

        [CodabixEntity(Description = "Defines the different settings which apply to a interface.", Order = 10)]
        public override CodabixModuleSettings Settings => base.Settings;

        [CodabixEntity(Description = "Provides information about the interface status.", Order = 30)]
        public override CodabixModuleStatus Status => base.Status;

        private void UpdateFromAttributes()
        {
            // GetType() gives the concrete subclass, so its attribute is found even though this
            // runs inside a base constructor.
            var attribute = GetType().GetCustomAttribute<CodabixInterfaceAttribute>();

            ((ISupportInitialize)this).BeginInit();
            // Schema must already be set by the base constructor, because it is the fallback when
            // no attribute exists.
            Name = attribute?.Name ?? Schema.Name;
            ((ISupportInitialize)this).EndInit();
        }
    }
}
