/*
 * Base contract shared by every schema kind. It exposes identity (Identifier, Key, KeyType, Name,
 * Signature, Type), presentation text, history settings and access levels for reading, writing and
 * operations. Most of these properties sit beside a Has flag of matching name. It can also create
 * entities from the schema.
 */
using System;

namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntitySchema
    {
        CodabixEntityBindingMode BindingMode { get; }

        string Description { get; }

        string DisplayName { get; }

        bool HasDescription { get; }

        bool HasDisplayName { get; }

        bool HasHistoryInterval { get; }

        bool HasHistoryOptions { get; }

        bool HasHistoryResolution { get; }

        bool HasName { get; }

        bool HasOperationAccess { get; }

        bool HasReadAccess { get; }

        bool HasWriteAccess { get; }

        /// <summary>
        /// Interval and resolution are nullable, so a schema can return no value for them.
        /// </summary>
        int? HistoryInterval { get; }

        CodabixNodeHistoryOptions HistoryOptions { get; }

        double? HistoryResolution { get; }

        Guid Identifier { get; }

        CodabixNodeQueryIdentifier Key { get; }

        CodabixEntityKeyType KeyType { get; }

        string Name { get; }

        CodabixNodeOperationAccess OperationAccess { get; }

        CodabixNodePropertyAccess ReadAccess { get; }

        string Signature { get; }

        CodabixEntityType Type { get; }

        CodabixNodePropertyAccess WriteAccess { get; }

        /// <summary>
        /// Two forms exist, one without arguments and one taking a Guid that may be null.
        /// </summary>
        ICodabixEntity CreateEntity();

        ICodabixEntity CreateEntity(Guid? identifier);
    }
}
