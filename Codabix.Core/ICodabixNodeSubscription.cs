/*
 * Subscription view of its nodes, optional interval and force-update flag.
 */
using System;
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixNodeSubscription
    {
        IEnumerable<ICodabixNode> Nodes { get; }
        Int32? Interval { get; }
        Boolean ForceUpdate { get; }
    }
}
