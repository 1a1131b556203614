/*
 * Member quantity where Unbound is -1 and Once is zero, the default.
 */
namespace Codabix.EntityModel
{
    public enum CodabixEntityMemberQuantity
    {
        Unbound = -1,
        Once = 0,
    }
}
