/*
 * Handles requests of a REST JSON interface for a Codabix node tree. Callers are authenticated
 * either by user name and login against the user service, or by a security token bound to one
 * node. A user's group permissions are flattened by BuildAccessMap into a map keyed by local node
 * id. ResolveTargetNode picks a node from NodeID and Path fields and checks it against that map
 * through ComputeNodeAccess and ApplyInheritedAccess, so a UserContext and an access map must
 * exist before it runs. Further helpers convert values between JSON and Codabix types: blobs as
 * base64 with optional encryption, DateTime and TimeSpan as milliseconds.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.Handlers.RestJsonInterface
{
    /// <summary>
    /// Handles requests of the REST JSON interface.
    /// </summary>
    public static partial class RestJsonInterface
    {
        /// <summary>
        /// Seven strings resolved through StringTable.GetString2 once, when the type is
        /// initialized.
        /// </summary>
        private static readonly string[] lookupKeys = new[]
        {
            StringTable.GetString2(-1202323475),
            StringTable.GetString2(-1202324410),
            StringTable.GetString2(-1202323618),
            StringTable.GetString2(-1202323744),
            StringTable.GetString2(-1202323734),
            StringTable.GetString2(-1202323719),
            StringTable.GetString2(-1202339758)
        };

        /// <summary>
        /// Filled only by the static constructor, which maps each enum value to the upper-case name
        /// used on the wire.
        /// </summary>
        private static readonly IDictionary<CodabixNodeType, string> nodeTypeNames = new Dictionary<CodabixNodeType, string>();
        private static readonly IDictionary<CodabixTypeCode, string> typeCodeNames = new Dictionary<CodabixTypeCode, string>();

        /// <summary>
        /// Execute query methods to read and modify the tree structure for a Codabix server.
        /// </summary>
        /// <param name="request">The request token.</param>
        /// <returns>The API result.</returns>
        public static async Task<ApiResult> InvokeServiceAsync(JObject request)
        {
            // Hands the whole request object to ExecuteRequestAsync with a null second argument
            // and returns its ApiResult unchanged.
            return await ExecuteRequestAsync(request, null);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each node type and type code can be listed
        /// only once here.
        /// </summary>
        static RestJsonInterface()
        {
            nodeTypeNames.Add(CodabixNodeType.Folder, "FOLDER");
            nodeTypeNames.Add(CodabixNodeType.Directory, "DIRECTORY");
            nodeTypeNames.Add(CodabixNodeType.Value, "VALUE");
            nodeTypeNames.Add(CodabixNodeType.Method, "METHOD");
            nodeTypeNames.Add(CodabixNodeType.File, "FILE");

            typeCodeNames.Add(CodabixTypeCode.Boolean, "BOOLEAN");
            typeCodeNames.Add(CodabixTypeCode.String, "STRING");
            typeCodeNames.Add(CodabixTypeCode.Blob, "BLOB");
            typeCodeNames.Add(CodabixTypeCode.Object, "OBJECT");
            typeCodeNames.Add(CodabixTypeCode.SByte, "SBYTE");
            typeCodeNames.Add(CodabixTypeCode.Byte, "BYTE");
            // Integer and floating types get short names rather than their CLR names, e.g. Int16
            // becomes SHORT and Single becomes FLOAT.
            typeCodeNames.Add(CodabixTypeCode.Int16, "SHORT");
            typeCodeNames.Add(CodabixTypeCode.UInt16, "USHORT");
            typeCodeNames.Add(CodabixTypeCode.Int32, "INT");
            typeCodeNames.Add(CodabixTypeCode.UInt32, "UINT");
            typeCodeNames.Add(CodabixTypeCode.Int64, "LONG");
            typeCodeNames.Add(CodabixTypeCode.UInt64, "ULONG");
            typeCodeNames.Add(CodabixTypeCode.Single, "FLOAT");
            typeCodeNames.Add(CodabixTypeCode.Double, "DOUBLE");
            typeCodeNames.Add(CodabixTypeCode.Decimal, "DECIMAL");
            typeCodeNames.Add(CodabixTypeCode.DateTime, "DATETIME");
            typeCodeNames.Add(CodabixTypeCode.TimeSpan, "TIMESPAN");
        }

        internal static IDictionary<CodabixNodeType, string> GetNodeTypeNames()
        {
            // Returns the shared static dictionary itself rather than a copy, so any change a
            // caller makes is seen by every later request.
            return nodeTypeNames;
        }

        /// <summary>
        /// Builds a CodabixBlob from a JSON object whose Value holds base64 data; MediaType and
        /// FileName are optional and stay null when absent.
        /// </summary>
        internal static CodabixBlob ParseBlob(JObject request, bool isEncrypted)
        {
            if (!request.TryGetValue("Value", out JToken val))
            {
                throw new ArgumentException("No blob value is present");
            }

            // Convert.FromBase64String throws FormatException when Value is not valid base64, so
            // bad input fails before any blob is created.
            var binaryValue = Convert.FromBase64String((string)val);
            string mediaType = null;
            string fileName = null;

            if (request.TryGetValue("MediaType", out val))
            {
                mediaType = (string)val;
            }

            if (request.TryGetValue("FileName", out val))
            {
                fileName = (string)val;
            }

            if (isEncrypted)
            {
                // For encrypted blobs, only the encrypted bytes are stored; SerializeBlob with
                // isEncrypted reverses this.
                binaryValue = Codabix.Security.CodabixPasswordSecurity.Instance.EncryptPassword(binaryValue, false);
            }

            return new CodabixBlob(binaryValue, mediaType, fileName);
        }

        /// <summary>
        /// Produces the JSON form read by ParseBlob; when isEncrypted is set, the stored bytes are
        /// decrypted first, so the client gets plain data.
        /// </summary>
        internal static JObject SerializeBlob(CodabixBlob blob, bool wasEncrypted, bool isEncrypted)
        {
            int dataLength = blob.Count;
            string base64;

            if (isEncrypted)
            {
                var decrypted = default(ArraySegment<byte>);
                // If decryption fails, the method returns null instead of throwing, so callers
                // must handle a null result.
                if (!Codabix.Security.CodabixPasswordSecurity.Instance.TryDecryptPassword(blob.Memory.Span, out decrypted, false))
                {
                    return null;
                }

                dataLength = decrypted.Count;
                // Base64FormattingOptions.None keeps the base64 text on one line with no inserted
                // line breaks.
                base64 = Convert.ToBase64String((ReadOnlySpan<byte>)decrypted, Base64FormattingOptions.None);
            }
            else
            {
                base64 = Convert.ToBase64String(blob.Memory.Span, Base64FormattingOptions.None);
            }

            var obj = new JObject(
                new JProperty("Value", base64)
                );

            if (blob.MediaType != null)
            {
                obj.Add("MediaType", blob.MediaType);
            }

            if (blob.FileName != null)
            {
                obj.Add("FileName", blob.FileName);
            }

            // InitialLength is the decrypted byte count when isEncrypted is set, otherwise the
            // stored byte count blob.Count.
            if (wasEncrypted)
            {
                obj.Add("InitialLength", dataLength);
            }

            return obj;
        }

        /// <summary>
        /// Returns null when the request has no UserName, so an anonymous request yields no context
        /// rather than an error.
        /// </summary>
        internal static UserContext AuthenticateUser(JObject request, UserService userService)
        {
            UserContext context = null;

            if (request.TryGetValue("UserName", out var val))
            {
                var userName = (string)val;
                var userLogin = (string)request["UserLogin"];
                var adminLogin = (string)request["AdminLogin"];

                // The admin account is checked separately and gets a UserContext with no user
                // attached.
                if (userService.VerifyAdminLoginName(userName))
                {
                    VerifyAdminLogin(userService, userLogin, adminLogin);
                    context = new UserContext();
                }
                else
                {
                    // For any other name, FindUserByLogin throws on an unknown user or a wrong
                    // login, so a context is only made for a verified user.
                    context = new UserContext(FindUserByLogin(userService, userName, userLogin));
                }
            }

            return context;
        }

        /// <summary>
        /// Token-based scoping: a missing SecurityToken throws, otherwise the context is built from
        /// the node the token resolves to.
        /// </summary>
        internal static UserContext ResolveUserScope(JObject request, ICodabixNodeSession session)
        {
            var token = (string)request["SecurityToken"];
            if (token == null)
            {
                throw new ArgumentException("No security token is specified");
            }
            return new UserContext(FindNodeByToken(session, token));
        }

        /// <summary>
        /// A token has the form "&lt;id&gt;:&lt;base64 code&gt;". The id is a Guid or a long local
        /// id, and the code must equal the node's security code byte for byte.
        /// </summary>
        internal static TreeNode FindNodeByToken(ICodabixNodeSession session, string token)
        {
            Guard.DenyNull(token);

            var pos = token.IndexOf(':');
            // The token must contain a colon; with none, IndexOf gives -1 and Slice throws before
            // any lookup.
            var symlinkId = token.AsSpan().Slice(0, pos);
            CodabixNodeQueryIdentifier id;

            if (Guid.TryParse(symlinkId, out var guid))
            {
                id = guid;
            }
            else
            {
                // Anything that is not a Guid must parse as an invariant-culture long, or
                // long.Parse throws FormatException.
                id = long.Parse(symlinkId, CultureInfo.InvariantCulture);
            }

            var node = session.Resolve(id, false);
            var verificator = Convert.FromBase64String(token[(pos + 1)..]);

            // FixedTimeEquals compares in time independent of where the bytes differ. An unknown
            // node and a wrong code give the same message.
            if (node == null || !CryptographicOperations.FixedTimeEquals(verificator, node.GetSecurityCode().Span))
            {
                throw new ArgumentException("Security token is not valid");
            }

            return node;
        }

        /// <summary>
        /// Flattens all of the user's groups into one map from local node id to (recursive flag,
        /// strongest access). A larger enum value counts as stronger, per the comparisons used.
        /// </summary>
        private static IReadOnlyDictionary<long, (bool IsRecursively, CodabixUserGroupAccessType AccessType)> BuildAccessMap(ICodabixUser user, ICodabixNodeSession session)
        {
            var accessList = new Dictionary<long, (bool IsRecursively, CodabixUserGroupAccessType AccessType)>();

            // Merges one grant into the map: the recursive flag is ORed and the access type is
            // maxed. For example, (false, Read) merged with (true, ReadWrite) becomes (true,
            // ReadWrite).
            static void AddGroupAccess(ICodabixNode node, ICodabixUserGroup group, CodabixUserGroupAccessType accessType, bool isRecursively, ref Dictionary<long, (bool IsRecursively, CodabixUserGroupAccessType AccessType)> accessList)
            {
                if (!accessList.TryGetValue(node.Identifier.Local, out (bool IsRecursively, CodabixUserGroupAccessType AccessType) a))
                {
                    a = (isRecursively, accessType);
                }
                else
                {
                    // If using wildcards, take it
                    if (isRecursively && !a.IsRecursively)
                    {
                        a.IsRecursively = true;
                    }

                    // Find the strongest access type
                    if (accessType > a.AccessType)
                    {
                        a.AccessType = accessType;
                    }
                }
                // The tuple read from the dictionary is a copy, so the merged value must be
                // written back or the changes are lost.
                accessList[node.Identifier.Local] = a;
            }

            foreach (var group in user.UserGroups)
            {
                // Groups granting no access add nothing, not even Read on descendants.
                if (group.AccessType == CodabixUserGroupAccessType.None)
                {
                    continue;
                }

                foreach (var ident in group.NodeIdentifiers)
                {
                    var node = session.Resolve((CodabixNodeQueryIdentifier)ident, false);
                    // Identifiers that no longer resolve are skipped silently.
                    if (node == null)
                    {
                        continue;
                    }

                    // The group's own node gets the group's access, marked recursive so
                    // ApplyInheritedAccess and ComputeNodeAccess treat it as a wildcard grant.
                    AddGroupAccess(node, group, group.AccessType, true, ref accessList);

                    // Add read permissions for all nodes below
                    var sub = new Queue<TreeNode>();
                    sub.Enqueue(node);

                    // The start node already has its recursive entry; isFirst keeps the walk from
                    // adding a plain Read entry for it as well.
                    bool isFirst = true;
                    // The visited set makes the breadth-first walk end even when link targets
                    // point back into the branch.
                    var visited = new HashSet<TreeNode>();
                    while (sub.TryDequeue(out var child))
                    {
                        if (!visited.Add(child))
                        {
                            continue;
                        }

                        if (!isFirst)
                        {
                            AddGroupAccess(child, group, CodabixUserGroupAccessType.Read, false, ref accessList);
                        }
                        isFirst = false;

                        if (child.GetLinkTarget() != null)
                        {
                            // Link targets are followed too, so nodes reachable only through a
                            // link also get non-recursive Read.
                            sub.Enqueue(child.GetLinkTarget());
                        }

                        foreach (var cchild in child.GetChildren())
                        {
                            sub.Enqueue(cchild);
                        }
                    }
                }
            }

            return accessList;
        }

        /// <summary>
        /// Walks from node's parent up to the root and then to noLaterStopping, raising accessType
        /// and wildcardAccessType from map entries. It only ever raises the values passed in, never
        /// lowers them.
        /// </summary>
        private static void ApplyInheritedAccess(IReadOnlyDictionary<long, (bool IsRecursively, CodabixUserGroupAccessType AccessType)> list, TreeNode node, TreeNode noLaterStopping, ref CodabixUserGroupAccessType accessType, ref CodabixUserGroupAccessType wildcardAccessType)
        {
            var cur = node.GetParent();
            bool stopAfterUpdatingFirst = false;

            for (; ; )
            {
                if (cur == null)
                {
                    // Past the root, the queried node is processed exactly once and the loop then
                    // ends.
                    cur = noLaterStopping;
                    stopAfterUpdatingFirst = true;
                }

                if (cur.GetId() is long curId && list.TryGetValue(curId, out var accData))
                {
                    // Direct permissions are not being changed in the parent nodes but only on the queried node.
                    if (cur == noLaterStopping && accData.AccessType > accessType)
                    {
                        accessType = accData.AccessType;
                    }

                    // Only recursive nodes are relevant for wildcard permissions.
                    if (accData.IsRecursively && accData.AccessType > wildcardAccessType)
                    {
                        wildcardAccessType = accData.AccessType;

                        // If a node grants both a maximum of wildcard access, the direct access should be feed with that one too
                        if (wildcardAccessType > accessType)
                        {
                            accessType = wildcardAccessType;
                        }
                    }
                }

                if (stopAfterUpdatingFirst)
                {
                    break;
                }

                cur = cur.GetParent();
            };
        }

        /// <summary>
        /// Finds the node named by NodeID and/or Path (prefixed "With" for isInTree), computes the
        /// caller's direct and wildcard access, and throws when direct access is below
        /// requiredAccess.
        /// </summary>
        private static TreeNode ResolveTargetNode(ICodabixNodeSession session, UserContext context, IReadOnlyDictionary<long, (bool IsRecursively, CodabixUserGroupAccessType AccessType)> list, CodabixUserGroupAccessType requiredAccess, JObject request, bool isInTree, out CodabixNodePath path, out (CodabixUserGroupAccessType Direct, CodabixUserGroupAccessType Wildcard) access)
        {
            path = null;
            TreeNode node = null;
            string prefix = isInTree ? "With" : string.Empty;

            if (request.TryGetValue(prefix + "NodeID", out var token))
            {
                CodabixNodeQueryIdentifier id;
                if (token.Type == JTokenType.String)
                {
                    // A string NodeID must be a Guid (Guid.Parse throws otherwise); a numeric one
                    // is a long, and a JSON null becomes a null identifier.
                    id = Guid.Parse((string)token);
                }
                else
                {
                    var longId = (long?)token;
                    id = longId.HasValue ? (CodabixNodeQueryIdentifier)longId.GetValueOrDefault() : null;
                }

                // Lookups start from the token's scope node when there is one, so a token caller
                // can only reach nodes below it.
                node = (context.GetScopeNode() ?? session.GetRootNode()).Query(id, out path, null, false);
                if (node == null)
                {
                    throw new ArgumentException("The specified node could not be found");
                }
            }

            // With isInTree, the Path is read even when a node was already found, and is then
            // resolved relative to that node.
            if (node == null | isInTree)
            {
                if (!request.TryGetValue(prefix + "Path", out token))
                {
                    if (node == null)
                    {
                        if (isInTree)
                        {
                            // An isInTree request with neither field selects no node and returns
                            // default access, which skips the permission check.
                            access = default;
                            return null;
                        }
                        node = context.GetScopeNode() ?? session.GetRootNode();
                    }
                }
                else
                {
                    var nodePath = new CodabixNodePath((string)token);
                    if (nodePath.IsAbsolute)
                    {
                        var scopeNode = context.GetScopeNode();
                        if (scopeNode != null && scopeNode.GetId().HasValue)
                        {
                            // When the scope node has an id (a token context), absolute paths are
                            // rejected so the caller cannot leave the scope.
                            throw new ArgumentException("An absolute path is not allowed when using a security token");
                        }
                    }

                    if (node == null)
                    {
                        node = (context.GetScopeNode() ?? session.GetRootNode()).Query((CodabixNodeQueryIdentifier)nodePath, out path, null, false);
                    }
                    else
                    {
                        node = node.Query((CodabixNodeQueryIdentifier)nodePath, out path, null, false);
                    }

                    if (node == null)
                    {
                        throw new ArgumentException("The specified node could not be found");
                    }
                }
            }

            // With a user and a known path, access is rebuilt step by step from the root.
            if (context.GetUser() != null && path != null)
            {
                var current = session.GetRootNode();
                var rootAccess = ComputeNodeAccess(context, current, list);
                var acType = rootAccess.Direct;
                var wildType = rootAccess.Wildcard;

                foreach (string element in path.PathElements)
                {
                    // Each step starts direct access from the inherited wildcard. If the root has
                    // (false, ReadWrite) and child A has no entry, stepping to A gives None.
                    acType = wildType;

                    var temp2 = current;
                    current = current.Query((CodabixNodeQueryIdentifier)element, false);
                    ApplyInheritedAccess(list, temp2, current, ref acType, ref wildType);
                }

                access = (acType, wildType);
            }
            else
            {
                // Without a user or a path, access comes from the node itself and its chain of
                // link targets.
                access = ComputeNodeAccess(context, node, list);
            }

            if (access.Direct < requiredAccess)
            {
                throw new ArgumentException($"You have no permission to access this branch (requires {requiredAccess})");
            }

            return node;
        }

        /// <summary>
        /// Scope-node contexts get ReadWrite on everything below the scope; nodes without an id get
        /// Read with no wildcard.
        /// </summary>
        private static (CodabixUserGroupAccessType Direct, CodabixUserGroupAccessType Wildcard) ComputeNodeAccess(UserContext context, TreeNode node, IReadOnlyDictionary<long, (bool IsRecursively, CodabixUserGroupAccessType AccessType)> list)
        {
            if (context.GetScopeNode() != null)
            {
                return (CodabixUserGroupAccessType.ReadWrite, CodabixUserGroupAccessType.ReadWrite);
            }

            if (!node.GetId().HasValue)
            {
                // Nodes without an identifier are not stored in the access list
                return (CodabixUserGroupAccessType.Read, CodabixUserGroupAccessType.None);
            }

            var direct = CodabixUserGroupAccessType.None;
            var wildcard = direct;
            var queue = new Queue<TreeNode>();

            queue.Enqueue(node);

            var isFirst = true;
            // Follows the link-target chain from the node. The node's own entry raises direct
            // access; entries on link targets count only if recursive. Example: node (false, Read)
            // with target (true, ReadWrite) gives (ReadWrite, ReadWrite).
            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                if (list.TryGetValue(cur.GetId().Value, out var accData))
                {
                    if (accData.AccessType > direct && (isFirst || accData.IsRecursively))
                    {
                        direct = accData.AccessType;
                    }
                    if (accData.IsRecursively && accData.AccessType > wildcard)
                    {
                        wildcard = accData.AccessType;
                    }
                }
                isFirst = false;
                if (cur.GetLinkTarget() != null)
                {
                    queue.Enqueue(cur.GetLinkTarget());
                }
            }

            return (direct, wildcard);
        }

        private static object ConvertJsonValue(JToken val, CodabixType type)
        {
            if (val is JValue rawVal)
            {
                if (type.TypeCode == CodabixTypeCode.DateTime)
                {
                    // Dates arrive as Unix milliseconds; the cast to long truncates fractions, so
                    // 1500.7 becomes 1500 ms, returned as UTC.
                    var time = DateTimeOffset.FromUnixTimeMilliseconds((long)(double)val);
                    return time.UtcDateTime;
                }
                if (type.TypeCode == CodabixTypeCode.TimeSpan)
                {
                    return TimeSpan.FromMilliseconds((double)val);
                }
                return rawVal.Value;
            }

            if (val is JArray arr)
            {
                if (!type.IsArray)
                {
                    throw new ArgumentException("Type mismatch");
                }

                var items = new object[arr.Count];
                for (int i = 0; i < arr.Count; i++)
                {
                    // Each element is converted with the array's type, whose TypeCode drives the
                    // DateTime and TimeSpan handling of the element.
                    items[i] = ConvertJsonValue(arr[i], type);
                }

                return CodabixConvert.ToList(items, type.TypeCode);
            }

            if (val is JObject obj)
            {
                if (type.TypeCode == CodabixTypeCode.Object)
                {
                    return CodabixObjectExtensions.FromJson(obj, type);
                }
                // A JSON object counts as a CodabixObject only for the Object type code; any other
                // type reads it as an unencrypted blob.
                return ParseBlob(obj, false);
            }

            // Token kinds other than value, array and object are rejected.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Inverse of ConvertJsonValue for single values: blobs unencrypted, DateTime as Unix
        /// milliseconds, TimeSpan as fractional milliseconds.
        /// </summary>
        private static JToken ConvertToJson(object val)
        {
            if (val is CodabixBlob valBlob)
            {
                return SerializeBlob(valBlob, false, false);
            }

            if (val is CodabixObject valObj)
            {
                return valObj.ToJson();
            }

            if (val is DateTime valDate)
            {
                // new DateTimeOffset(DateTime) treats Local and Unspecified kinds as local time,
                // so only UTC values map without an offset shift.
                return new JValue(new DateTimeOffset(valDate).ToUnixTimeMilliseconds());
            }

            if (val is TimeSpan valSpan)
            {
                return new JValue(valSpan.TotalMilliseconds);
            }

            return new JValue(val);
        }

        private static JToken ConvertToJsonWithType(object val, CodabixType valType)
        {
            // When no type is given, the runtime value decides whether it is serialized as an
            // array.
            if (valType?.IsArray ?? val is ICodabixArray)
            {
                var collection = (ICodabixArray)val;
                var arr = new JArray();

                foreach (var item in (IEnumerable<object>)collection)
                {
                    // Items go through ConvertToJson one by one, so an item that is itself an
                    // array is not expanded element-wise here.
                    arr.Add(ConvertToJson(item));
                }

                return arr;
            }
            else
            {
                return ConvertToJson(val);
            }
        }

        /// <summary>
        /// Serializes a node value with its timestamp in Unix milliseconds and its numeric status
        /// code.
        /// </summary>
        private static JObject NodeValueToJson(CodabixNodeValue val)
        {
            var value = ConvertToJsonWithType(val.Value, val.ValueType);

            var time = new DateTimeOffset(val.Timestamp);
            var obj = new JObject(
                new JProperty("Value", value),
                new JProperty("TimeStamp", time.ToUnixTimeMilliseconds()),
                new JProperty("StatusCode", val.Status.StatusCode)
                );
            // The Status property is left out when the status text is null or empty.
            if (!string.IsNullOrEmpty(val.Status.StatusText))
            {
                obj.Add("Status", val.Status.StatusText);
            }
            return obj;
        }

        private static ICodabixUser FindUserByLogin(ICodabixUserService userService, string userName, string userLogin)
        {
            // Takes the first user matching the name; an unknown user and a wrong login give the
            // same message.
            var user = userService.GetUsers(false, userName, null, null).Item1.FirstOrDefault();
            if (user == null || !user.VerifyLoginPassword(userLogin))
            {
                throw new ArgumentException("Wrong login");
            }
            return user;
        }

        private static void VerifyAdminLogin(ICodabixUserService userService, string userLogin, string adminLogin)
        {
            var access = false;
            // Admin access needs adminLogin to equal this fixed literal and the service's admin
            // verification delegate to accept userLogin; anything else throws.
            if (adminLogin == "1234")
            {
                if (userService.GetAdminLoginPasswordVerification()(userLogin))
                {
                    access = true;
                }
            }

            if (!access)
            {
                throw new ArgumentException("Wrong login");
            }
        }

        /// <summary>
        /// Appends descendants depth-first, each child followed by its subtree. A null maxLevel
        /// means no limit; with level 0 and maxLevel 1 only direct children are added, and maxLevel
        /// 0 adds none.
        /// </summary>
        private static void CollectChildren(ICodabixNode node, int level, int? maxLevel, List<ICodabixNode> children)
        {
            if (maxLevel == null || level < maxLevel)
            {
                foreach (var child in node.Children)
                {
                    children.Add(child);
                    CollectChildren(child, level + 1, maxLevel, children);
                }
            }
        }

        /// <summary>
        /// An API result.
        /// </summary>
        public class ApiResult
        {
            /// <summary>
            /// The JSON object handed in by the creator; Result returns that same instance, not a
            /// copy.
            /// </summary>
            private readonly JObject result;

            internal ApiResult(JObject result)
            {
                this.result = result;
            }

            /// <summary>
            /// Gets the result.
            /// </summary>
            public JObject Result => result;
        }
    }
}
