/*
 * Flattens a children-changed notification into strings. The sender and each added or removed node
 * are reduced to the text of their identifier, cast to CodabixNodeQueryIdentifier. The second
 * constructor only unpacks the Codabix event args into the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Codabix.Web;

public class NodeChildrenChangedEventArgs : EventArgs
{
   private string node;
   private IReadOnlyList<string> added;
   private IReadOnlyList<string> removed;

   public NodeChildrenChangedEventArgs(ICodabixNode sender, IEnumerable<ICodabixNode> added, IEnumerable<ICodabixNode> removed)
   {
      // The cast throws if Identifier is not a CodabixNodeQueryIdentifier. A null identifier gives
      // a null string, and the same holds for entries in Added and Removed.
      Node = ((CodabixNodeQueryIdentifier)sender.Identifier)?.ToString();

      // The lists are copied eagerly, so later changes to the source sequences don't reach them.
      Added = new List<string>(added.Select(node => ((CodabixNodeQueryIdentifier)node.Identifier)?.ToString()));
      Removed = new List<string>(removed.Select(node => ((CodabixNodeQueryIdentifier)node.Identifier)?.ToString()));
   }

   public NodeChildrenChangedEventArgs(ICodabixNode sender, CodabixNodeChildrenChangedEventArgs eventArgs)
      : this(sender, eventArgs.Added, eventArgs.Removed)
   {
   }

   public string Node { get => node; set => node = value; }
   public IReadOnlyList<string> Added { get => added; set => added = value; }
   public IReadOnlyList<string> Removed { get => removed; set => removed = value; }
}
