/*
 * Specializes the module base for exchange channels and names each exchange when it is
 * constructed. After the base constructor has wired the events, InitializeExchange takes the name
 * from a CodabixExchangeAttribute on the runtime type, or from Schema.Name when the type has none.
 * The overridden Channels, Control, Settings and Status properties return the base values
 * unchanged and only add descriptions and ordering metadata.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Codabix.EntityModel.Modules.Exchange
{
    [CodabixEntityAttribute(Name = "Exchange")]
    public abstract class CodabixExchange<T>: 
        CodabixModule<T>,
        ICodabixExchange
        where T : CodabixExchangeChannel
    {
        protected CodabixExchange()
        {
            InitializeExchange();
        }

        /// <summary>
        /// Internal.
        /// </summary>
        protected CodabixExchange(Guid identifier) :
            base(identifier)
        {
            InitializeExchange();
        }

        /// <summary>
        /// Internal.
        /// </summary>
        protected CodabixExchange(ICodabixEntityObjectSchema schema,
                                  Guid identifier) :
            base(schema, identifier)
        {
            InitializeExchange();
        }

        /// <summary>
        /// This explicit interface view exposes the same collection, typed as
        /// CodabixExchangeChannel.
        /// </summary>
        IEnumerable<CodabixExchangeChannel> ICodabixExchange.Channels
        {
            get { return Channels; }
        }

        [CodabixEntityAttribute(Description = "Defines the different channels associated with an exchange.")]
        public override CodabixModuleChannelCollection<T> Channels
        {
            get { return base.Channels; }
        }

        [CodabixEntityAttribute(Description = "Provides exchange control mechanism.",
                                Order = 20)]
        public override CodabixModuleControl Control
        {
            get { return base.Control; }
        }

        [CodabixEntityAttribute(Description = "Defines the different settings which apply to an exchange.",
                                Order = 10)]
        public override CodabixModuleSettings Settings
        {
            get { return base.Settings; }
        }

        [CodabixEntityAttribute(Description = "Provides information about the exchange status.",
                                Order = 30)]
        public override CodabixModuleStatus Status
        {
            get { return base.Status; }
        }

        private void InitializeExchange()
        {
            // GetType looks for the attribute on the concrete subclass. Because the attribute is
            // declared Inherited, one placed on an intermediate base class also counts.
            var attribute = GetType().GetCustomAttribute<CodabixExchangeAttribute>();

            (this as ICodabixEntityObject).BeginInit();

            // For example, a subclass marked CodabixExchangeAttribute("Sync") gets the Name
            // "Sync", and an unmarked one takes Schema.Name. The assignment is made between
            // BeginInit and EndInit.
            Name = attribute?.Name ?? Schema.Name;

            (this as ICodabixEntityObject).EndInit();
        }
    }
}
