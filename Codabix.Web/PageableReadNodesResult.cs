/*
 * Builds one page of read results from a node sequence. TotalCount is the size of the whole
 * sequence. Up to count nodes starting at offset are wrapped as ReadValueNode for value nodes and
 * as ReadNode otherwise. NextOffset is set only when nodes remain after the page, and the status
 * is 200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Codabix.Web;

public abstract class PageableReadNodesResult : WebResult
{
   private List<ReadNode> nodes;
   private int? nextOffset;
   private int totalCount;

   public PageableReadNodesResult()
   {
      Status = 200;
   }

   public PageableReadNodesResult(IEnumerable<ICodabixNode> codabixNodes, int count, int offset, IEnumerable<NodePropertyEnum> properties = null) : this()
   {
      var codabixNodesCount = codabixNodes.Count();
      TotalCount = codabixNodesCount;

      // A count of zero or less means no page limit, so all nodes from offset onward are taken.
      if (count <= 0)
      {
         count = codabixNodesCount;
      }

      Nodes = new List<ReadNode>();

      // With 10 nodes, count 4 and offset 2, nodes 2 to 5 are read and NextOffset is 6. With
      // offset 8, nodes 8 and 9 are read, offset ends at 10, and NextOffset stays null. An offset
      // past the end gives an empty page.
      for (int i = 0; i < count && offset < codabixNodesCount; i++)
      {
         // Unless the sequence is a list, ElementAt enumerates from the start on each step, in
         // addition to the full pass made by Count.
         var codabixNode = codabixNodes.ElementAt(offset++);

         ReadNode readNode;

         if (codabixNode.Type == CodabixNodeType.Value)
         {
            readNode = new ReadValueNode(codabixNode, properties);
         }
         else
         {
            readNode = new ReadNode(codabixNode, properties);
         }

         Nodes.Add(readNode);
      }

      if (offset < codabixNodesCount)
      {
         NextOffset = offset;
      }
   }
   public List<ReadNode> Nodes { get => nodes; set => nodes = value; }

   public int? NextOffset { get => nextOffset; set => nextOffset = value; }

   public int TotalCount { get => totalCount; set => totalCount = value; }
}
