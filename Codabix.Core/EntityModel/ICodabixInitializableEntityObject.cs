/*
 * Adds a parameterless Initialize step to the entity object contract.
 */
namespace Codabix.EntityModel
{
    public interface ICodabixInitializableEntityObject : ICodabixEntityObject
    {
        void Initialize();
    }
}
