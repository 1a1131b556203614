
/*
 * Reports the password-blob Codabix type as an entity's value type.
 */
namespace Codabix.EntityModel
{
    public class CodabixEntityPasswordBlobValueTypeProvider : ICodabixEntityValueTypeProvider
    {
        public CodabixType GetCodabixType()
        {
            return CodabixTypes.PasswordBlob;
        }
    }
}
