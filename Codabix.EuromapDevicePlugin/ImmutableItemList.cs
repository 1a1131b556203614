/*
 * Fixed snapshot of config flags. AddRange copies the sequence once, so later changes to the
 * source do not show.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

internal sealed class ImmutableItemList
{
    private readonly ImmutableArray<ConfigFlag> flags;

    public ImmutableItemList(IEnumerable<ConfigFlag> flags)
    {
        this.flags = ImmutableArray<ConfigFlag>.Empty.AddRange(flags);
    }
}
