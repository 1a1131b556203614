using System;
using Beltanix.EntityModel;


namespace Beltanix.Plugin
{
    /// <summary>
    /// Represents a variable associated with a module.
    /// Intended to be reused across both device and exchange channel definitions.
    /// </summary>
    [BeltanixEntity, BeltanixEntityOperationAccess(Include = (BeltanixNodeOperationAccess)44),
        BeltanixEntityWriteAccess(
            Include = BeltanixNodePropertyAccess.ALL,
            Exclude = BeltanixNodePropertyAccess.DESCRIPTION | BeltanixNodePropertyAccess.PATH_OBJECT_KEY | BeltanixNodePropertyAccess.NAME_OBJECT_KEY)
    ]
    public class BeltanixBasicModuleVariable<T> : BeltanixBasicModuleVariableCollection<T>
        where T : BeltanixBasicModuleVariable<T>
    {
        /// <summary>
        /// Path to the underlying data source.
        /// </summary>
        [BeltanixEntity]
        public string Path
        {
            // Reads as null when no path has been set.
            get => GetValue(name: nameof(Path), defaultValue: default(string));
            set => SetValue(nameof(Path), value);
        }

        /// <summary>
        /// A bound variable takes its type from the live node's type, path type and value type. An
        /// unbound variable falls back to its declared EntityType.
        /// </summary>
        protected BeltanixEntityType GetEntityTypeDirectly()
        {
            var binding = Binding;
            if (binding.IsBound) return BeltanixEntityType.GetType(type: binding.Node.Type,
                pathType: binding.Node.PathType, valueType: binding.Node.ValueType);

            return EntityType;
        }
    }
}
