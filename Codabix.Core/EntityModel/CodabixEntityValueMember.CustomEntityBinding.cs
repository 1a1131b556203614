using System.ComponentModel;

namespace Codabix.EntityModel
{
    public partial class CodabixEntityValueMember
    {
        private sealed partial class CustomEntityBinding
        {
            // a member named after a node property (Name, Description, Path, Type, ValueType, ...) is a property of its
            // owner's node (bound to it, see CodabixEntityObjectBinding.OnBound), not a child node of its own
            public CustomEntityBinding(CodabixEntityValueMember entity)
                : base(entity, entity.IsNodeProperty ? CodabixEntityBindingSource.Parent : CodabixEntityBindingSource.Default, CodabixEntityBindingMode.Default)
            {
            }

            /// <summary>
            /// The value of the entity has changed: transport it to the node (property or value).
            /// </summary>
            private void OnValueChanged(ICodabixEntityValueMember sender, ValueChangedEventArgs e)
            {
                if (this.TryGetEntity<CodabixEntityValueMember>(out CodabixEntityValueMember? entity))
                {
                    ICodabixEntityService service = Service!;

                    Suspend();
                    try
                    {
                        using (service.LockWrite())
                        {
                            if (entity.IsNodeProperty)
                            {
                                service.UpdateNode((ICodabixEntity?)entity.Owner ?? entity);
                            }
                            else
                            {
                                service.UpdateNodeValue(entity, e.NewValue);
                            }
                        }
                    }
                    finally
                    {
                        Resume();
                    }
                }
            }

            /// <summary>
            /// A property of the node has changed: take it if it is the one the entity maps to.
            /// </summary>
            private void OnValueChanged(ICodabixNode sender, CodabixNodePropertyChangedEventArgs e)
            {
                if (this.TryGetEntity<CodabixEntityValueMember>(out CodabixEntityValueMember? entity) && entity.NodeProperty == e.Property)
                {
                    ReadFromSource(entity);
                }
            }

            /// <summary>
            /// The value of the node has changed: take it.
            /// </summary>
            private void OnValueChanged(ICodabixNode sender, CodabixNodeValueChangedEventArgs e)
            {
                if (e.IsValueChanged && this.TryGetEntity<CodabixEntityValueMember>(out CodabixEntityValueMember? entity))
                {
                    ReadFromSource(entity);
                }
            }

            private static void ReadFromSource(CodabixEntityValueMember entity)
            {
                // Initializing suspends the binding (no echo to the node) and keeps the entity in sync.
                ((ISupportInitialize)entity).BeginInit();
                try
                {
                    entity.Value = entity.GetValueFromSource();
                }
                finally
                {
                    ((ISupportInitialize)entity).EndInit();
                }
            }
        }
    }
}
