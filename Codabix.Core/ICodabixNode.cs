using System;
using System.Collections.Generic;
using System.IO;

namespace Codabix
{
    /// <summary>
    /// Represents a node in CodaBix.
    /// </summary>
    public interface ICodabixNode
    {
        #region Events
        /// <summary>
        /// Handles the value changed event of this node.
        /// </summary>
        public event EventHandler<ICodabixNode, CodabixNodeValueChangedEventArgs>? ValueChanged;

        /// <summary>
        /// Handles the property changed event of this node.
        /// </summary>
        public event EventHandler<ICodabixNode, CodabixNodePropertyChangedEventArgs>? PropertyChanged;

        /// <summary>
        /// Handles the children changed event of this node.
        /// </summary>
        public event EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>? ChildrenChanged;
        #endregion

        /// <summary>
        /// Gets the children or null if the node is a leaf node.
        /// </summary>
        IReadOnlyList<ICodabixNode> Children { get; }

        /// <summary>
        /// Gets the description or null if the node has no description. If the node is virtual, the description is taken from the node where it points to.
        /// </summary>
        string? Description { get; }

        /// <summary>
        /// Gets the display name or null if the node has no display name. If the node is virtual, the display name is taken from the node where it points to.
        /// </summary>
        string? DisplayName { get; }

        /// <summary>
        /// Gets the format or null if the node has no format. If the node is virtual, the format is taken from the node where it points to.
        /// </summary>
        string? Format { get; }

        /// <summary>
        /// Gets the history interval in milliseconds or null if the node has no history interval. If the node is virtual, the history interval is taken from the node where it points to.
        /// </summary>
        int? HistoryInterval { get; }

        /// <summary>
        /// Gets the history options or <see cref="CodabixNodeHistoryOptions.None"/> if the node has no history options. If the node is virtual, the history options is taken from the node where it points to.
        /// </summary>
        CodabixNodeHistoryOptions HistoryOptions { get; }

        /// <summary>
        /// Gets the history resolution or null if the node has no history resolution. If the node is virtual, the history resolution is taken from the node where it points to.
        /// </summary>
        double? HistoryResolution { get; }

        /// <summary>
        /// Gets the hysteresis or null if the node has no hysteresis. If the node is virtual, the hysteresis is taken from the node where it points to.
        /// </summary>
        double? Hysteresis { get; }

        /// <summary>
        /// Gets the identifier or null if the node has no identifier. If the node is virtual, the identifier is taken from the node where it points to.
        /// </summary>
        CodabixNodeIdentifier Identifier { get; }

        /// <summary>
        /// Gets a boolean value indicating whether the node is detached after it was added to another node.
        /// </summary>
        bool IsDetached { get; }

        /// <summary>
        /// Gets a boolean value indicating whether the node is read only or false if the node is writable. If the node is virtual, the read only state is taken from the node where it points to.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Gets the location or null if the node has no location. If the node is virtual, the location is taken from the node where it points to.
        /// </summary>
        string? Location { get; }

        /// <summary>
        /// Gets the maximum number of history values or null if the node has an infinite number of history values. If the node is virtual, the maximum number of history values is taken from the node where it points to.
        /// </summary>
        long? MaxHistoryValues { get; }

        /// <summary>
        /// Gets the maximum age of history values in milliseconds or null if the node has no history timeout. If the node is virtual, the history timeout is taken from the node where it points to.
        /// </summary>
        long? MaxHistoryAge { get; }

        /// <summary>
        /// Gets the maximum value or null if the node has an infinite maximum value. If the node is virtual, the maximum value is taken from the node where it points to.
        /// </summary>
        double? MaxValue { get; }

        /// <summary>
        /// Gets the maximum time in milliseconds a value may get stale or null if the node has an infinite timeout. If the node is virtual, the timeout is taken from the node where it points to.
        /// </summary>
        int? MaxValueAge { get; }

        /// <summary>
        /// Gets the minimum value or null if the node has an infinite minimum value. If the node is virtual, the minimum value is taken from the node where it points to.
        /// </summary>
        double? MinValue { get; }

        /// <summary>
        /// Gets the name of this node or null if it is empty. If MSR exist, the display name gets inserted at any %MSR% inserted to the name. If the node is virtual, the name is taken from the node where it points to.
        /// </summary>
        string? Name { get; }
        /// <summary>
        /// Gets the operation access to the RecordDestination property of this node only. If the node is virtual, the operation access is taken from the node where it points to.
        /// </summary>
        CodabixNodeOperationAccess OperationAccess { get; }

        /// <summary>
        /// Gets the parent node or null if this node has no parent yet.
        /// </summary>
        ICodabixNode? Parent { get; }

        /// <summary>
        /// Gets the path of this node without any virtual links or null if the node has no path. The type of the returned path depends on the <see cref="PathType"/>.
        /// </summary>
        object? RealPath { get; }

        /// <summary>
        /// Gets the effective type of the node or <see cref="CodabixType.None"/> if the node has no type. If the node is virtual, the type is taken from the node where it points to.
        /// </summary>
        CodabixNodeType RealType { get; }

        /// <summary>
        /// Gets the unit of this node or null if the node has no unit. If the node is virtual, the unit is taken from the node where it points to.
        /// </summary>
        string? Unit { get; }

        /// <summary>
        /// Gets the value or null if the node has no value. If the node is virtual, the value is taken from the node where it points to.
        /// </summary>
        CodabixNodeValue? RealValue { get; }

        /// <summary>
        /// Gets the effective value type of this node or <see cref="CodabixType.None"/> if the node has no value. If the node is virtual, the value type is taken from the node where it points to.
        /// </summary>
        CodabixType RealValueType { get; }
        /// <summary>
        /// Gets the scaling factor or null if the node has no scaling factor. Use a scaling factor of 1.0 to get a node without scaling. If the node is virtual, the scaling factor is taken from the node where it points to.
        /// </summary>
        double? ScalingFactor { get; }

        /// <summary>
        /// Gets the scaling offset or null if the node has no scaling offset. Use a scaling offset of 0.0 to get a node without scaling.  If the node is virtual, the scaling factor is taken from the node where it points to.
        /// </summary>
        double? ScalingOffset { get; }

        /// <summary>
        /// Gets the token of the node or null if the node has no token yet. A token is a reference to the underlying data provider of the node.
        /// </summary>
        string? Token { get; }

        /// <summary>
        /// Gets the effective type of the node or <see cref="CodabixType.None"/> if the node has no type. If the node is virtual, the type is taken from the node where it points to.
        /// </summary>
        CodabixNodeType Type { get; }

        /// <summary>
        /// Gets the value or null if the node has no value. If the node is virtual, the value is taken from the node where it points to.
        /// </summary>
        CodabixNodeValue? Value { get; }

        /// <summary>
        /// Gets the value type of this node.
        /// </summary>
        CodabixType ValueType { get; }

        /// <summary>
        /// Gets the effective path type of this node or <see cref="CodabixType.None"/> if the node has no path. If the node is virtual, the path type is taken from the node where it points to.
        /// </summary>
        CodabixType RealPathType { get; }

        /// <summary>
        /// Gets the path of this node or null if the node has no path. The type of the returned path depends on the <see cref="PathType"/>.
        /// </summary>
        object? Path { get; }

        /// <summary>
        /// Gets the path type of this node.
        /// </summary>
        CodabixType PathType { get; }

        /// <summary>
        /// Gets the position of the node within the list of children of the parent node.
        /// </summary>
        long Position { get; }

        /// <summary>
        /// Gets how the actual reading of the property is handled when using <see cref="CodabixNodePropertyAccess.Normal"/>. If the node is virtual, the read access is taken from the node where it points to.
        /// </summary>
        CodabixNodePropertyAccess ReadPropertyAccess { get; }

        /// <summary>
        /// Gets the real children without any virtual links. This properties throws an exception if <see cref="IsDetached"/> is true.
        /// </summary>
        IReadOnlyList<ICodabixNode> RealChildren { get; }

        /// <summary>
        /// Gets the history interval in milliseconds or null if the node has no history interval.
        /// </summary>
        int? RealHistoryInterval { get; }

        /// <summary>
        /// Gets the history options or <see cref="CodabixNodeHistoryOptions.None"/> if the node has no history options.
        /// </summary>
        CodabixNodeHistoryOptions RealHistoryOptions { get; }

        /// <summary>
        /// Gets the history resolution or null if the node has no history resolution.
        /// </summary>
        double? RealHistoryResolution { get; }

        /// <summary>
        /// Gets the maximum number of history values or null if the node has an infinite number of history values.
        /// </summary>
        long? RealMaxHistoryValues { get; }

        /// <summary>
        /// Gets the maximum age of history values in milliseconds or null if the node has no history timeout.
        /// </summary>
        long? RealMaxHistoryAge { get; }

        /// <summary>
        /// Gets the scaling factor or null if the node has no scaling factor. Use a scaling factor of 1.0 to get a node without scaling.
        /// </summary>
        double? RealScalingFactor { get; }

        /// <summary>
        /// Gets the scaling offset or null if the node has no scaling offset. Use a scaling offset of 0.0 to get a node without scaling.
        /// </summary>
        double? RealScalingOffset { get; }

        /// <summary>
        /// Gets the unit of this node or null if the node has no unit.
        /// </summary>
        string? RealUnit { get; }

        /// <summary>
        /// Gets how the actual writing of the property is handled when using <see cref="CodabixNodePropertyAccess.Normal"/>.
        /// </summary>
        CodabixNodePropertyAccess WritePropertyAccess { get; }

        /// <summary>
        /// Gets the virtual link destination or null if this node is not a virtual link.
        /// </summary>
        ICodabixNode? VirtualLinkDestination { get; }

        /// <summary>
        /// Gets the virtual links to this node or null if this node is not the destination of any virtual link.
        /// </summary>
        IReadOnlyList<ICodabixNode>? VirtualLinkSources { get; }

        /// <summary>
        /// Each entry pairs a registered reader with the level it was registered under. The
        /// RegisterReader and UnregisterReader overloads without a level use level 4, so readers
        /// added that way appear here with level 4. Levels follow the same scale as converters and
        /// writers: 0 for devices, 1 for writer/readers, 2 for servers, 3 and above free in use.
        /// When removing a reader with the explicit-level overload, pass the level shown here for
        /// that entry.
        /// </summary>
        IEnumerable<(ICodabixNodeReader reader, int level)> NodeReaders { get; }

        /// <summary>
        /// Each entry pairs a registered writer with the level it was registered under. The
        /// RegisterWriter and UnregisterWriter overloads without a level use level 4, so writers
        /// added that way appear here with level 4. Writers with smaller levels get nodes for
        /// writing first. A writer that returns a null status for a value tuple hands that node on
        /// to the next writer in the chain. When removing a writer with the explicit-level
        /// overload, pass the level shown here for that entry.
        /// </summary>
        IEnumerable<(ICodabixNodeWriter writer, int level)> NodeWriters { get; }

        #region Methods

        /// <summary>
        /// Finds the first direct or indirect child of this node that fulfills the specified condition. The children are visited breadth first. Returns null if the node could not be found.
        /// </summary>
        /// <param name="identifier">The identifier of the node to search.</param>
        /// <param name="options">The options when searching.</param>
        /// <returns>The found node.</returns>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentException">If the options parameter is invalid.</exception>
        ICodabixNode? FindNode(CodabixNodeQueryIdentifier identifier, CodabixFindNodeOptions options = CodabixFindNodeOptions.FollowVirtualLinks);

        /// <summary>
        /// Gets the node path.
        /// </summary>
        /// <returns>The path of this node.</returns>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        CodabixNodePath GetNodePath();

        /// <summary>
        /// Registers the specified command to this node.
        /// </summary>
        /// <param name="command">The command to register.</param>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the command is null.</exception>
        void RegisterCommand(ICodabixNodeCommand command);

        /// <summary>
        /// Unregisters the specified command from this node.
        /// </summary>
        /// <param name="command">The command to unregister.</param>
        /// <returns>True if the command was removed otherwise false if the command was not found.</returns>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the command is null.</exception>
        bool UnregisterCommand(ICodabixNodeCommand command);

        /// <summary>
        /// Registers the specified converter with the specified level to this node.
        /// </summary>
        /// <param name="converter">The value converter to register.</param>
        /// <param name="level">The level. 0 for devices, 1 for writer/readers, 2 for servers, 3... free in use. Converters with smaller levels returns first.</param>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the converter is null.</exception>
        void RegisterValueConverter(ICodabixNodeValueConverter converter, int level = 0);

        /// <summary>
        /// Unegisters the specified converter with the specified level from this node,
        /// </summary>
        /// <param name="converter">The value converter to unregister.</param>
        /// <param name="level">The level. 0 for devices, 1 for writer/readers, 2 for servers, 3... free in use. Converters with smaller levels returns first.</param>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the converter is null.</exception>
        bool UnregisterValueConverter(ICodabixNodeValueConverter converter, int level = 0);

        /// <summary>
        /// Registers the specified node reader with level 4 to this node.
        /// </summary>
        /// <param name="reader">The reader to register.</param>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the reader is null.</exception>
        void RegisterReader(ICodabixNodeReader reader);

        /// <summary>
        /// Registers the specified node reader with the specified level to this node.
        /// </summary>
        /// <param name="reader">The reader to unregister.</param>
        /// <param name="level">The level. 0 for devices, 1 for writer/readers, 2 for servers, 3... free in use.</param>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the reader is null.</exception>
        void RegisterReader(ICodabixNodeReader reader, int level);

        /// <summary>
        /// Unregisters the specified node reader with level 4 from this node.
        /// </summary>
        /// <param name="reader">The reader to unregister.</param>
        /// <returns>True if the registration was removed otherwise false if the registration was not found.</returns>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the reader is null.</exception>
        bool UnregisterReader(ICodabixNodeReader reader);

        /// <summary>
        /// Unregisters the specified node reader with the specified level from this node.
        /// </summary>
        /// <param name="reader">The reader to unregister.</param>
        /// <param name="level">The level. 0 for devices, 1 for writer/readers, 2 for servers, 3... free in use.</param>
        /// <returns>True if the registration was removed otherwise false if the registration was not found.</returns>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the reader is null.</exception>
        bool UnregisterReader(ICodabixNodeReader reader, int level);

        /// <summary>
        /// Registers the specified node writer with level 4 to this node.
        /// </summary>
        /// <param name="writer">The writer to register.</param>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the writer is null.</exception>
        void RegisterWriter(ICodabixNodeWriter writer);

        /// <summary>
        /// Registers the specified node writer with the specified level to this node.
        /// </summary>
        /// <param name="writer">The writer to register.</param>
        /// <param name="level">The level. 0 for devices, 1 for writer/readers, 2 for servers, 3... free in use.</param>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the writer is null.</exception>
        void RegisterWriter(ICodabixNodeWriter writer, int level);

        /// <summary>
        /// Unregisters the specified node writer with level 4 from this node.
        /// </summary>
        /// <param name="writer">The writer to unregister.</param>
        /// <returns>True if the registration was removed otherwise false if the registration was not found.</returns>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the writer is null.</exception>
        bool UnregisterWriter(ICodabixNodeWriter writer);

        /// <summary>
        /// Unregisters the specified node writer with the specified level from this node.
        /// </summary>
        /// <param name="writer">The writer to unregister.</param>
        /// <param name="level">The level. 0 for devices, 1 for writer/readers, 2 for servers, 3... free in use.</param>
        /// <returns>True if the registration was removed otherwise false if the registration was not found.</returns>
        /// <exception cref="ObjectDisposedException">If the node has been removed from the parent.</exception>
        /// <exception cref="ArgumentNullException">If the writer is null.</exception>
        bool UnregisterWriter(ICodabixNodeWriter writer, int level);
        #endregion

        #region Static methods
        /// <summary>
        /// Gets the effective path type which is <see cref="CodabixType.String"/> for null.
        /// </summary>
        /// <param name="pathType">The path type to use.</param>
        /// <returns>The effective path type.</returns>
        public static CodabixType GetEffectivePathType(CodabixType pathType) => pathType ?? CodabixTypes.String;
        #endregion
    }
}
