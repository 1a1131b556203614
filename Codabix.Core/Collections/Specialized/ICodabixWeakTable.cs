/*
 * Disposable table contract limited to reference-type keys and values, whose GetValue takes a
 * callback mapping a key to a value.
 */
using System;

namespace Codabix.Collections.Specialized
{
    public delegate TValue CodabixWeakTableCreateValueCallback<TKey, TValue>(TKey key);

    public interface ICodabixWeakTable<TKey, TValue> : IDisposable where TKey : class where TValue : class
    {
        void Add(TKey key, TValue value);
        TValue GetValue(TKey key, CodabixWeakTableCreateValueCallback<TKey, TValue> createValueCallback);
    }
}
