/*
 * Carries the settings of a value subscription request: the nodes, whether to create a
 * subscription, an optional interval and a force-update flag.
 */
using System.Collections.Generic;

namespace Codabix.Web;

public class NodeValueSubscriptionParameters
{
   private IEnumerable<string> nodes;
   /// <summary>
   /// CreateSubscription defaults to true, so a request that omits it still creates one.
   /// ForceUpdate defaults to false, and a null Interval means none was given.
   /// </summary>
   private bool createSubscription = true;
   private int? interval;
   private bool forceUpdate;

   public IEnumerable<string> Nodes { get => nodes; set => nodes = value; }
   public bool CreateSubscription { get => createSubscription; set => createSubscription = value; }
   public int? Interval { get => interval; set => interval = value; }
   public bool ForceUpdate { get => forceUpdate; set => forceUpdate = value; }
}
