/*
 * Turns Codabix nodes into JSON configuration objects for the REST configuration interface.
 * BuildConfigurationArray picks the nodes (one node, the descendants of a page node, or every
 * descendant of the root). CollectConfigObjects builds one config object per node through
 * CreateConfigNode, which fills metadata, value text from FormatNodeValue, the node URL from
 * BuildNodeUrl and a context-menu actions property. The project context then appends database
 * values and writes each object into a JObject. MoveNodeAfter reparents a node inside a
 * transaction, optionally keeping its sibling position, and TryVerifyAdminLogin checks a password
 * for the admin account only.
 */
using Codabix.Common;
using Codabix.Handlers.Configuration.DbConfig;
using Codabix.Handlers.Configuration.DbConfig.Customer;
using Codabix.Handlers.RestJsonInterface;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.AttachedNodeConfiguration;
using Codabix.Webapp;
using Lorvirix;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Codabix.Handlers.Configuration
{
   /// <summary>
   /// Handler for the REST configuration interface.
   /// </summary>
   public partial class ConfigurationHandler
   {
      private JArray BuildConfigurationArray(string host, string function, ProjectContext projectContext, ICodabixNodeSession session, bool includeValues, bool includeChildren, long? nodeId, long? pageId, ref DbConfig.Customer.Node startNode)
      {
         List<BasicConfigObject> configObjects;
         // This stays false in this method, so CollectConfigObjects never applies its folder-only
         // filter for these calls.
         bool forceFullObject = false;

         // nodeId wins over pageId; when neither is given, all descendants of the root node are
         // collected.
         if (nodeId != null)
         {
            var requestedNode = session.Resolve((CodabixNodeQueryIdentifier)nodeId.Value, false);
            // A null from Resolve means the id is unknown, which is reported as an
            // ArgumentException rather than an empty result.
            if (requestedNode == null)
               throw new ArgumentException("Node: " + nodeId + " not found!");

            configObjects = CollectConfigObjects(new List<TreeNode>() { requestedNode }, forceFullObject, function, ref startNode);
         }
         else if (pageId != null)
         {
            var requestedPageNode = session.Resolve((CodabixNodeQueryIdentifier)pageId.Value, false);
            if (requestedPageNode == null)
               throw new ArgumentException("Node: " + pageId + " not found!");

            configObjects = CollectConfigObjects(requestedPageNode.GetDescendants(), forceFullObject, function, ref startNode);
         }
         else
         {
            var nodes = session.GetRootNode().GetDescendants();
            configObjects = CollectConfigObjects(nodes, forceFullObject, function, ref startNode);
         }

         // The database pass covers the whole list once, before serialization, so joined values
         // are already on the objects when each one is written to its JObject below.
         if (DbConfig.Customer.Node.NeedToReadJoinObjectsFromDatabase(function))
         {
            // The connection lives only for this append and is disposed right after it.
            using (DbConnection dbc = Common.Database.OpenDbConnection(Common.DatabaseKind.Main, false, false, true))
               projectContext.GetObjectToReadValuesFromDatabase().AppendValueToConfig(dbc, configObjects, function);
         }

         var result = new JArray();
         // The JSON array keeps the order of configObjects, which follows the order of the input
         // nodes.
         for (int i = 0; i < configObjects.Count; i++)
         {
            var config = new JObject();
            projectContext.GetObjectToReadValuesFromDatabase().AppendValueToConfig(nodeManager, configObjects[i], config, function, host);
            result.Add(config);
         }
         
         return result;
      }

      /// <summary>
      /// Reads the base configuration for the given nodes.
      /// </summary>
      /// <returns>One <see cref="BasicConfigObject"/> for each delivered node.</returns>
      private List<BasicConfigObject> CollectConfigObjects(IReadOnlyList<ICodabixNode> allNodes, bool forceFullObject, string function, ref DbConfig.Customer.Node startNode)
      {
         var configObjects = new List<BasicConfigObject>();
         foreach (var n in allNodes)
         {
            // With forceFullObject set, every node that is not a folder is skipped.
            if (forceFullObject)
               if (!n.Type.IsFolderNode())
                  continue;

            var configObject = CreateConfigNode(n, function, true);
            // For ForLoadKey, CreateConfigNode still runs for each node, but nothing is added, so
            // the returned list is empty.
            if (function != Web.ForLoadKey)
               configObjects.Add(configObject);

            // For SelectedItemKey, startNode ends up as the object of the last node processed;
            // virtual properties come from the parent's attached configuration only when the
            // parent has one.
            if (function == Web.SelectedItemKey)
            {
               startNode = configObject;
               var pNode = n.Parent?.GetAttachedConfiguration();
               if (pNode != null)
                  BuildVirtualProperties(configObject, pNode, n);
            }
         }

         return configObjects;
      }

      internal DbConfig.Customer.Node CreateConfigNode(ICodabixNode node, string function, bool mustIncludeValue)
      {
         // With mustIncludeValue false, value, status and path all stay null; a node without a
         // value gets BadKey as its status.
         string value = mustIncludeValue ? FormatNodeValue(node, node.Value) : null;
         string valueStatus = mustIncludeValue ? (node.Value != null ? node.Value.Status.ToString() : Web.BadKey) : null;
         // The path is formatted like a value; a null path gives FormatNodeValue a null value and
         // so yields an empty string.
         string path = mustIncludeValue ? FormatNodeValue(null, node.Path == null ? null : new CodabixNodeValue(node.Path)) : null;

         JObject newValue = null;

         // Only for editing: blobs are serialized to JSON, flagged when the type is a password
         // blob, and array nodes get an object holding their URL; either one replaces the plain
         // text as currentValue.
         if (node.Value?.Value is CodabixBlob && function == Web.ForEditKey)
            newValue = RestJsonInterface.RestJsonInterface.SerializeBlob(node.Value.Value as CodabixBlob, true, node.Value.ValueType == CodabixTypes.PasswordBlob);
         else if (node.Type == CodabixNodeType.Array && function == Web.ForEditKey)
            newValue = new JObject(new JProperty(Web.ValueKeyName, BuildNodeUrl(node)));

         // The node is marked as under module control when a fieldbus is assigned to it.
         bool mustBeUpdateable = new NodeDescriptor(this, null, null, 50).HasFieldbusAssigned(node);

         var retVal = new DbConfig.Customer.Node
         {
            NodeBinding = node,
            token = node.Token,
            accessUrl = BuildNodeUrl(node),
            guid = node.Identifier.Global.ToString(),
            id = node.Identifier.Local,
            absoluteNodePath = node.GetNodePath().ToString(),
            parentId = node.Parent == null ? (long?)null : node.Parent.Identifier.Local,

            name = node.Name,
            description = node.Description,
            displayName = node.DisplayName,
            location = node.Location,
            maxValue = node.MaxValue,
            minValue = node.MinValue,
            hysteresis = node.Hysteresis,
            scalingFactor = node.ScalingFactor,
            scalingOffset = node.ScalingOffset,
            unit = node.Unit,
            format = node.Format,
            maxValueAge = node.MaxValueAge,
            historyOptions = (int)node.HistoryOptions,
            historyInterval = node.HistoryInterval ?? -1,
            historyResolution = node.HistoryResolution,
            maxHistoryValues = node.MaxHistoryValues == null ? null : (double?)node.MaxHistoryValues,
            maxHistoryAge = node.MaxHistoryAge == null ? null : (double?)node.MaxHistoryAge,
            position = node.Position,
            valueType = DbConfig.Customer.Node.GetConfigNodeTypeFromNodeType(node.Type, node.ValueType),
            path = path,
            currentValue = (object)newValue ?? value,
            currentValueStatus = valueStatus,
            virtualLinkDestinationNodeID = node.VirtualLinkDestination?.Identifier.Local,
            resolvedNodeId = node.Identifier.Local.ToInvariantString(),

            linkedId = node.VirtualLinkDestination?.Identifier.Local.ToInvariantString(),
            HasModuleControl = mustBeUpdateable, 
         };

         // displayName falls back to name, except for the SelectedItem, Access and Tree functions,
         // where a missing display name stays null.
         if (retVal.displayName == null && function != Web.SelectedItemKey && function != Web.ForAccessKey && function != Web.ForTreeKey)
            retVal.displayName = retVal.name;

         // The context menu actions of the node (own and inherited): run with the mode "contextmenu:" + guid.
         var actions = new NamedValueKey("actions", typeof(JArray), new MetadataAttribute { Kind = FieldKind.Actions, Views = new string[] { "tree", "treeexpand", "tree-value-update", null, "value-update" } });
         // Duplicate actions are removed with Distinct before each becomes a {guid, displayname}
         // object, with the guid in hyphenated "D" form.
         actions.Invoke(null, new JArray(NodeQueryHelpers.GetContextMenuActions(nodeManager, (TreeNode)node).Distinct().Select(a => new JObject { ["guid"] = a.Guid.ToString("D"), ["displayname"] = a.DisplayName })));
         retVal.VirtualProperties = new List<NamedValueKey> { actions };

      
         // valueNew is an empty value shaped like the node: an object for non-array class types,
         // an object with an empty value property for array nodes, and an empty string otherwise.
         if (node.ValueType?.IsArray == false && node.ValueType?.TypeCode == CodabixTypeCode.Class)
            retVal.valueNew = new JObject();
         else if (node.Type == CodabixNodeType.Array)
            retVal.valueNew = new JObject(new JProperty(Web.ValueKeyName, string.Empty));
         else
            retVal.valueNew = string.Empty;

         return retVal;
      }
     
      private string BuildNodeUrl(ICodabixNode node)
      {
         //Append the port only if it differs from the scheme's default
         string port = string.Empty;
         // endpoint holds the HTTPS flag, the host and the port. For example, HTTPS on 443 adds no
         // port, while HTTP on 8181 adds ":8181".
         if((endpoint.Item1 && endpoint.Item3 != 443) || (!endpoint.Item1 && endpoint.Item3 != 80))
            port = ":" + endpoint.Item3.ToInvariantString();
         string prefix = endpoint.Item1 ? "https://" : "http://";
         // The token is escaped with Uri.EscapeDataString, so "a/b" becomes "a%2Fb" and stays one
         // path segment.
         return $"{prefix}{endpoint.Item2}{port}{Customer.Rest.UrlPrefix}{Uri.EscapeDataString(node.Token)}";
      }

      internal static string FormatNodeValue(ICodabixNode node, CodabixNodeValue nodeValue)
      {
         // A missing value or a bad status gives an empty string, while a good status with null
         // content gives null, so callers can tell the two apart.
         if (nodeValue == null)
            return string.Empty;
         if (nodeValue.Status.IsBad())
            return string.Empty;
         if (nodeValue.Value == null)
            return null;

         string result;
         try
         {
            var value = nodeValue.Value;
            if (value is ICodabixArray array)
            {
               // At most 1000 elements are shown; for example, 1500 elements print the first 1000
               // followed by a "…" element. Null elements print as empty entries.
               var e = array.Cast<object>().Take(1000).Select(ElementToString);
               if (array.Count > 1000)
                  e = e.Append("…");
               result = "[" + string.Join(",", e) + "]";
            }
            else
               result = ElementToString(value);
         }
         catch (Exception e) when (e.CanCatch())
         {
            // Formatting failures become "Error: " text instead of escaping to the caller.
            result = "Error: " + e.Message;
         }

         // Longer text is cut to 9999 characters plus "…", so the result never exceeds 10000
         // characters.
         if (result?.Length > 10000)
            result = result.Substring(0, 9999) + "…";

         return result;

         string ElementToString(object element)
         {
            return element?.ToHumanReadableString();
         }
      }

      private TreeNode MoveNodeAfter(ICodabixNodeSession session, TreeNode node, TreeNode newParent, bool keepPosition)
      {
         // Walking up from newParent finds node if the target is node itself or one of its
         // descendants, which would create a cycle.
         for (TreeNode ancestor = newParent; ancestor != null; ancestor = ancestor.GetParent())
         {
            if (ancestor == node)
               throw new InvalidOperationException("A node cannot be moved into itself or one of its descendants.");
         }

         // A transaction is started only when none is active; otherwise transaction is null, and
         // committing is left to whoever owns the current one.
         using (ICodabixNodeLockTransaction transaction = session.CurrentTransaction == null ? session.BeginTransaction() : null)
         {
            TreeNode resultNode = CreateOrUpdateNode(session, node, newParent, true);

            // Position is restored only if keepPosition is set, the node is still attached and its
            // parent did not change.
            if (keepPosition && !resultNode.IsDetached() && resultNode.GetParent() == node.GetParent())
            {
               int index = -1;
               IReadOnlyList<TreeNode> children = newParent.GetChildren();
               for (int i = 0; i < children.Count; i++)
               {
                  if (children[i] == node)
                  {
                     index = i;
                     break;
                  }
               }

               if (index >= 0)
                  session.MoveNodes(new ICodabixNode[] { resultNode }, index + 1 < children.Count ? children[index + 1] : null);
            }

            transaction?.Commit();
            return resultNode;
         }
      }

      private static bool TryVerifyAdminLogin(string userName, string password, out byte[] passwordHash, out byte[] passwordSalt)
      {
         // Both arguments are required, and a null throws instead of returning false.
         if (userName == null || password == null)
            throw new ArgumentNullException();

         // Only the user name "admin", compared without regard to case, can succeed; every other
         // user returns false.
         if (string.Equals(userName, "admin", StringComparison.OrdinalIgnoreCase))
         {
            // The database returns the stored hash and salt together with a verification delegate,
            // which is applied to the given password.
            if (Common.Database.GetAdminLoginPasswordVerification(out byte[] hash, out byte[] salt)(password))
            {
               passwordHash = hash;
               passwordSalt = salt;
               return true;
            }
         }

         // On failure both outputs are null, so callers must check the return value before using
         // them.
         passwordHash = null;
         passwordSalt = null;
         return false;
      }
   }
}
