/*
 * Entity states; Created is zero, so an unset state reads as Created.
 */
namespace Codabix.EntityModel
{
    public enum CodabixEntityState
    {
        Created = 0,
        Modified = 1,
        InSync = 2,
        Materializing = 3,
    }
}
