using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.NodeConfiguration.ContextMenu;

/// <summary>
/// Defines the report.
/// </summary>
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Execute)]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.All, Exclude = CodabixNodePropertyAccess.ReadOnlyName | CodabixNodePropertyAccess.ReadOnlyValue | CodabixNodePropertyAccess.ReadOnlyInnerText)]
[CodabixEntity]
internal sealed partial class ReportDefinition : CodabixEntityObject
{
    /// <summary>
    /// Gets the settings.
    /// </summary>
    [CodabixEntity(Order = 10, 
        Description = "Defines the different settings which apply to a report."
        )]
    [CodabixEntityType(typeof(ReportSettings))]
    public ReportSettings Settings
    {
        get { return this.GetValue<ReportSettings>(); }
    }

    /// <summary>
    /// Gets the parameters.
    /// </summary>
    [CodabixEntity(Order = 20)]
    public ReportParameters Parameters
    {
        get { return this.GetValue<ReportParameters>(); }
    }

    [CodabixEntity]
    public string Name
    {
        get { return this.GetValue<string>(nameof(Name), string.Empty); }
    }

    private sealed class CustomMenuAction : CodabixContextMenuAction
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<Task> m_callback;

        public CustomMenuAction(string action, Func<Task> callback)
            : base(action)
        {
            this.m_callback = callback;
        }

        public override async Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
        {
            await this.m_callback();

            return new CodabixContextMenuVoidResult(false);
        }

    }
    
    protected override CodabixEntityType EntityType
    {
        get
        {
            CodabixEntityBinding binding = this.Binding;

            // While bound to any node, use the node information as type for this instance.
            // This propagates the name and other information to the entity.
            // Providing the container with the information that this instance can handle the respective node.
            if (binding.IsBound == true)
            {
                ICodabixNode node = binding.Node;

                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }

            return base.EntityType;
        }
    }
}
