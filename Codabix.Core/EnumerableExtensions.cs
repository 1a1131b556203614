/*
 * Adds three independent sequence helpers: appending loose elements to a sequence, checking
 * whether a sequence holds at least a given count while enumerating as little as it can, and
 * flattening a tree depth-first in pre-order. Only Concat and AtLeast check their arguments
 * through Guard; FlattenRecursively is a lazy iterator, so nothing runs until it is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Codabix.Environment;
using Lorvirix;

namespace Codabix;

#nullable enable

public static class EnumerableExtensions
{
    #region [====== Concat ======]

    public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> source, params TSource[] elements)
    {
        Guard.DenyNull(elements, CodabixStrings.Extensions.Enumerables.AdditionalElementsMustNotBeNull);

        // Casting the array to IEnumerable makes overload resolution pick the LINQ Concat.
        // Otherwise the call would bind back to this params method, which is found first.
        return source.Concat(elements.StaticCast<IEnumerable<TSource>>());
    }

    #endregion


    #region [====== AtLeast ======]

    public static bool AtLeast<TSource>(this IEnumerable<TSource> source, int numberOfElements)
    {
        Guard.DenyNull(source, CodabixStrings.Extensions.Enumerables.SourceMustNotBeNullAtLeast);
        if (numberOfElements < 0)
        {
            throw new ArgumentOutOfRangeException(CodabixStrings.Extensions.Enumerables.NumberOfElementsMustNotBeNegativeAtLeast);
        }

        // Collections report Count directly, so no element is enumerated for them.
        if (source is IReadOnlyCollection<TSource> readOnlyCollection)
        {
            return (readOnlyCollection.Count >= numberOfElements);
        }

        if (source is System.Collections.Generic.ICollection<TSource> collection)
        {
            return (collection.Count >= numberOfElements);
        }

        int count = 0;

        // For a target of 3 on a lazy sequence of 10 items, the loop stops after the third item
        // and returns true; a sequence of 2 items ends the loop with count 2 and returns false.
        foreach (TSource _ in source)
        {
            count++;
            if (count == numberOfElements)
            {
                break;
            }
        }

        return (count >= numberOfElements);
    }

    #endregion


    #region [====== FlattenRecursively ======]

    public static IEnumerable<TSource> FlattenRecursively<TSource>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TSource>> childrenSelector)
    {
        foreach (TSource outerChild in source)
        {
            yield return outerChild;

            // Each element is yielded before its descendants, giving pre-order. Every tree level
            // adds one nested iterator, so cost per item grows with depth.
            foreach (TSource innerChild in childrenSelector(outerChild).FlattenRecursively(childrenSelector))
            {
                yield return innerChild;
            }
        }
    }

    #endregion
}
