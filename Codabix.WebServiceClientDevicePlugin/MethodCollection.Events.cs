using System.Collections.Specialized;
using System.ComponentModel;

internal partial class MethodCollection
{
    private void RaiseRecursiveEvent(NotifyCollectionChangedRecursiveEventArgs e) => CollectionChangedRecursive?.Invoke(this, e);

    private void RaiseRecursiveEvent(PropertyChangedRecursiveEventArgs e) => PropertyChangedRecursive?.Invoke(this, e);

    private void RaiseRecursiveEvent(PropertyChangingRecursiveEventArgs e) => PropertyChangingRecursive?.Invoke(this, e);
}
