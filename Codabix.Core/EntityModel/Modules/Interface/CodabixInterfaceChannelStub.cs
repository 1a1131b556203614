/*
 * Placeholder channel marked as an entity stub that prints as "Channel:" followed by its
 * identifier.
 */
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel.Modules.Interface
{
    public class CodabixInterfaceChannelStub : CodabixInterfaceChannel, ICodabixEntityStub
    {
        public override string ToString()
        {
            return $"Channel: {Identifier.ToString("B")}";
        }
    }
}
