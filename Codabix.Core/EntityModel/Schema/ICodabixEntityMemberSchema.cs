/*
 * Schema of a member, adding its Order, its Owner schema and its Quantity.
 */
namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityMemberSchema : ICodabixEntitySchema
    {
        int Order { get; }

        ICodabixEntitySchema Owner { get; }

        CodabixEntityMemberQuantity Quantity { get; }
    }
}
