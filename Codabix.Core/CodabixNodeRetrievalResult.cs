/*
 * Lists outcomes of a node lookup; Retrieved aliases Existing.
 */
namespace Codabix
{
    public enum CodabixNodeRetrievalResult
    {
        Undefined = 0,
        Existing = 1,
        Created = 2,
        Updated = 3,
        PrototypeChanged = 4,
        Retrieved = Existing,
    }
}
