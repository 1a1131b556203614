/*
 * Collects a node's historical values under its Id. Values starts as an empty list. A
 * CodabixNodeValue passed to Add is wrapped in a NodeValue using the property selector given at
 * construction, while a NodeValue is stored as given. No constructor here sets Status.
 */
using System.Collections.Generic;
using System.Linq;

namespace Codabix.Web;

public class ReadNodeValueHistoryResult : WebResult
{
    private string _id;
    private List<NodeValue> _values;
    private IEnumerable<ValuePropertyEnum> _propertySelector;

    public ReadNodeValueHistoryResult()
    {
        Values = new List<NodeValue>();
    }

    public ReadNodeValueHistoryResult(string id, IEnumerable<ValuePropertyEnum> properties = null) : this()
    {
        Id = id;
        // A null properties argument stores a null selector, which is then handed to every wrapped
        // value.
        PropertySelector(properties);
    }

    /// <summary>
    /// Replaces the empty list with a copy of values. A null values makes ToList throw
    /// ArgumentNullException.
    /// </summary>
    public ReadNodeValueHistoryResult(string id, IEnumerable<NodeValue> values) : this(id)
    {
        Values = values.ToList();
    }

    public string Id { get => _id; set => _id = value; }

    public List<NodeValue> Values { get => _values; set => _values = value; }

    private IEnumerable<ValuePropertyEnum> PropertySelector()
    {
        return _propertySelector;
    }

    private void PropertySelector(IEnumerable<ValuePropertyEnum> value)
    {
        _propertySelector = value;
    }

    public void Add(NodeValue value)
    {
        // If Values was set to null, the value is dropped without an error.
        Values?.Add(value);
    }

    public void Add(CodabixNodeValue value)
    {
        Values?.Add(new NodeValue(value, PropertySelector()));
    }
}
