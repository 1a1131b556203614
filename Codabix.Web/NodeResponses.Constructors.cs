using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Codabix.Web;

// Constructors and members of the node requests, results and responses that the node service controller uses
// beside the ones declared with the classes.

public partial class FindNodeResponse
{
    public FindNodeResponse()
    {
    }

    public FindNodeResponse(WebError error) : base(error)
    {
    }

    public FindNodeResponse(ReadNode node) : this(new FindNodeResult(node))
    {
    }
}

public partial class FindNodesResponse
{
    public FindNodesResponse()
    {
    }

    public FindNodesResponse(WebError error) : base(error)
    {
    }
}

public partial class FindNodesResult
{
    public FindNodesResult(IEnumerable<ICodabixNode> codabixNodes, int count, int offset, IEnumerable<NodePropertyEnum> properties = null)
        : base(codabixNodes, count, offset, properties)
    {
    }
}

public partial class ReadChildNodesResult
{
    public ReadChildNodesResult(IEnumerable<ICodabixNode> codabixNodes, int count, int offset, IEnumerable<NodePropertyEnum> properties = null)
        : base(codabixNodes, count, offset, properties)
    {
    }
}

public partial class LinkNodeResponse
{
    public LinkNodeResponse()
    {
    }
}

public partial class ReadNodesRequest
{
    /// <summary>
    /// Whether to fail the whole request if one of the nodes cannot be read (otherwise the nodes that could be read are returned with the errors).
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsSingleTransaction { get; set; }
}

public partial class ReadNodesResponse
{
    public ReadNodesResponse()
    {
    }
}

public partial class ReadNodeValuesResponse
{
    public ReadNodeValuesResponse()
    {
    }
}

public partial class ReadNodeValueResult
{
    public ReadNodeValueResult(string id, CodabixNodeValue value, IEnumerable<ValuePropertyEnum> properties)
        : this(id, new NodeValue(value, properties))
    {
    }
}

public partial class ReadNodeValueHistoryResponse
{
    public ReadNodeValueHistoryResponse()
    {
    }

    public ReadNodeValueHistoryResponse(WebError error) : base(error)
    {
    }

    public ReadNodeValueHistoryResponse(ReadNodeValueHistoryResult result) : base(result)
    {
    }
}

public partial class ReadNodesValueHistoryResponse
{
    public ReadNodesValueHistoryResponse()
    {
    }

    public ReadNodesValueHistoryResponse(WebError error)
    {
        Status = WebResponseStatus.Error;
        Error = error;
    }

    /// <summary>
    /// Creates the response from the history values read for each node.
    /// </summary>
    /// <param name="values">The node identifiers with the history values read for them.</param>
    /// <param name="limit">The maximum number of values returned per node.</param>
    /// <param name="skipFirst">Whether values at exactly <paramref name="start"/> are left out (an exclusive start).</param>
    /// <param name="timeInterval">The width in milliseconds of the time segments (counted back from <paramref name="end"/>) of which only the latest value is returned; 0 returns all values.</param>
    /// <param name="end">The end of the time range.</param>
    /// <param name="start">The start of the time range when values at exactly the start are to be left out, otherwise null.</param>
    /// <param name="properties">The value properties to return.</param>
    public ReadNodesValueHistoryResponse(IEnumerable<(string Id, IEnumerable<CodabixNodeValue> Values)> values, int limit, bool skipFirst,
        long timeInterval, DateTime end, DateTime? start, IEnumerable<ValuePropertyEnum> properties)
    {
        End = end;
        var results = new List<ReadNodeValueHistoryResult>();
        foreach (var (id, nodeValues) in values)
        {
            IEnumerable<CodabixNodeValue> ordered = nodeValues.OrderBy(value => value.Timestamp);
            if (skipFirst && start != null)
                ordered = ordered.Where(value => value.Timestamp != start.Value);
            if (timeInterval > 0)
            {
                ordered = ordered
                    .GroupBy(value => (end - value.Timestamp).Ticks / TimeSpan.FromMilliseconds(timeInterval).Ticks)
                    .Select(segment => segment.Last())
                    .OrderBy(value => value.Timestamp);
            }

            var list = ordered.ToList();
            var result = new ReadNodeValueHistoryResult(id, properties);
            foreach (var value in list.Take(limit))
                result.Add(value);
            results.Add(result);

            // The next page starts with the first value that was left out (the earliest over all nodes).
            if (list.Count > limit && (NextStart == null || list[limit].Timestamp < NextStart))
                NextStart = list[limit].Timestamp;
        }
        Result = results;
    }
}
