namespace Codabix.EntityModel
{
    /// <summary>
    /// Names of the entity members through which an entity object overrides the properties of its node. They are the
    /// member names <see cref="CodabixEntityObject"/> reads for its own node properties (<c>nameof(EntityName)</c>, ...),
    /// so that an object held by a <see cref="CodabixEntityObjectMember"/> overrides the member's node the same way.
    /// </summary>
    internal static class CodabixNodeMember
    {
        internal const string NmName = "EntityName";
        internal const string NmDisplayName = "EntityDisplayName";
        internal const string NmDescription = "EntityDescription";
        internal const string NmHistoryInterval = "EntityHistoryInterval";
        internal const string NmHistoryOptions = "EntityHistoryOptions";
        internal const string NmHistoryResolution = "EntityHistoryResolution";
        internal const string NmAccessOperation = "EntityOperationAccess";
        internal const string NmAccessRead = "EntityReadAccess";
        internal const string NmAccessWrite = "EntityWriteAccess";
        internal const string NmPath = "EntityPath";
        internal const string NmTypeNode = "EntityType";
        internal const string NmTypePath = "EntityPathType";
        internal const string NmTypeValue = "EntityValueType";
    }
}
