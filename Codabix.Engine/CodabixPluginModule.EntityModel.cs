using System;
using System.Collections.Generic;
using Codabix.EntityModel;

partial class CodabixPluginModule
{
    /// <summary>
    /// Registers the entity types for the plugin schema; only the stub type is yielded, not
    /// CodabixPluginModule itself.
    /// </summary>
    public sealed class PluginEntityTypeProvider :
        ICodabixEntityTypeProvider
    {
        /// <summary>
        /// Provides all known types regarding the provided plugin schema.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            // Lazy iterator: nothing runs until the caller enumerates the result.
            yield return typeof(PluginModuleStub);
        }
    }
}
