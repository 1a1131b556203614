/*
 * Joins the value member and parameter contracts, and hides the inherited Schema with one typed as
 * ICodabixEntityValueParameterSchema.
 */
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityValueParameter : ICodabixEntityValueMember, ICodabixEntityMember,
        ICodabixEntity, ICodabixEntityParameter
    {
        new ICodabixEntityValueParameterSchema Schema { get; }
    }
}
