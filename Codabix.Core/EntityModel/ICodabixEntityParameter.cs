using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel
{
    // Please keep the method members as-is
    // because we have JSON data that rely on exactly this structure.
    // We want to be backward compatible, sorry!
    public interface ICodabixEntityParameter : ICodabixEntityMember
    {
        /// <summary>
        /// Method has a setter, so the parameter's method link can change after creation.
        /// </summary>
        ICodabixEntityMethodMember Method { get; set; }
        new ICodabixEntityParameterSchema Schema { get; }
    }
}
