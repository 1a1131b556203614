using System.Collections;

namespace Codabix.Collections.Specialized;

/// <summary>
/// A read-only list that projects each element of an underlying list with a selector when it is read
/// (see <see cref="ReadOnlyListExtensions.SelectList{T, U}"/>).
/// </summary>
/// <typeparam name="T">The type of the elements of the underlying list.</typeparam>
/// <typeparam name="U">The type of the projected elements.</typeparam>
internal sealed class SelectListWrapper<T, U> : IReadOnlyList<U>
{
    private readonly IReadOnlyList<T> _list;
    private readonly Func<T, U> _selector;

    public SelectListWrapper(IReadOnlyList<T> list, Func<T, U> selector)
    {
        _list = list ?? throw new ArgumentNullException(nameof(list));
        _selector = selector ?? throw new ArgumentNullException(nameof(selector));
    }

    public U this[int index] => _selector(_list[index]);

    public int Count => _list.Count;

    public IEnumerator<U> GetEnumerator()
    {
        for (var i = 0; i < _list.Count; i++)
        {
            yield return _selector(_list[i]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
