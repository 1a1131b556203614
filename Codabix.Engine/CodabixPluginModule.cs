/*
 * Registers the plugin module as a named entity with a fixed identifier. Its nested type provider
 * reports exactly one entity type, which is the module class itself.
 */
using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;

[CodabixEntity(Name = "Plugin")]
[CodabixEntityIdentifier("42B17BE2-820A-4CEB-A159-646D47ED0FC2")]
internal partial class CodabixPluginModule : CodabixModule<CodabixPluginModule.PluginService>
{
    public sealed class PluginEntityTypeProvider : ICodabixEntityTypeProvider
    {
        public IEnumerable<Type> GetEntityTypes()
        {
            yield return typeof(CodabixPluginModule);
        }
    }
}
