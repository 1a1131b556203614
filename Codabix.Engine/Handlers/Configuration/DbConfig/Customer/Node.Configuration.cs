using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Codabix.Engine;

namespace Codabix.Handlers.Configuration.DbConfig.Customer {
    internal partial class Node {

        /// <summary>The kinds of nodes a node reference field can select.</summary>
        public enum NodeKind {
            Folder,
            Variable,
            Other,
        }

        /// <summary>
        /// Reads the configuration value type (see <see cref="GetConfigNodeTypeFromNodeType"/>): a value type of a variable
        /// or a node type of any other node. A null value type means a folder.
        /// </summary>
        public static void GetNodeTypeFromConfigNodeType(ICodabixNodeSession session, string configNodeType, out CodabixNodeType nodeType, out CodabixType valueType) {
            if (configNodeType == null) {
                nodeType = CodabixNodeType.Folder;
                valueType = null;
                return;
            }

            string typePrefix = StringTable.GetString2(-1202326497);
            string nodeTypePrefix = StringTable.GetString2(-1202326490);
            if (configNodeType.StartsWith(typePrefix, StringComparison.Ordinal)
                && long.TryParse(configNodeType.AsSpan(typePrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out long typeId)) {
                nodeType = CodabixNodeType.Variable;
                valueType = FindValueType(session, typeId);
                if (valueType == null && session != null) {
                    // (without a session, as for the node type shown, an unknown type only leaves the value type open)
                    throw new ArgumentException("Unknown value type: " + configNodeType);
                }
            } else if (configNodeType.StartsWith(nodeTypePrefix, StringComparison.Ordinal)
                && int.TryParse(configNodeType.AsSpan(nodeTypePrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out int nodeTypeValue)) {
                nodeType = (CodabixNodeType)nodeTypeValue;
                valueType = null;
            } else {
                throw new ArgumentException("Unknown value type: " + configNodeType);
            }
        }

        private static CodabixType FindValueType(ICodabixNodeSession session, long typeId) {
            if (CodabixType.SystemTypes.TryGetValue(typeId, out var systemType)) {
                return systemType;
            }

            // a user type: known to the node store of the session
            var nodeSession = (session ?? NodeStore.GetCurrentSession()) as NodeLockSession;
            return nodeSession?.GetStore().GetTypeById(typeId);
        }

        public abstract partial class NodeLoaderBase {

            Task<IList<BoundParameter>> IDbRecordQuery.GetChoicesAsync(DbConnection connection, string action, long? recordId) {
                return this.GetTreeAsync(connection, action, recordId);
            }

            /// <summary>Adds the descendants of the node (id and path); the virtual children below a link only when <paramref name="includeHidden"/>.</summary>
            protected void AddNodes(ICodabixNode node, List<BoundParameter> list, bool includeHidden) {
                foreach (var child in node.Children) {
                    list.Add(new BoundParameter(child.Identifier.Local, child.GetNodePath().ToString()));
                    if (includeHidden || child.VirtualLinkDestination == null) {
                        this.AddNodes(child, list, includeHidden);
                    }
                }
            }

            /// <summary>Runs the function in the node session of the caller or, when there is none, in a read session of its own.</summary>
            protected static async Task<T> ReadNodesAsync<T>(Func<ICodabixNodeSession, T> function) {
                ICodabixNodeSession session = NodeStore.GetCurrentSession();
                if (session != null) {
                    return function(session);
                }

                session = await CodabixEngine.GetServiceHost().GetServices<NodeService>().First()
                    .OpenSessionAsync(default(CodabixNodeLockMode), default(CodabixNodeLockAccessLevel));
                try {
                    return function(session);
                } finally {
                    ((IDisposable)session).Dispose();
                }
            }
        }

        /// <summary>The value types a node can have: folder, the other node types and the (system) value types of variables.</summary>
        internal sealed class ValueTypeChoices : NodeLoaderBase {
            public override Task<IList<BoundParameter>> GetTreeAsync(DbConnection conn, string extra, long? specificDatasource) {
                IList<BoundParameter> result = new List<BoundParameter>();
                foreach (var nodeType in new[] { CodabixNodeType.Folder, CodabixNodeType.Directory, CodabixNodeType.Method, CodabixNodeType.File }) {
                    result.Add(new BoundParameter(GetConfigNodeTypeFromNodeType(nodeType, null), nodeType.ToString()));
                }

                foreach (var type in CodabixType.SystemTypes.Values.OrderBy(static t => t.Identifier)) {
                    result.Add(new BoundParameter(GetConfigNodeTypeFromNodeType(CodabixNodeType.Variable, type), type.DisplayName ?? type.Name));
                }

                return Task.FromResult(result);
            }
        }

        /// <summary>The path of a node is free text (its meaning belongs to the plugin that reads the node).</summary>
        internal sealed class PathChoices : NodeLoaderBase {
            public override Task<IList<BoundParameter>> GetTreeAsync(DbConnection conn, string extra, long? specificDatasource) {
                return Task.FromResult<IList<BoundParameter>>(null);
            }
        }

        /// <summary>The history options of a node.</summary>
        internal sealed class HistoryOptionChoices : NodeLoaderBase {
            public override Task<IList<BoundParameter>> GetTreeAsync(DbConnection conn, string extra, long? specificDatasource) {
                IList<BoundParameter> result = Enum.GetValues<CodabixNodeHistoryOptions>().Distinct()
                    .Select(static o => new BoundParameter((int)o, o.ToString()))
                    .ToList();
                return Task.FromResult(result);
            }
        }

        /// <summary>The history intervals offered for a node (milliseconds; -1: no interval).</summary>
        internal sealed class HistoryIntervalChoices : NodeLoaderBase {
            private static readonly (int Interval, string Name)[] Intervals = {
                (-1, "None"),
                (100, "100 ms"),
                (500, "500 ms"),
                (1000, "1 s"),
                (5000, "5 s"),
                (10000, "10 s"),
                (30000, "30 s"),
                (60000, "1 min"),
                (300000, "5 min"),
                (600000, "10 min"),
                (1800000, "30 min"),
                (3600000, "1 h"),
            };

            public override Task<IList<BoundParameter>> GetTreeAsync(DbConnection conn, string extra, long? specificDatasource) {
                IList<BoundParameter> result = Intervals.Select(static i => new BoundParameter(i.Interval, i.Name)).ToList();
                return Task.FromResult(result);
            }
        }

        /// <summary>The values a variable can take when its type restricts them (boolean, enum); null for free input.</summary>
        internal sealed class NewValueChoices : NodeLoaderBase {
            public override async Task<IList<BoundParameter>> GetTreeAsync(DbConnection conn, string extra, long? specificDatasource) {
                if (!specificDatasource.HasValue) {
                    return null;
                }

                return await ReadNodesAsync<IList<BoundParameter>>(session => {
                    var node = session.Resolve(specificDatasource.Value, false);
                    CodabixType valueType = node?.ValueType;
                    if (valueType == null || valueType.IsArray) {
                        return null;
                    }

                    if (valueType.TypeCode == CodabixTypeCode.Boolean) {
                        return new List<BoundParameter> {
                            new BoundParameter(false, "false"),
                            new BoundParameter(true, "true"),
                        };
                    }

                    if (valueType.IsEnum) {
                        return valueType.Values.Select(static v => new BoundParameter(v.Value, v.DisplayName ?? v.Name)).ToList();
                    }

                    return null;
                });
            }
        }
    }
}
