/*
 * Binding source choices; Default aliases Self, the zero value.
 */
namespace Codabix.EntityModel
{
    public enum CodabixEntityBindingSource
    {
        Self = 0,
        Parent = 1,
        Child = 2,
        Default = Self,
    }
}
