/*
 * Codabix entity keyed by name that allows Execute and writes to all node properties except the
 * ReadOnlyName, ReadOnlyValue and ReadOnlyInnerText flags. It exposes a settings member first and
 * a change record second.
 */
using Codabix;
using Codabix.EntityModel;

[CodabixEntity(KeyType = CodabixEntityKeyType.Name)]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Execute)]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.All, Exclude = CodabixNodePropertyAccess.ReadOnlyName | CodabixNodePropertyAccess.ReadOnlyValue | CodabixNodePropertyAccess.ReadOnlyInnerText)]
internal sealed class ChangeCapture : CodabixEntityObject
{
    [CodabixEntity(Order = 10)]
    [CodabixEntityType(typeof(ChangeCaptureSettings))]
    public ChangeCaptureSettings Settings
    {
        get { return this.GetValue<ChangeCaptureSettings>(); }
    }

    [CodabixEntity(Order = 20)]
    public ChangeRecord Data
    {
        get { return this.GetValue<ChangeRecord>(); }
    }

    protected override CodabixEntityType EntityType
    {
        get
        {
            CodabixEntityBinding binding = this.Binding;

            // When bound, the type is built from the node's Type, PathType and ValueType so the
            // entity matches that node. Unbound instances fall back to the base type.
            if (binding.IsBound)
            {
                ICodabixNode node = binding.Node;

                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }

            return base.EntityType;
        }
    }
}
