namespace Codabix.EntityModel
{
    /// <summary>
    /// A value entity of a machine device whose type follows the node it is bound to.
    /// </summary>
    public abstract class CodabixMachineDeviceValue : CodabixEntityObject
    {
        protected CodabixEntityType GetEntityType()
        {
            var binding = Binding;

            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }

            return base.EntityType;
        }
    }
}

namespace Codabix
{
    /// <summary>
    /// Status codes of a module (device) node: below 0 an error, from 0 a state.
    /// </summary>
    public static class CodabixNodeStatusCodes
    {
        public const int Initialized = 100;
    }
}
