/*
 * Node is a configuration record for one entry in a node tree. Each setting is a property over a
 * private field, tagged with a Metadata attribute that gives its key, caption, field kind, order
 * and the views it belongs to. A few properties are not plain accessors: ID is read-only and
 * throws on set, inputViewHeader mirrors absoluteNodePath, and nodeType builds a label from
 * valueType, virtualLinkDestinationNodeID and HasModuleControl on every read. Static helpers turn
 * a node type and value type into a config type string, and test whether a special action needs
 * join objects read from the database. The nested NodeLoaderBase fills a list by walking the tree
 * from the root, using the current node session or opening and disposing its own.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Codabix.ComponentModel;
using Codabix.Engine;
using Codabix.Handlers.Configuration.DbConfig;
using Codabix.Handlers.Configuration.DbConfig.Customer;
using Codabix.Plugin;

namespace Codabix.Handlers.Configuration.DbConfig.Customer {
    [Datasource(null, "Node")]
    [Metadata(Caption = "Actions",
              Kind = FieldKind.Actions,
              Key = "actions",
              FilterOperators = new string[] { },
              Views = new string[] { "tree", "treeexpand", "tree-value-update" },
              IsEditable = true,
              Order = 10000)]
    [Metadata(Caption = "Actions",
              Kind = FieldKind.Actions,
              Key = "actions",
              FilterOperators = new string[] { },
              Views = new string[] { null, "value-update" },
              IsEditable = true,
              Order = 10000)]
    internal partial class Node : BasicConfigObject {

        // Same value as the name given in the class's Datasource attribute.
        public const string DatasourceName = "Node";

        public const string CompositeSeparator = "_";

        public const string ImageTypeLink = "link";

        // These match the Metadata keys of parentId, displayName, nodeType, inputViewHeader,
        // position and nextNodeId. Only nodeType is camelCase; the rest are lowercase, so a key
        // built by lowercasing would miss "nodeType".
        public const string JsonPropertyNameParentID      = "parentid";
        public const string JsonPropertyNameDisplayName   = "displayname";
        public const string JsonPropertyNameNodeType      = "nodeType";
        public const string JsonPropertyNameHeader        = "header";
        public const string JsonPropertyNamePosition      = "position";
        public const string JsonPropertyNameNextNodeID    = "nextnodeid";

        // "usergroups" is also the key and only view of usergroupIDs.
        private const string ActionNameUserGroups = "usergroups";
        private const string ActionNameConditions = "conditions";

        private string nodeGUID;
        private long? parent;
        private double? nodePosition;
        private long? nextNode;
        private string dragDrop;
        private string secretToken;
        private string accessURL;
        private string fqn;
        // Text fields set to string.Empty here start as empty rather than null. The fields left
        // without an initializer start as null.
        private string displayname = string.Empty;
        private string nodeName;
        private string nodeDescription = string.Empty;
        private string nodeLocation = string.Empty;
        private string nodeValueType;
        private string uri = string.Empty;
        private double? min;
        private double? max;
        private double? deadband;
        private double? scalingfactor;
        private double? offset;
        private string nodeUnit;
        private string configFormat;
        private int? maxvalueage;
        // historyoptions starts at 0 and historyinterval at -1. Both are non-nullable, unlike the
        // other numeric settings.
        private int historyoptions;
        private int historyinterval = -1;
        private double? historyresolution;
        private double? historyMaxValues;
        private double? historyMaxAge;
        // Starts as an empty array, so usergroupIDs is never null unless a caller assigns null.
        private long[] memberIDs = Array.Empty<long>();
        // Starts as an empty string rather than null, so a node never given a value still reports
        // a non-null currentValue.
        private object currentvalue = string.Empty;
        private string currentvaluestatus = string.Empty;
        private object newValue;

        // Has no Metadata attribute, so it is not tied to any view key.
        private ICodabixNode nodeBinding;
        private long? virtualLinkNodeID;

        private string resolvedNodeID;
        private string linkedID;
        // When true, nodeType appends an extra suffix to whatever label it picked.
        private bool hasModuleControl;

        public Node() {
        }

        public ICodabixNode NodeBinding {
            get => this.nodeBinding;
            set => this.nodeBinding = value;
        }

        // Shown only in the "access" view under the key "displayid" and marked not editable. Any
        // attempt to assign it through this property throws.
        [Metadata(Key = "displayid", Views = new string[] { "access" }, DataType = "long", Caption = "Local Identifier", Kind = FieldKind.Default, IsEditable = false, Order = -10)]
        public override long? ID {
            // Returns null when the base id has no value; otherwise returns the stored value
            // unchanged.
            get => id.HasValue ? new long?(id.Value) : default;
            set => throw new InvalidOperationException(StringTable.GetString2(-1202326330));
        }

        [Metadata(Key = "guid", Views = new string[] { "access" }, DataType = "string", Caption = "Global Identifier", Kind = FieldKind.Text, IsEditable = false, Order = -5)]
        public string guid {
            get => nodeGUID;
            set => nodeGUID = value;
        }

        [Metadata(Key = "parentid", DataType = "long", Caption = "Parent", Kind = FieldKind.Parent, Views = new string[] { "tree", "treeexpand" }, IsEditable = true)]
        public long? parentId {
            get => parent;
            set => parent = value;
        }

        // Marked not editable, unlike its neighbour nextNodeId, which sets no IsEditable flag.
        [Metadata(Key = "position", DataType = "long", IsEditable = false)]
        public double? position {
            get => nodePosition;
            set => nodePosition = value;
        }

        [Metadata(Key = "nextnodeid", DataType = "long")]
        public long? nextNodeId {
            get => nextNode;
            set => nextNode = value;
        }

        [Metadata(Key = "dragDropMode", DataType = "string")]
        public string dragDropMode {
            get => dragDrop;
            set => dragDrop = value;
        }

        // Shown only in the "access" view and not editable, so no other view carries this field
        // under "tokenstr".
        [Metadata(Key = "tokenstr", Caption = "Token", Kind = FieldKind.Text, Views = new string[] { "access" }, IsEditable = false, Order = 30)]
        public string token {
            get => secretToken;
            set => secretToken = value;
        }

        [Metadata(Key = "accessurl", Caption = "Access URL", Kind = FieldKind.Text, Views = new string[] { "access" }, IsEditable = false, Order = 40)]
        public string accessUrl {
            get => accessURL;
            set => accessURL = value;
        }

        [Metadata(Key = "nodepath", Caption = "Absolute Node Path", Kind = FieldKind.Text, Views = new string[] { "access" }, IsEditable = false, Order = 10)]
        public string absoluteNodePath {
            get => fqn;
            set => fqn = value;
        }

        // Reads absoluteNodePath, and the setter drops whatever is assigned. A "header" posted
        // back from the input view therefore cannot change the stored path.
        [Metadata(Key = "header", Kind = FieldKind.Text, Views = new string[] { "inputview" }, IsEditable = false, Order = 10)]
        public string inputViewHeader {
            get => this.absoluteNodePath;
            set {
            }
        }

        // Views mixes a null entry with named views. The class-level Actions attribute and several
        // other properties use the same pattern.
        [Metadata(Key = "name", Caption = "Name", Kind = FieldKind.Default, Views = new string[] { null, "tree", "treeexpand", "treeadd", "edit", "inputview", "value-update" }, IsEditable = true, Order = 30)]
        public string name {
            get => nodeName;
            set => nodeName = value;
        }

        [Metadata(Key = "displayname", Caption = "Display Name", Kind = FieldKind.Default, Views = new string[] { null, "tree", "treeexpand", "treeadd", "edit", "inputview", "value-update", "tree-value-update" }, IsEditable = true, Order = 40)]
        public string displayName {
            get => displayname;
            set => displayname = value;
        }

        [Metadata(Key = "description", Caption = "Description", Kind = FieldKind.Default, Views = new string[] { null, "tree", "treeexpand", "treeadd", "edit", "inputview", "value-update", "tree-value-update" }, IsEditable = true, Order = 50)]
        public string description {
            get => nodeDescription;
            set => nodeDescription = value;
        }

        [Metadata(Key = "location", Caption = "Location", Kind = FieldKind.Default, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 60)]
        public string location {
            get => nodeLocation;
            set => nodeLocation = value;
        }

        // nodeType reads this value on every get, so changing valueType can change the reported
        // node type label.
        [Metadata(Key = "valueType", DataType = "string", Caption = "Value Type", Kind = FieldKind.Choice, Views = new string[] { null, "edit", "inputview", "treeadd", "value-update" }, ChoicesProvider = typeof(ValueTypeChoices), IsEditable = true, Order = 46)]
        public string valueType {
            get => nodeValueType;
            set => nodeValueType = value;
        }

        [Metadata(Key = "path", Caption = "Path", Kind = FieldKind.Path, ChoicesProvider = typeof(PathChoices), Views = new string[] { null, "edit", "inputview", "treeadd", "value-update" }, IsEditable = true, Order = 80)]
        public string path {
            get => uri;
            set => uri = value;
        }

        // The min, max, hysteresis and scaling settings appear only in the "edit" and "inputview"
        // views. They are nullable, so an unset value stays null rather than 0.
        [Metadata(Key = "minvalue", DataType = "double", Caption = "Min Value", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 90)]
        public double? minValue {
            get => min;
            set => min = value;
        }

        [Metadata(Key = "maxvalue", DataType = "double", Caption = "Max Value", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 100)]
        public double? maxValue {
            get => max;
            set => max = value;
        }

        [Metadata(Key = "hysteresis", DataType = "double", Caption = "Hysteresis", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 110)]
        public double? hysteresis {
            get => deadband;
            set => deadband = value;
        }

        [Metadata(Key = "scalingfactor", DataType = "double", Caption = "Scaling Factor", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 120)]
        public double? scalingFactor {
            get => scalingfactor;
            set => scalingfactor = value;
        }

        [Metadata(Key = "scalingoffset", DataType = "double", Caption = "Scaling Offset", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 130)]
        public double? scalingOffset {
            get => offset;
            set => offset = value;
        }

        [Metadata(Key = "unit", DataType = "string", Caption = "Unit", Kind = FieldKind.Default, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 140)]
        public string unit {
            get => nodeUnit;
            set => nodeUnit = value;
        }

        [Metadata(Key = "format", DataType = "string", Caption = "Format", Kind = FieldKind.Default, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 150)]
        public string format {
            get => configFormat;
            set => configFormat = value;
        }

        // Unlike the settings around it, this one is also listed for "treeadd", so it can be given
        // when a node is created from the tree.
        [Metadata(Key = "maxvalueage", DataType = "int", Caption = "Max Value Age (ms)", Kind = FieldKind.Integer, Views = new string[] { "treeadd", "edit", "inputview" }, IsEditable = true, Order = 160)]
        public int? maxValueAge {
            get => maxvalueage;
            set => maxvalueage = value;
        }

        // Choices come from HistoryOptionChoices. Because the property is a plain int, an unset
        // value reads as 0.
        [Metadata(Key = "historyoptions", DataType = "int", Caption = "History Options", Kind = FieldKind.Choice, ChoicesProvider = typeof(HistoryOptionChoices), Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 170)]
        public int historyOptions {
            get => historyoptions;
            set => historyoptions = value;
        }

        // Choices come from HistoryIntervalChoices. An unset value reads as the field default of
        // -1.
        [Metadata(Key = "historyinterval", DataType = "int", Caption = "History Interval", Kind = FieldKind.Choice, ChoicesProvider = typeof(HistoryIntervalChoices), Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 180)]
        public int historyInterval {
            get => historyinterval;
            set => historyinterval = value;
        }

        [Metadata(Key = "historyresolution", DataType = "double", Caption = "History Resolution", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 190)]
        public double? historyResolution {
            get => historyresolution;
            set => historyresolution = value;
        }

        [Metadata(Key = "maxhistoryvalues", DataType = "int", Caption = "Max History Values", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 200)]
        public double? maxHistoryValues {
            get => historyMaxValues;
            set => historyMaxValues = value;
        }

        [Metadata(Key = "maxhistoryage", DataType = "int", Caption = "Max History Age (ms)", Kind = FieldKind.Number, Views = new string[] { "edit", "inputview" }, IsEditable = true, Order = 210)]
        public double? maxHistoryAge {
            get => historyMaxAge;
            set => historyMaxAge = value;
        }

        // Stored through the Node_UserGroup join table: the Node column holds this node and the
        // UserGroup column holds each id in the array. JoinNameColumn carries literal double
        // quotes, which in SQL make uName a quoted identifier.
        [Metadata(Key = "usergroups", DataType = "long[]", Caption = "", Kind = FieldKind.Join, Views = new string[] { "usergroups" }, IsEditable = true, Order = 0,
                  JoinTable = "Node_UserGroup", JoinSourceColumn = "Node", JoinTargetColumn = "UserGroup", JoinTargetDatasource = "UserGroup", JoinNameColumn = "\"uName\"")]
        public long[] usergroupIDs {
            get => memberIDs;
            set => memberIDs = value;
        }

        // nodeType checks only whether this has a value. Any destination id, whatever it is,
        // switches the label to the link variant of its category.
        [Metadata(Key = "virtuallinkdestination", DataType = "long", Caption = "", Kind = FieldKind.NodeLink, Views = new string[] { "link", "treelink" }, IsEditable = true, Order = 0)]
        public long? virtualLinkDestinationNodeID {
            get => virtualLinkNodeID;
            set => virtualLinkNodeID = value;
        }

        // Sets no IsEditable flag. Appears in the tree, value-update and link views next to
        // linkedId.
        [Metadata(Key = "resolvednodeid", DataType = "string", Views = new string[] { null, "tree", "treeexpand", "value-update", "tree-value-update", "link", "treelink" })]
        public string resolvedNodeId {
            get => resolvedNodeID;
            set => resolvedNodeID = value;
        }

        [Metadata(Key = "linkedid", DataType = "string", Views = new string[] { null, "tree", "treeexpand", "value-update", "tree-value-update", "link", "treelink" })]
        public string linkedId {
            get => linkedID;
            set => linkedID = value;
        }

        public bool HasModuleControl {
            get => this.hasModuleControl;
            set => this.hasModuleControl = value;
        }

        // Computed on every read and not stored, so the setter is empty and a value posted back
        // under "nodeType" is discarded.
        [Metadata(Key = "nodeType", DataType = "string", Caption = "", Kind = FieldKind.NodeType, Views = new string[] { null, "tree", "treeexpand", "value-update", "tree-value-update" }, IsEditable = false, Order = -10)]
        public string nodeType {
            get {
                // The value type comes out in ct but is not read here; only the node type category
                // nt decides the label.
                GetNodeTypeFromConfigNodeType(null, this.valueType, out CodabixNodeType nt, out CodabixType ct);
                string nodeType;
                if (nt == CodabixNodeType.Variable) {
                    // Each of the three branches chooses between two labels by one test: does
                    // virtualLinkDestinationNodeID have a value? For example, a variable with a
                    // link destination takes the first label in this line.
                    nodeType = (this.virtualLinkDestinationNodeID.HasValue) ? StringTable.GetString2(-1202326303) : StringTable.GetString2(-1202326288);
                } else if (nt.IsFolderNode()) {
                    // Folder nodes are recognised through IsFolderNode rather than one enum value.
                    // Every other non-variable type falls into the last branch.
                    nodeType = (this.virtualLinkDestinationNodeID.HasValue) ? StringTable.GetString2(-1202326273) : StringTable.GetString2(-1202326388);
                } else {
                    nodeType = (this.virtualLinkDestinationNodeID.HasValue) ? StringTable.GetString2(-1202326375) : StringTable.GetString2(-1202326358);
                }
                // The suffix is added after the branch choice. For example, a folder with a link
                // destination and module control gets the folder link label followed by this
                // suffix.
                if (this.hasModuleControl) {
                    nodeType += StringTable.GetString2(-1202369094);
                }
                return nodeType;
            }
            set {
            }
        }

        // Not editable here. New values go through valueNew, which is listed only in the
        // "value-new" view.
        [Metadata(Key = "value", Caption = "Actual Value", Kind = FieldKind.Value, Views = new string[] { null, "inputview", "value-new", "value-update" }, IsEditable = false, Order = 45)]
        public object currentValue {
            get => currentvalue;
            set => currentvalue = value;
        }

        // Placed last in the "value-update" view by its high Order, after the actual value at 45.
        [Metadata(Key = "status", Caption = "Status", Kind = FieldKind.Default, Views = new string[] { null, "value-update" }, IsEditable = false, Order = 3050)]
        public string currentValueStatus {
            get => currentvaluestatus;
            set => currentvaluestatus = value;
        }

        // Editable, with choices from NewValueChoices. Declared as object although its Metadata
        // DataType is "string".
        [Metadata(Key = "value-new", Views = new string[] { "value-new" }, DataType = "string", Caption = "New Value", Kind = FieldKind.Value, ChoicesProvider = typeof(NewValueChoices), IsEditable = true, Order = 3100)]
        public object valueNew {
            get => newValue;
            set => newValue = value;
        }

        // Returns true only when the name equals one of two table strings. String == compares
        // ordinally and is case-sensitive, so a name that differs only in case returns false.
        public static bool NeedToReadJoinObjectsFromDatabase(string specialActionName) {
            return specialActionName == StringTable.GetString2(-1202368885) || specialActionName == StringTable.GetString2(-1202326341);
        }

        // For variables, the result is the first prefix followed by the value type's identifier; a
        // null valueType falls back to CodabixTypes.Null. For any other node type, it is the
        // second prefix followed by the enum's integer value, so a type whose integer is 3 yields
        // the second prefix followed by "3".
        public static string GetConfigNodeTypeFromNodeType(CodabixNodeType nodeType, CodabixType valueType) {
            if (nodeType == CodabixNodeType.Variable) {
                return StringTable.GetString2(-1202326497) + (valueType ?? CodabixTypes.Null).Identifier.Value.ToInvariantString();
            } else {
                return StringTable.GetString2(-1202326490) + ((int)nodeType).ToInvariantString();
            }
        }

        // Only an exactly empty unit is changed to null, so an empty unit and an absent unit are
        // stored alike. A unit of spaces is left as is, and no other field is checked.
        public override void Validate() {
            if (this.unit == string.Empty) {
                this.unit = null;
            }
        }

        public abstract partial class NodeLoaderBase : IDbRecordQuery {

            /// <summary>
            /// Derived loaders supply this. It receives an open connection, an extra string and an
            /// optional datasource id, and returns bound parameters asynchronously.
            /// </summary>
            public abstract Task<IList<BoundParameter>> GetTreeAsync(DbConnection conn, string extra, long? specificDatasource);

            /// <summary>
            /// Reuses the session already current on the node store when there is one. Otherwise it
            /// opens a session, fills the list and disposes the session in finally, even when
            /// walking the tree throws.
            /// </summary>
            public async Task<IList<BoundParameter>> LoadNodesAsync(bool includeHidden) {
                List<BoundParameter> list = new List<BoundParameter>();
                bool ownsSession = false;
                ICodabixNodeSession session = NodeStore.GetCurrentSession();
                if (session == null) {
                    ownsSession = true;
                    // Takes the first registered NodeService. If none is registered, LINQ First
                    // throws InvalidOperationException before any session exists. The lock mode
                    // and access level are passed as their enum defaults.
                    session = await CodabixEngine.GetServiceHost().GetServices<NodeService>().First()
                        .OpenSessionAsync(default(CodabixNodeLockMode), default(CodabixNodeLockAccessLevel));
                }
                try {
                    // Walks the tree from the root node. includeHidden is passed through unchanged
                    // to decide whether hidden nodes are added.
                    this.AddNodes(session.GetRootNode(), list, includeHidden);
                } finally {
                    // Only a session opened here is disposed. A session taken from NodeStore
                    // belongs to the caller and stays open.
                    if (ownsSession) {
                        ((IDisposable)session).Dispose();
                    }
                }
                // The list may be empty if AddNodes added nothing from the root.
                return list;
            }
        }
    }
}
