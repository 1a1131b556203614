using System.Diagnostics;
using System.Runtime.CompilerServices;
using Lorvirix;

namespace Codabix.Collections.Specialized;

/// <summary>
/// Represents a hashtable that maps weak references to object instances.
/// </summary>
/// <typeparam name="TKey">The type of keys in the dictionary. Must be a reference type.</typeparam>
/// <typeparam name="TValue">The type of values in the dictionary. Must be a reference type.</typeparam>
/// <remarks>
/// This class implements a hashtable that uses weak references to store keys and values,
/// allowing them to be garbage collected when no longer referenced elsewhere. The table
/// uses hash chains to handle collisions and includes a periodic cleanup mechanism to
/// remove collected entries.
/// </remarks>
/// <example>
/// <code>
/// // Create a weak table to cache computed values
/// var cache = new CodabixWeakTable&lt;object, string&gt;();
/// 
/// var key = new object();
/// var value = "Cached value";
/// 
/// // Add a key-value pair (doesn't prevent key GC)
/// cache.Add(key, value);
/// 
/// // Use GetValue to handle missing entries
/// var result = cache.GetValue(key, k => "Default value");
/// 
/// // Don't forget to dispose of the table when done
/// cache.Dispose();
/// </code>
/// </example>
public class CodabixWeakTable<TKey, TValue> : ICodabixWeakTable<TKey, TValue>
    where TKey : class
    where TValue : class
{
    /// <summary>
    /// Chains of weak key/value pairs, keyed by identity hash
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<int, List<(WeakReference<TKey> key, WeakReference<TValue> value)>> _table;
    
    /// <summary>
    /// Cleanup counter
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _cleanup;

    /// <summary>
    /// Initialize
    /// </summary>
    public CodabixWeakTable()
    {
        _table = new Dictionary<int, List<(WeakReference<TKey> key, WeakReference<TValue> value)>>();
        // The first sweep runs after 10 new entries.
        _cleanup = 10;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc/>
    public void Add(TKey key, TValue value)
    {
        // The value is checked before the lookup, because the callback below only hands it back.
        Guard.DenyNull(value, Resources.ParameterCannotBeNull);

        var add = false;
        
        // The callback runs only when no live pair exists. If the flag stays false, an entry
        // already existed and nothing was inserted.
        GetValue(key, k => { add = true; return value; });

        if(add == false)
        {
            throw new ArgumentException(Resources.CodabixWeakTable_ElementAlreadyRegistered);
        }
    }
    
    /// <inheritdoc/>
    public TValue GetValue(TKey key, CodabixWeakTableCreateValueCallback<TKey, TValue> createValueCallback)
    {
        // This public path always passes a callback, so the returned value is never null.
        Guard.DenyNull(createValueCallback);
        
        GetValue(key, out TValue? value, createValueCallback);
        
        return value!;
    }

    /// <summary>
    /// Application implemented disposal.
    /// </summary>
    /// <param name="disposing">True when called from Dispose.</param>
    protected virtual void Dispose(bool disposing) 
    {
    }
    
    /// <summary>
    /// Gets the existing value from table or creates a new one.
    ///
    /// In case, you don't pass a callback, the func returns null, when nothing was found, otherwise the existing value.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    /// <param name="createValueCallback">Optional callback that creates a new value</param>
    /// <returns>True, when an existing object was found or a new one was created, otherwise false.</returns>
    private bool GetValue(TKey key, out TValue? value, CodabixWeakTableCreateValueCallback<TKey, TValue>? createValueCallback)
    {
        Guard.DenyNull(key);
        
        // Identity hash. Colliding keys share a chain and are told apart by ReferenceEquals.
        var hash = RuntimeHelpers.GetHashCode(key);

        _table.TryGetValue(hash, out var chain);

        if(chain != null)
        {
            foreach(var item in chain)
            {
                // A pair matches only if both key and value are still alive. If the value was
                // collected while the key lives, a new pair is appended and the stale one stays
                // until a sweep.
                if(item.key.TryGetTarget(out var k) && ReferenceEquals(k, key) && item.value.TryGetTarget(out value))
                {
                    // Found existing key
                    return true;
                }
            }
        }

        // Lookup only: a miss returns false with a null value.
        if(createValueCallback == null)
        {
            value = null;
            return false;
        }
        
        // The callback runs before any chain is created. If it returns null or throws, the table
        // is unchanged.
        var newValue = createValueCallback(key) ?? throw new ArgumentNullException(Resources.GetValue_ValueCannotBeNull);

        // Add to table
        if(chain == null)
        {
            chain = new List<(WeakReference<TKey> key, WeakReference<TValue> value)>(2);
            
            _table.Add(hash, chain);
        }

        // Key and value are both held weakly, so the table keeps neither alive.
        chain.Add((new WeakReference<TKey>(key), new WeakReference<TValue>(newValue)));

        // Check for cleanup
        CheckCleanup();
        
        // Return value
        value = newValue;
        return true;
    }
    
    /// <summary>
    /// Do a clean-up cycle.
    /// </summary>
    private void CheckCleanup()
    {
        _cleanup--;

        if (_cleanup <= 0)
        {
            var active = 0;
            var removeChains = new List<int>();

            foreach (var kvp in _table)
            {
                // Cleanup table
                for (var i = kvp.Value.Count - 1; i >= 0; i--)
                {
                    // An entry is removed when either side has been collected, matching the lookup
                    // rule.
                    if (!kvp.Value[i].key.TryGetTarget(out var _) || !kvp.Value[i].value.TryGetTarget(out var _))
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
            
            // The next sweep comes after max(10, 25% of live entries) new entries. Example: 100
            // live entries give 25.
            _cleanup = Math.Max(10, active * 25 / 100);
        }
    }
}
