/*
 * Names a mutable Collection of IndexPair items and adds no behaviour of its own.
 */
using System.Collections.ObjectModel;

internal sealed class ItemCollection3 : Collection<IndexPair>
{
}
