/*
 * Flattens a sequence one level deep, lazily yielding each item and then the items its selector
 * returns for it; those children are not expanded again.
 */
using System;
using System.Collections.Generic;

internal static class ExpandExtensions
{
    public static IEnumerable<T> Expand<T>(
            this IEnumerable<T> source,
            Func<T, IEnumerable<T>> selector
        )
    {
        foreach( var item in source )
        {
            yield return item;

            foreach( var child in selector( item ) )
                yield return child;
        }
    }
}
