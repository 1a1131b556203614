using System;
using System.ComponentModel;
using Codabix.Plugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Schema;
using Lorvirix;

/// <summary>
/// Defines a plugin.
/// </summary>
[CodabixEntity(Name = "Plugin")]
[CodabixEntityIdentifier("42B17BE2-820A-4CEB-A159-646D47ED0FC2")]
internal partial class CodabixPluginModule : CodabixModule<CodabixPluginModule.PluginService>
{
    /// <summary>
    /// Provides the plugin.
    /// </summary>
    private readonly ICodabixPlugin plugin;

    /// <summary>
    /// Creates a new intance.
    /// </summary>
    public CodabixPluginModule(ICodabixPlugin plugin, Guid identifier)
        : base(identifier)
    {
        // A plugin is required; a null throws here, before the field is set.
        Guard.DenyNull(plugin, nameof(plugin));

        this.plugin = plugin;
        // The field is set first so the plugin is already available while the schema is
        // initialized.
        this.InitializePluginSchema();
    }

    /// <summary>
    /// Creates a new intance.
    /// </summary>
    public CodabixPluginModule(ICodabixPlugin plugin, ICodabixEntityObjectSchema schema, Guid identifier)
        : base(schema, identifier)
    {
        // Same rule as the other constructor: the plugin must not be null.
        Guard.DenyNull(plugin, nameof(plugin));

        this.plugin = plugin;
        // Runs after the field assignment for the same reason as in the other constructor.
        this.InitializePluginSchema();
    }

    /// <summary>
    /// Defines an entity stub for the plugin schema.
    /// </summary>
    public sealed partial class PluginModuleStub : CodabixPluginModule, ICodabixEntityStub, ICodabixEntity, ISupportInitialize
    {
        /// <summary>
        /// Text is a fixed prefix followed by the identifier, formatted with a fixed format string.
        /// </summary>
        public override String ToString()
        {
            return StringTable.GetString2(-1202380692) + this.Identifier.ToString(StringTable.GetString2(-1202380800));
        }
    }

    /// <summary>
    /// Defines the services defined for the plugin.
    /// </summary>
    [CodabixEntity(Name = "Channels", DisplayName = "Services", Description = "Defines the different services provided by the plugin.", Exclude = true)]
    public override CodabixModuleChannelCollection<PluginService> Channels => base.Channels;

    /// <summary>
    /// Gets the plugin controls.
    /// </summary>
    [CodabixEntity(Order = 20, Description = "Provides plugin control mechanism.")]
    public override CodabixModuleControl Control => base.Control;

    /// <summary>
    /// Gets the settings of the plugin.
    /// </summary>
    [CodabixEntity(Order = 10, Description = "Defines the different settings which apply to a plugin.")]
    public override CodabixModuleSettings Settings => base.Settings;

    /// <summary>
    /// Gets the status information of the plugin.
    /// </summary>
    [CodabixEntity(Order = 30, Description = "Provides information about the plugin status.")]
    public override CodabixModuleStatus Status => base.Status;

}
