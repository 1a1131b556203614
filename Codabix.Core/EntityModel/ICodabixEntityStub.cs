namespace Codabix.EntityModel
{
    /// <summary>
    /// Marks an entity that only holds the place of an entity whose type is not available (e.g. its plugin is not loaded).
    /// </summary>
    public interface ICodabixEntityStub : ICodabixEntity
    {
    }
}
