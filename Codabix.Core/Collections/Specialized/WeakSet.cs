using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Lorvirix;

namespace Codabix.Collections.Specialized;

/// <summary>
/// Represents a set that doesn't prevent objects from being garbage collected.
/// </summary>
/// <typeparam name="T">The type of objects that the set holds weak references to.</typeparam>
/// <remarks>
/// This class implements a weak reference set that allows objects to be garbage collected
/// even while they are in the set. The set uses a hash-based implementation to provide
/// efficient lookup operations.
/// </remarks>
/// <example>
/// This example shows how to use the <see cref="CodabixWeakSet{T}"/> class.
/// <code>
/// var weakSet = new CodabixWeakSet&lt;MyObject&gt;();
/// 
/// // Add objects to the set
/// var obj = new MyObject();
/// weakSet.Add(obj);
/// 
/// // Enumerate objects (only objects that are still alive are returned)
/// foreach (var item in weakSet)
/// {
///     Console.WriteLine(item);
/// }
/// 
/// // Remove specific object
/// weakSet.Remove(obj);
/// </code>
/// </example>
public class CodabixWeakSet<T> : IEnumerable<T>
    where T : class
{
    /// <summary>
    /// Chains of weak references, keyed by identity hash
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<int, List<WeakReference<T>>> _table;
    
    /// <summary>
    /// Cleanup counter
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _cleanup;
    
    /// <summary>
    /// Initialize
    /// </summary>
    public CodabixWeakSet()
    {
        // Identity hash to the chain of objects sharing it. Distinct objects can collide, so each
        // entry holds a list.
        _table = new Dictionary<int, List<WeakReference<T>>>();
        // The first sweep of collected references runs after 10 adds.
        _cleanup = 10;
    }

    /// <summary>
    /// Add an element.
    /// </summary>
    /// <param name="value">New element</param>
    /// <exception cref="ArgumentException">In this case, you tried to add the same object twice.</exception>
    public void Add(T value)
    {
        // The chain is created before the duplicate check. A throw can only happen when the chain
        // already has an entry, so no empty chain is left behind.
        var (chain, hash) = GetChain(value, create: true);

        // Never add the same object more than once
        foreach(var existing in chain!)
        {
            // Reference identity, not Equals, decides membership. A collected entry cannot match a
            // live value.
            if(existing.TryGetTarget(out T? item) && ReferenceEquals(item, value))
            {
                throw new ArgumentException(Resources.CodabixWeakSet_ElementAlreadyInSet);
            }
        }
        
        chain.Add(new WeakReference<T>(value));
        
        // Only Add counts toward the next sweep. Remove does not.
        CheckCleanup();
    }
    
    /// <inheritdoc/>
    public IEnumerator<T> GetEnumerator()
    {
        foreach(var chain in _table.Values)
        {
            foreach(var weakRef in chain)
            {
                // Collected targets are skipped, so the items yielded can shrink without any
                // Remove.
                if(weakRef.TryGetTarget(out T? item))
                {
                    yield return item;
                }
            }
        }
    }
    
    /// <summary>
    /// Remove an item from table.
    /// </summary>
    /// <param name="value">Item</param>
    /// <returns>When element existed, remove it and return true.</returns>
    public bool Remove(T value)
    {
        // create: false keeps removal of an absent value from adding an empty chain.
        var (chain, hash) = GetChain(value, create: false);
        var removed = false;
        
        if(chain != null)
        {
            for (var i = 0; i < chain.Count; i++)
            {
                if (chain[i].TryGetTarget(out T? item) && ReferenceEquals(item, value))
                {
                    chain.RemoveAt(i);
                    removed = true;
                    // Add allows at most one live entry per object, so the first match is the only
                    // one.
                    break;
                }
            }

            // Dropping an emptied chain keeps _table from holding keys with no entries.
            if (chain.Count == 0)
            {
                _table.Remove(hash);
            }
        }

        return removed;
    }
    
    /// <inheritdoc/>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Get chain for hash value.
    /// </summary>
    /// <param name="key">Hash value</param>
    /// <param name="create">Create table entry when not found</param>
    /// <returns>Chain or null when not found</returns>
    private (List<WeakReference<T>>? chain, int hash) GetChain(T key, bool create)
    {
        Guard.DenyNull(key, Resources.ParameterCannotBeNull);

        // Compute hash
        var hash = RuntimeHelpers.GetHashCode(key);
        
        // Try to find chain
        _table.TryGetValue(hash, out var chain);

        if(chain == null && create)
        {
            // Create new chain
            chain = new List<WeakReference<T>>(2);
            _table.Add(hash, chain);
        }
        
        return (chain, hash);
    }

    /// <summary>
    /// Do a clean-up cycle.
    /// </summary>
    private void CheckCleanup()
    {
        _cleanup--;

        // A sweep removes dead references and empty chains, then sets the next threshold.
        if (_cleanup <= 0)
        {
            var active = 0;
            // Empty chain keys are collected here and removed only after the loop over _table
            // ends.
            var removeChains = new List<int>();

            foreach (var kvp in _table)
            {
                // Cleanup table
                for (var i = kvp.Value.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards so RemoveAt does not shift entries not yet visited.
                    if (!kvp.Value[i].TryGetTarget(out T? _))
                    {
                        kvp.Value.RemoveAt(i);
                    }
                }
                
                // Remove empty chains
                if(kvp.Value.Count == 0)
                {
                    removeChains.Add(kvp.Key);
                }
                
                // Count entries
                active += kvp.Value.Count;
            }
            
            // Remove empty chains
            foreach(var hash in removeChains)
            {
                _table.Remove(hash);
            }
            
            // The next sweep comes after max(10, 25% of live entries) adds. Example: 100 live
            // entries give 25, and 20 give 10.
            _cleanup = Math.Max(10, active * 25 / 100);
        }
    }
}
