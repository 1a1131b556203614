/*
 * Kinds of node change; New, Removed and Changed alias the first three values.
 */
namespace Codabix;

public enum CodabixNodeChangeType
{
    Created = 0,
    Deleted = 1,
    PropertyChanged = 2,
    ValueChanged = 3,
    ChildrenChanged = 4,
    New = Created,
    Removed = Deleted,
    Changed = PropertyChanged,
}
