/*
 * Runs a batch JSON request against the node tree and returns one JSON result object per operation
 * key present in the request. ExecuteRequestAsync collects the operations and resolves the user
 * context, then runs every item of every operation inside a single write-locked node session.
 * Read-type items are turned into node reports by BuildNodeReportAsync. That method fixes the
 * node's path and hands off to the recursive BuildNodeValuesAsync, which emits properties, values,
 * history and children. Failures are caught per item, so one bad item is reported in place without
 * stopping the rest of the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codabix.Engine;
using Codabix.Plugin;
using Newtonsoft.Json.Linq;
using Lorvirix;

#pragma warning disable CA1863
#pragma warning disable CA1849

#region Handler class

namespace Codabix.Handlers.RestJsonInterface
{
    public static partial class RestJsonInterface
    {
        #region Internal methods

        /// <summary>
        /// Returns an ApiResult wrapping a JObject keyed by operation name, each holding an item
        /// results array and an operation-level error object. Operations are processed in
        /// lookupKeys order, not in the order they appear in the request. When userContext is null
        /// the caller is authenticated from the request itself.
        /// </summary>
        internal static async Task<ApiResult> ExecuteRequestAsync(JObject request, UserContext? userContext)
        {
            var userService = CodabixEngine.GetServiceHost().GetServices<UserService>().First();

            var response = new JObject();
            // Captured once, so every write item that omits a timestamp in this request gets the
            // same time.
            var now = DateTime.UtcNow;
            // Pairs of operation key and its items, filled before any session is opened so that
            // size errors reject the request without taking a lock.
            var operations = new List<(string, JArray)>();

            // Keys absent from the request are skipped, so a request with none of the lookupKeys
            // yields an empty response object.
            foreach (string key in lookupKeys)
            {
                if (!request.TryGetValue(key, out JToken? token))
                {
                    continue;
                }

                // A single non-array token is wrapped into a one-element array, so one item and a
                // list of items are both accepted.
                JArray? items = token as JArray;
                if (items == null)
                {
                    items = new JArray(token);
                }

                // Each operation may carry at most 500 items. Exceeding this throws before any
                // work is done, and the exception is not caught here, so the whole request fails.
                if (items.Count > 500)
                {
                    throw new ArgumentException(
                        $"{StringTable.GetString2(-1202323941)}{key}{StringTable.GetString2(-1202323932)}{NumberExtensions.ToInvariantString(500)}{StringTable.GetString2(-1202323760)}");
                }

                operations.Add((key, items));
            }

            // The context is resolved in order: the passed-in context, then AuthenticateUser on
            // the request, then ResolveUserScope, which needs the open session.
            var context = userContext;
            if (context == null)
            {
                context = AuthenticateUser(request, userService);
            }

            var nodeService = CodabixEngine.GetServiceHost().GetServices<NodeService>().First();

            // One session with a write lock covers all operations, so reads see the effects of
            // earlier writes, creates and deletes in the same request. Disposing it at the end of
            // the block releases the lock.
            using (var session = await nodeService.OpenSessionAsync(CodabixNodeLockMode.Write, CodabixNodeLockAccessLevel.Normal))
            {
                if (context == null)
                {
                    context = ResolveUserScope(request, session);
                }

                // An unscoped context is replaced by one rooted at the session's root node, so
                // later code can rely on GetRootNode.
                if (context.IsUnscoped())
                {
                    context = new UserContext(session.GetRootNode());
                }

                // The access map is built only for a context with a user. It stays null otherwise,
                // and the child traversal below then skips per-node access inheritance.
                IReadOnlyDictionary<long, (bool, CodabixUserGroupAccessType)>? accessMap = null;
                if (context.GetUser() is not null)
                {
                    accessMap = BuildAccessMap(context.GetUser(), session);
                }

                foreach ((string operation, JArray items) in operations)
                {
                    var operationResult = new JObject();
                    var results = new JArray();

                    // The operation result is attached to the response before its items run, so
                    // even an operation whose items all fail is present in the output.
                    response[operation] = operationResult;
                    operationResult[StringTable.GetString2(-1202369220)] = results;

                    bool success = true;

                    // Successful write, create, update and delete items leave itemResult null, so
                    // the results array holds only read reports and failed items.
                    for (int i = 0; i < items.Count; i++)
                    {
                        // This cast sits outside the try block. An item that is not a JSON object
                        // therefore throws out of the whole request instead of producing an
                        // item-level error.
                        var item = (JObject)items[i];
                        JObject? itemResult = null;

                        try
                        {
                            JToken? value;

                            // Three operation keys share the node report path. They differ only in
                            // whether children are read and whether details are included.
                            if (operation == StringTable.GetString2(-1202323744)
                                || operation == StringTable.GetString2(-1202323734)
                                || operation == StringTable.GetString2(-1202323719))
                            {
                                item.TryGetValue(StringTable.GetString2(-1202323838), out JToken? depthToken);
                                // The && binds tighter than ||, so children are read for the
                                // second key always and for the third key only when the item has a
                                // depth property. For example, a third-key item without that
                                // property reads the node alone.
                                bool readChildren = operation == StringTable.GetString2(-1202323734)
                                    || operation == StringTable.GetString2(-1202323719) && depthToken is not null;

                                var node = ResolveTargetNode(session, context, accessMap, CodabixUserGroupAccessType.Read, item, false,
                                    out CodabixNodePath nodePath, out var access);

                                // Defaults give a single current value with no time window and no
                                // age limit.
                                int maximumValues = 1;
                                int? maximumDepth = null;
                                DateTime? minimumTimestamp = null;
                                DateTime? maximumTimestamp = null;
                                int? maximumAge = null;
                                bool readValue = false;

                                // A max-age property switches to reading fresh current values and
                                // skips the history parameters entirely. A JSON null here still
                                // sets readValue, with a null age.
                                if (item.TryGetValue(StringTable.GetString2(-1202323819), out value))
                                {
                                    maximumAge = (int?)value;
                                    readValue = true;
                                }
                                else if (!readChildren)
                                {
                                    // History parameters are honoured only when neither max-age
                                    // nor child reading is requested.
                                    if (item.TryGetValue(StringTable.GetString2(-1202327858), out value))
                                    {
                                        maximumValues = (int)value;
                                    }

                                    // The count must lie in 0 to 500. Zero and one both fall
                                    // through to the current-value branch in BuildNodeValuesAsync,
                                    // because history is only queried above one.
                                    if (maximumValues < 0 || maximumValues > 500)
                                    {
                                        throw new ArgumentException(
                                            $"{StringTable.GetString2(-1202323809)}{500}{StringTable.GetString2(-1202379972)}");
                                    }

                                    // A timestamp property that is present but JSON null is
                                    // ignored rather than cast. Values are Unix milliseconds
                                    // converted to UTC.
                                    if (item.TryGetValue(StringTable.GetString2(-1202323638), out value) && ((long?)value).HasValue)
                                    {
                                        minimumTimestamp = DateTimeOffset.FromUnixTimeMilliseconds((long)value).UtcDateTime;
                                    }

                                    if (item.TryGetValue(StringTable.GetString2(-1202323625), out value) && ((long?)value).HasValue)
                                    {
                                        maximumTimestamp = DateTimeOffset.FromUnixTimeMilliseconds((long)value).UtcDateTime;
                                    }
                                }

                                // The depth is only taken when it is a non-null JSON value. A null
                                // depth leaves maximumDepth null, which the recursion treats as no
                                // limit at all.
                                if (readChildren && (depthToken as JValue)?.Value != null)
                                {
                                    maximumDepth = (int)depthToken!;
                                }

                                // The last argument turns details off only for the third read key,
                                // which then reports just id, name, values and children.
                                itemResult = await BuildNodeReportAsync(nodeService, session, context, accessMap, access, node,
                                    context.GetRootNode(), nodePath, maximumValues, minimumTimestamp, maximumTimestamp, maximumAge,
                                    readValue, readChildren, maximumDepth, operation != StringTable.GetString2(-1202323719));
                            }
                            else if (operation == StringTable.GetString2(-1202323618))
                            {
                                // The write branch requires ReadWrite access on the target node.
                                // It returns no item result on success.
                                var node = ResolveTargetNode(session, context, accessMap, CodabixUserGroupAccessType.ReadWrite, item, false,
                                    out _, out _);

                                // Status code defaults to 0 and timestamp to the request's
                                // captured time, both overridable per item.
                                int statusCode = 0;
                                if (item.TryGetValue(StringTable.GetString2(-1202323608), out value))
                                {
                                    statusCode = (int)value;
                                }

                                long timestamp = new DateTimeOffset(now).ToUnixTimeMilliseconds();
                                if (item.TryGetValue(StringTable.GetString2(-1202323597), out value))
                                {
                                    timestamp = (long)value;
                                }

                                // Each optional boolean maps null to Default, true to Enabled and
                                // false to Disabled in the write tuple below.
                                bool? firstOption = (bool?)item[StringTable.GetString2(-1202323590)];
                                bool? secondOption = (bool?)item[StringTable.GetString2(-1202323693)];
                                JToken? valueToken = item[StringTable.GetString2(-1202323669)];

                                // A node without a value type cannot take a value, so the write is
                                // refused before any conversion.
                                if (node.GetValueType() == null)
                                {
                                    throw new ArgumentException(StringTable.GetString2(-1202323662));
                                }

                                // The JSON value is converted to the node's own value type. A
                                // conversion failure surfaces as this item's error.
                                object nodeValue = ConvertJsonValue(valueToken, node.GetValueType());

                                var writeTuple = new CodabixWriteNodeValueTuple(
                                    node,
                                    new CodabixNodeValue(nodeValue, (CodabixNodeValueStatusCode)statusCode,
                                        DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime),
                                    null,
                                    firstOption == null ? CodabixWriteNodeValueOption.Default
                                        : firstOption.Value ? CodabixWriteNodeValueOption.Enabled : CodabixWriteNodeValueOption.Disabled,
                                    secondOption == null ? CodabixWriteNodeValueOption.Default
                                        : secondOption.Value ? CodabixWriteNodeValueOption.Enabled : CodabixWriteNodeValueOption.Disabled);

                                // Exactly one tuple is written, so the result has one status at
                                // index 0.
                                var statuses = await session.WriteNodeValuesAsync(new[] { writeTuple });
                                CodabixNodeValueStatus? status = statuses[0];

                                // A bad status becomes an exception so it lands in the item error
                                // path. The fallback message is used when the status has no text.
                                if (status.HasValue && status.Value.IsBad())
                                {
                                    throw new Exception(status.Value.StatusText ?? StringTable.GetString2(-1202323485));
                                }
                            }
                            else if (operation == StringTable.GetString2(-1202323475) || operation == StringTable.GetString2(-1202324410))
                            {
                                // Create and update share one branch. Create builds a new node
                                // under the parent, and update assigns the structure to an
                                // existing target.
                                bool create = operation == StringTable.GetString2(-1202323475);

                                // The parent is resolved with the flag set to true, whereas the
                                // update target below uses false. Both require ReadWrite access.
                                var parentNode = ResolveTargetNode(session, context, accessMap, CodabixUserGroupAccessType.ReadWrite, item, true,
                                    out _, out _);

                                TreeNode? targetNode = null;
                                if (!create)
                                {
                                    targetNode = ResolveTargetNode(session, context, accessMap, CodabixUserGroupAccessType.ReadWrite, item, false,
                                        out _, out _);
                                }

                                var structure = new CodabixNodeStructure();

                                // The parent identifier is set only when the item names a parent
                                // under either of two keys. Otherwise the structure leaves the
                                // parent untouched.
                                if (item.ContainsKey(StringTable.GetString2(-1202324267)) || item.ContainsKey(StringTable.GetString2(-1202323464)))
                                {
                                    structure.ParentIdentifier = (CodabixNodeQueryIdentifier)parentNode?.Identifier;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202324076), out value))
                                {
                                    // Only the last element of the given path is used as the node
                                    // name. The parent comes from the separate resolution above.
                                    var namePath = new CodabixNodePath((string)value!);
                                    structure.Name = namePath.PathElements[namePath.PathElements.Count - 1];
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202324040), out value))
                                {
                                    string? typeName = (string?)value;
                                    CodabixNodeType? nodeType = null;

                                    // The node type is found by reverse lookup over nodeTypeNames.
                                    // An unknown or null name throws as an item error.
                                    foreach (var entry in nodeTypeNames)
                                    {
                                        if (entry.Value == typeName)
                                        {
                                            nodeType = entry.Key;
                                            break;
                                        }
                                    }

                                    if (!nodeType.HasValue)
                                    {
                                        throw new ArgumentException(string.Concat(StringTable.GetString2(-1202323582), typeName,
                                            StringTable.GetString2(-1202358316)));
                                    }

                                    structure.Type = nodeType.Value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202323901), out value))
                                {
                                    string? valueTypeName = (string?)value;
                                    // A trailing array suffix is stripped and remembered. For
                                    // example, "X" followed by the suffix looks up "X" and builds
                                    // an array type of that code.
                                    bool isArray = valueTypeName?.EndsWith(StringTable.GetString2(-1202324083), StringComparison.Ordinal) ?? false;

                                    if (isArray)
                                    {
                                        valueTypeName = valueTypeName!.Substring(0,
                                            valueTypeName.Length - StringTable.GetString2(-1202324083).Length);
                                    }

                                    CodabixType? valueType = null;

                                    foreach (var entry in typeCodeNames)
                                    {
                                        if (entry.Value == valueTypeName)
                                        {
                                            valueType = CodabixType.GetType(entry.Key, isArray);
                                            break;
                                        }
                                    }

                                    // A null type name is accepted and sets ValueType to null,
                                    // whereas an unmatched non-null name throws.
                                    if (valueType == null && valueTypeName != null)
                                    {
                                        throw new ArgumentException(string.Concat(StringTable.GetString2(-1202323543), valueTypeName,
                                            StringTable.GetString2(-1202358316)));
                                    }

                                    structure.ValueType = valueType;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202323875), out value))
                                {
                                    bool readValueHistory = ((bool?)value).GetValueOrDefault();
                                    // True selects the combined options value 7, and false or null
                                    // selects None.
                                    structure.HistoryOptions = readValueHistory ? (CodabixNodeHistoryOptions)7 : CodabixNodeHistoryOptions.None;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202323868), out value))
                                {
                                    structure.HistoryInterval = (int?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202323858), out value))
                                {
                                    structure.HistoryResolution = (double?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202324065), out value))
                                {
                                    structure.DisplayName = (string?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202324058), out value))
                                {
                                    structure.Description = (string?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202324047), out value))
                                {
                                    structure.Location = (string?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202324421), out value))
                                {
                                    structure.Guid = Guid.Parse((string)value!);
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202358628), out value))
                                {
                                    // The path is converted using the target's effective path
                                    // type. On create there is no target, so the effective type is
                                    // derived from null.
                                    CodabixType pathType = ICodabixNode.GetEffectivePathType(targetNode?.GetPathType());
                                    structure.Path = ConvertJsonValue(value, pathType);
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202323848), out value))
                                {
                                    structure.MinValue = (double?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202323966), out value))
                                {
                                    structure.MaxValue = (double?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202365674), out value))
                                {
                                    structure.Unit = (string?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202365661), out value))
                                {
                                    structure.Format = (string?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202365586), out value))
                                {
                                    structure.ScalingFactor = (double?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202365694), out value))
                                {
                                    structure.ScalingOffset = (double?)value;
                                }

                                if (item.TryGetValue(StringTable.GetString2(-1202365650), out value))
                                {
                                    structure.MaxValueAge = (int?)value;
                                }

                                // The final argument false is passed to both Resolve and Assign.
                                // Neither call's result is used, so success adds nothing to the
                                // results array.
                                if (create)
                                {
                                    session.Resolve(structure, false);
                                }
                                else
                                {
                                    session.Assign((CodabixNodeQueryIdentifier)targetNode!.Identifier, structure, false);
                                }
                            }
                            else if (operation == StringTable.GetString2(-1202339758))
                            {
                                // When no node resolves, delete falls back to the context's root
                                // node. Only if that is also null does the item fail.
                                var node = ResolveTargetNode(session, context, accessMap, CodabixUserGroupAccessType.ReadWrite, item, false,
                                    out _, out _) ?? context.GetRootNode();

                                if (node == null)
                                {
                                    throw new Exception(StringTable.GetString2(-1202339743));
                                }

                                session.DeleteNode((CodabixNodeQueryIdentifier)node.Identifier);
                            }
                        }
                        catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
                        {
                            // The failed item echoes the request item itself, so the client sees
                            // its own input with an error attached.
                            itemResult = item;

                            // Item errors carry code -1 and the exception message.
                            var error = new JObject(
                                new JProperty(StringTable.GetString2(-1202327559), -1),
                                new JProperty(StringTable.GetString2(-1202339838), ex.Message));

                            // Replacing an existing error property keeps the item from carrying a
                            // stale or duplicate error, since JObject.Add throws on a duplicate
                            // name.
                            if (itemResult.TryGetValue(StringTable.GetString2(-1202339823), out JToken? existingError))
                            {
                                existingError.Replace(error);
                            }
                            else
                            {
                                itemResult.Add(StringTable.GetString2(-1202339823), error);
                            }

                            // Only the first failure writes the operation-level error. A second
                            // Add of the same property would throw, and later failures are visible
                            // per item anyway.
                            if (success)
                            {
                                operationResult.Add(StringTable.GetString2(-1202339823), new JObject(
                                    new JProperty(StringTable.GetString2(-1202327559), -1),
                                    new JProperty(StringTable.GetString2(-1202339838),
                                        string.Concat(StringTable.GetString2(-1202339813), ex.Message))));
                            }

                            success = false;
                        }

                        if (itemResult != null)
                        {
                            results.Add(itemResult);
                        }
                    }

                    // An operation with no failures gets an error object with code 0, so every
                    // operation result carries exactly one error property.
                    if (success)
                    {
                        operationResult.Add(StringTable.GetString2(-1202339823),
                            new JObject(new JProperty(StringTable.GetString2(-1202327559), 0)));
                    }
                }
            }

            return new ApiResult(response);
        }

        /// <summary>
        /// Settles the path reported for the node and then starts the recursive report at depth 0.
        /// When no path was given and a root is set, the node is re-found below that root so the
        /// path is relative to the user's scope.
        /// </summary>
        private static async Task<JObject> BuildNodeReportAsync(NodeService nodeService, ICodabixNodeSession session,
            UserContext userContext, IReadOnlyDictionary<long, (bool, CodabixUserGroupAccessType)>? accessMap,
            (CodabixUserGroupAccessType, CodabixUserGroupAccessType) access, TreeNode node, TreeNode? rootNode,
            CodabixNodePath? nodePath, int maximumValues, DateTime? minimumTimestamp, DateTime? maximumTimestamp,
            int? maximumAge, bool readValue, bool readChildren, int? maximumDepth, bool includeDetails)
        {
            var path = new List<string>();

            if (nodePath is null)
            {
                // A node that is itself the root keeps an empty path. Any other node is searched
                // for by local id beneath the root.
                if (rootNode != null && !ReferenceEquals(node, rootNode))
                {
                    long? nodeId = node.GetLocalId();
                    // This re-lookup also confirms the node lies inside the root's subtree. If it
                    // does not, the search yields null and the request item fails.
                    node = rootNode.FindDescendant((CodabixNodeQueryIdentifier)nodeId.Value, out CodabixNodePath resolvedPath, null, false);

                    if (node == null)
                    {
                        throw new InvalidOperationException(
                            $"{StringTable.GetString2(-1202324018)}{nodeId}{StringTable.GetString2(-1202323988)}{rootNode.GetLocalId()}{StringTable.GetString2(-1202379972)}");
                    }

                    nodePath = resolvedPath;
                }
                else if (rootNode == null)
                {
                    // Without a root the absolute node path is used.
                    nodePath = node.GetNodePath();
                }
            }

            if (nodePath is not null)
            {
                path.AddRange(nodePath.PathElements);
            }

            // The tuple from ResolveTargetNode is split so the recursion can adjust read and write
            // levels per child.
            var (readAccessType, writeAccessType) = access;

            return await BuildNodeValuesAsync(nodeService, session, userContext, accessMap, node, readAccessType, writeAccessType,
                maximumValues, minimumTimestamp, maximumTimestamp, maximumAge, readValue, readChildren, maximumDepth,
                includeDetails, 0, path);
        }

        /// <summary>
        /// Builds one node's JSON and recurses into children when readChildren is set. The shared
        /// path list is pushed and popped around each child, so every node's name property is its
        /// path relative to the report start. Children are called with readValue false and no max
        /// age, because the top-level call reads all collected values in one batch.
        /// </summary>
        private static async Task<JObject> BuildNodeValuesAsync(NodeService nodeService, ICodabixNodeSession session,
            UserContext userContext, IReadOnlyDictionary<long, (bool, CodabixUserGroupAccessType)>? accessMap, ICodabixNode node,
            CodabixUserGroupAccessType readAccessType, CodabixUserGroupAccessType writeAccessType, int maximumValues,
            DateTime? minimumTimestamp, DateTime? maximumTimestamp, int? maximumAge, bool readValue, bool readChildren,
            int? maximumDepth, bool includeDetails, int depth, List<string> path)
        {
            // Holds maximumDepth. A null limit makes every depth comparison below false, so the
            // whole subtree is expanded.
            var depthLimit = new DepthLimit();
            depthLimit.Limit = maximumDepth;

            JObject response;

            // A node without an identifier yields only an id property set to null, but its
            // children are still processed below.
            if (node.Identifier == null)
            {
                response = new JObject(new JProperty(StringTable.GetString2(-1202369265), null));
            }
            else
            {
                // Throws KeyNotFoundException if the node's type or type code is missing from the
                // name tables, which surfaces as an item error.
                string typeName = nodeTypeNames[node.Type];
                string? valueTypeName = node.ValueType != null
                    ? string.Concat(typeCodeNames[node.ValueType.TypeCode],
                        node.ValueType.IsArray ? StringTable.GetString2(-1202324083) : string.Empty)
                    : null;

                // The path list is rendered through CodabixNodePath, so the root of the report has
                // the string form of an empty path.
                response = new JObject(
                    new JProperty(StringTable.GetString2(-1202369265), node.Identifier.Local),
                    new JProperty(StringTable.GetString2(-1202324076), new CodabixNodePath(path).ToString()));

                if (includeDetails)
                {
                    response[StringTable.GetString2(-1202324267)] = node.Parent?.Identifier.Local;
                    response[StringTable.GetString2(-1202324065)] = node.DisplayName;
                    response[StringTable.GetString2(-1202324058)] = node.Description;
                    response[StringTable.GetString2(-1202324047)] = node.Location;

                    response[StringTable.GetString2(-1202324040)] = typeName;
                    response[StringTable.GetString2(-1202323901)] = valueTypeName;

                    // The writable flag reflects the effective write access inherited down to this
                    // node.
                    response[StringTable.GetString2(-1202323892)] = writeAccessType >= CodabixUserGroupAccessType.ReadWrite;

                    response[StringTable.GetString2(-1202323875)] = ((int)node.HistoryOptions & 5) == 5;
                    if (node.HistoryInterval.HasValue)
                    {
                        response[StringTable.GetString2(-1202323868)] = node.HistoryInterval;
                    }

                    if (node.HistoryResolution.HasValue)
                    {
                        response[StringTable.GetString2(-1202323858)] = node.HistoryResolution;
                    }

                    // Only set optional properties are emitted. Absent fields are omitted rather
                    // than written as null.
                    if (node.Path != null)
                    {
                        response[StringTable.GetString2(-1202358628)] =
                            ConvertToJsonWithType(node.Path, ICodabixNode.GetEffectivePathType(node.PathType));
                    }

                    if (node.MinValue.HasValue)
                    {
                        response[StringTable.GetString2(-1202323848)] = node.MinValue.Value;
                    }

                    if (node.MaxValue.HasValue)
                    {
                        response[StringTable.GetString2(-1202323966)] = node.MaxValue.Value;
                    }

                    if (node.Unit != null)
                    {
                        response[StringTable.GetString2(-1202365674)] = node.Unit;
                    }

                    if (node.Format != null)
                    {
                        response[StringTable.GetString2(-1202365661)] = node.Format;
                    }

                    if (node.ScalingFactor.HasValue)
                    {
                        response[StringTable.GetString2(-1202365586)] = node.ScalingFactor;
                    }

                    if (node.ScalingOffset.HasValue)
                    {
                        response[StringTable.GetString2(-1202365694)] = node.ScalingOffset;
                    }

                    if (node.MaxValueAge.HasValue)
                    {
                        response[StringTable.GetString2(-1202365650)] = node.MaxValueAge;
                    }
                }

                var historyToken = new JArray();
                response.Add(StringTable.GetString2(-1202323956), historyToken);

                // History is queried only when more than one value is requested and the node's
                // history options include the read mask. Otherwise at most the current value is
                // reported.
                if (maximumValues > 1 && EnumExtensions.IsSet(node.HistoryOptions, CodabixNodeHistoryOptions.MaskRead))
                {
                    var reader = new NodeValueReader();

                    // Capped at 100000 here, although items entering from ExecuteRequestAsync are
                    // already limited to 500.
                    maximumValues = Math.Min(maximumValues, 100000);
                    reader.StoredValues = nodeService.GetValueStore().QueryStoredValues(node, minimumTimestamp, maximumTimestamp,
                        maximumValues, false);
                    reader.LoadedValues = null;

                    // Loading runs through the current NodeStore's ExecuteAsync, and LoadedValues
                    // is read only after that call completes.
                    await NodeStore.GetCurrent().ExecuteAsync(new Func<Task>(reader.LoadValuesAsync));

                    foreach (var value in reader.LoadedValues)
                    {
                        historyToken.Add(NodeValueToJson(value));
                    }
                }
                else
                {
                    // With readValue set, the node and, when reading children, its descendants
                    // within the depth limit are read in one call honouring maxAge. The recursive
                    // calls then just report the refreshed node.Value.
                    if (readValue)
                    {
                        var collector = new ChildCollector();
                        collector.Children = new List<ICodabixNode> { node };

                        if (readChildren)
                        {
                            CollectChildren(node, depth, depthLimit.Limit, collector.Children);
                        }

                        await session.ReadNodeValuesAsync(collector.Children, maximumAge);
                    }

                    // Reports the cached current value. A node with no value gets an empty values
                    // array rather than a missing property.
                    var currentValue = node.Value;
                    if (currentValue != null)
                    {
                        historyToken.Add(NodeValueToJson(currentValue));
                    }
                }
            }

            if (readChildren)
            {
                JToken? childrenToken;

                // Example with a limit of 1: the start node at depth 0 lists its children, and
                // those children at depth 1 hit the limit.
                if (depth >= depthLimit.Limit)
                {
                    if (includeDetails)
                    {
                        // Starts at -1 so the node itself is not counted. For example, a node with
                        // two children that each have one child dequeues 5 nodes, giving a count
                        // of 4 descendants.
                        int count = -1;

                        var queue = new Queue<ICodabixNode>();
                        queue.Enqueue(node);

                        // The breadth-first count ignores access rights and counts every
                        // descendant.
                        while (queue.Count > 0)
                        {
                            var n = queue.Dequeue();

                            count++;

                            foreach (var child in n.Children)
                            {
                                queue.Enqueue(child);
                            }
                        }

                        childrenToken = count;
                    }
                    else
                    {
                        // Without details, a node at the depth limit gets no children property at
                        // all.
                        childrenToken = null;
                    }
                }
                else
                {
                    var childrenArray = new JArray();
                    childrenToken = childrenArray;

                    foreach (var child in node.Children)
                    {
                        // Both levels for the child start from the parent's read level.
                        // ApplyInheritedAccess may then lower or raise them from the access map,
                        // but only when a user is present.
                        var nextReadAccessType = readAccessType;
                        var nextWriteAccessType = nextReadAccessType;

                        if (userContext.GetUser() is not null)
                        {
                            ApplyInheritedAccess(accessMap, node as TreeNode, child as TreeNode, ref nextReadAccessType, ref nextWriteAccessType);
                        }

                        // Children the user cannot read are left out of the array entirely, along
                        // with their whole subtree.
                        if (nextReadAccessType == CodabixUserGroupAccessType.None)
                        {
                            continue;
                        }

                        // The shared path list grows by the child's name for the recursive call
                        // and is trimmed right after. Without the removal, later siblings would
                        // get wrong path names.
                        path.Add(child.Name);

                        // Child calls always set readChildren and pass the same limit and history
                        // window, but pass no max age and no value re-read.
                        childrenArray.Add(
                            await BuildNodeValuesAsync(nodeService, session, userContext, accessMap, child, nextReadAccessType,
                                nextWriteAccessType, maximumValues, minimumTimestamp, maximumTimestamp, null, false, true,
                                depthLimit.Limit, includeDetails, depth + 1, path));

                        path.RemoveAt(path.Count - 1);
                    }
                }

                // A null token, from the depth limit without details, adds no children property.
                if (childrenToken != null)
                {
                    response.Add(StringTable.GetString2(-1202369220), childrenToken);
                }
            }

            return response;
        }

        #endregion
    }
}

#endregion
