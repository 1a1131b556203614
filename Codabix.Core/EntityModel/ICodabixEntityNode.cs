/*
 * Read-only view of node attributes in which most attributes come with a Has flag, e.g.
 * HasDisplayName beside DisplayName.
 */
using System;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityNode
    {
        String Description { get; }
        String DisplayName { get; }
        /// <summary>
        /// HasPathType and HasValueType have no getter of their own, while HasReadAccess and
        /// HasWriteAccess pair with ReadPropertyAccess and WritePropertyAccess.
        /// </summary>
        Boolean HasDescription { get; }
        Boolean HasDisplayName { get; }
        Boolean HasHistoryInterval { get; }
        Boolean HasHistoryOptions { get; }
        Boolean HasHistoryResolution { get; }
        Boolean HasName { get; }
        Boolean HasOperationAccess { get; }
        Boolean HasPath { get; }
        Boolean HasPathType { get; }
        Boolean HasReadAccess { get; }
        Boolean HasType { get; }
        Boolean HasValueType { get; }
        Boolean HasWriteAccess { get; }
        /// <summary>
        /// History interval and resolution are nullable, unlike HistoryOptions.
        /// </summary>
        Int32? HistoryInterval { get; }
        CodabixNodeHistoryOptions HistoryOptions { get; }
        Double? HistoryResolution { get; }
        CodabixNodeQueryIdentifier Identifier { get; }
        String Name { get; }
        CodabixNodeOperationAccess OperationAccess { get; }
        Object Path { get; }
        CodabixNodePropertyAccess ReadPropertyAccess { get; }
        CodabixEntityType Type { get; }
        CodabixNodePropertyAccess WritePropertyAccess { get; }
    }
}
