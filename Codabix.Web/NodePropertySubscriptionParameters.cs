/*
 * Carries the node identifiers for a property subscription request. Nodes stays null unless set.
 */
using System.Collections.Generic;

namespace Codabix.Web;

public class NodePropertySubscriptionParameters
{
   private IEnumerable<string> nodes;

   public IEnumerable<string> Nodes { get => nodes; set => nodes = value; }
}
