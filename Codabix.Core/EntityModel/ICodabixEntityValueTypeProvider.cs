/*
 * Lets an implementer report, through GetCodabixType, the CodabixType that describes it.
 */
namespace Codabix.EntityModel
{
    public interface ICodabixEntityValueTypeProvider
    {
        CodabixType GetCodabixType();
    }
}
