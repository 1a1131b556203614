/*
 * Supplies a CodabixType through a single method.
 */
namespace Codabix
{
    public interface ICodabixTypeProvider
    {
        CodabixType GetCodabixType();
    }
}
