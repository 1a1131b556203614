
/*
 * Reports the password Codabix type as an entity's value type.
 */
namespace Codabix.EntityModel
{
    public class CodabixEntityPasswordValueTypeProvider : ICodabixEntityValueTypeProvider
    {
        public CodabixType GetCodabixType()
        {
            return CodabixTypes.Password;
        }
    }
}
