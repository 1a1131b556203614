/*
 * Groups three read-only name lists, stored by reference as given. Nothing is checked, so any of
 * them may be null.
 */
using System.Collections.Generic;

internal sealed class NameLists
{
    private readonly IReadOnlyList<string> first;
    private readonly IReadOnlyList<string> second;
    private readonly IReadOnlyList<string> third;

    public NameLists(IReadOnlyList<string> first, IReadOnlyList<string> second, IReadOnlyList<string> third)
    {
        this.first = first;
        this.second = second;
        this.third = third;
    }
}
