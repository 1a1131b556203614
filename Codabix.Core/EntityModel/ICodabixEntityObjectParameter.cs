/*
 * Object-valued parameter that combines both member kinds and narrows Schema again.
 */
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityObjectParameter : ICodabixEntityObjectMember, ICodabixEntityParameter
    {
        new ICodabixEntityObjectParameterSchema Schema { get; }
    }
}
