/*
 * Registers the XML exchange plugin, stores its running instance for static access, and offers
 * XmlExchangeModule as its only entity type.
 */
using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.Plugin;
using Type = System.Type;

namespace Codabix.XmlExchangePlugin
{
    [CodabixPlugin("7c5cc871-6e0e-400f-bf77-4968d2ce7e6a")]
    public class XmlPlugin : CodabixPlugin, ICodabixExchangeProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private static XmlPlugin instance;

        /// <summary>
        /// Returns null until StartCore has run on an instance.
        /// </summary>
        internal static XmlPlugin GetInstance() => instance;
        
        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof(XmlExchangeModule);
        }

        protected override void StartCore()
        {
            // The instance is stored before base.StartCore, so code that runs during or after the
            // base start can reach it through GetInstance.
            instance = this;
            
            base.StartCore();
        }
    }
}
