// Stand-in for the Umbrella.DataAnnotations package, which no package registry serves.
// Only the members Codabix.Web uses.

namespace Umbrella.DataAnnotations
{
    /// <summary>
    /// How the value of the dependent property is compared with the value given to a contingent attribute.
    /// </summary>
    public enum Operator
    {
        EqualTo,
        NotEqualTo,
    }
}
