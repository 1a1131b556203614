using System;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;

partial class CodabixPluginModule
{
    /// <summary>
    /// Creates an instance without a plugin (<see cref="PluginModuleStub"/>).
    /// </summary>
    protected CodabixPluginModule(Guid identifier)
        : base(identifier)
    {
    }

    public sealed partial class PluginModuleStub
    {
        public PluginModuleStub(Guid identifier)
            : base(identifier)
        {
        }
    }

    /// <summary>
    /// A service provided by the plugin (the channels of the plugin module).
    /// </summary>
    public class PluginService : CodabixModuleChannel
    {
    }

    /// <summary>
    /// Names the module after the plugin it stands for.
    /// </summary>
    private void InitializePluginSchema()
    {
        string title = this.plugin.Title;

        this.Name = string.IsNullOrEmpty(title) ? this.plugin.GetType().Name : title;
        this.Description = this.plugin.Description ?? string.Empty;
    }
}
