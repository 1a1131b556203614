namespace Codabix.Collections.Specialized;

/// <summary>
/// Extensions for <see cref="IReadOnlyList{TSource}"/>
/// </summary>
public static class ReadOnlyListExtensions
{
    /// <summary>
    /// Projects each element of a list to a list.
    /// </summary>
    /// <typeparam name="T">The type of the elements of source</typeparam>
    /// <typeparam name="U">THe type of the value returned by selector.</typeparam>
    /// <param name="list">List</param>
    /// <param name="selector">Selector func</param>
    /// <returns>List of projected objects</returns>
    public static IReadOnlyList<U> SelectList<T,U>(this IReadOnlyList<T> list, Func<T,U> selector) => new SelectListWrapper<T, U>(list, selector);
    
    /// <summary>
    /// Returns, beginning at offset the next count elements of the list.
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    /// <param name="list">List</param>
    /// <param name="offset">Offset</param>
    /// <param name="count">Count of elements</param>
    /// <returns>Enumeration</returns>
    /// <exception cref="ArgumentOutOfRangeException">Out of range parameters</exception>
    public static IEnumerable<T> Partition<T>(this IReadOnlyList<T> list, int offset, int count)
    {
        // Checked eagerly, before the iterator is created, so bad arguments throw at the call
        // rather than on first enumeration. Comparing count with list.Count - offset avoids
        // overflowing offset + count. Example: Count 10 and offset 8 allow count 0 to 2.
        if(offset < 0 || (count < 0 || count > (list.Count - offset)))
        {
            throw new ArgumentOutOfRangeException();
        }
        
        return PartitionIterator();

        // The list is indexed only while enumerating, so the elements read are those present at
        // that time.
        IEnumerable<T> PartitionIterator()
        {
            for(var i = offset; i < offset + count; i++)
            {
                yield return list[i];
            }
        }
    }
}
