/*
 * Exposes one event record as a Codabix entity. It offers five read-only values (id, type, active
 * flag, message, time), each read by member name with a fallback. It also offers five accessors
 * that return the node bound to each member. All five values exclude write access.
 */
using System;

using Codabix;
using Codabix.EntityModel;

/// <summary>
/// The entity is named "Data" and keyed by path.
/// </summary>
[CodabixEntity(Name="Data",KeyType=CodabixEntityKeyType.Path)]
internal sealed class EventLogEntry:CodabixEntityObject
{
    #region--Eigenschaften--------------------------------------------------
    /// <summary>
    /// The Order values 10 to 50 set the member order; Exclude removes write access from the node.
    /// </summary>
    [CodabixEntity(Order=10),CodabixEntityOperationAccess(Exclude=CodabixNodeOperationAccess.Write)]
    public int EventId {get {return GetValue(nameof(EventId),0);}}

    [CodabixEntity(Order=20),CodabixEntityOperationAccess(Exclude=CodabixNodeOperationAccess.Write)]
    public string? EventType {get {return GetValue<string>(nameof(EventType),null);}}

    [CodabixEntity(Order=30),CodabixEntityOperationAccess(Exclude=CodabixNodeOperationAccess.Write)]
    public bool IsActive {get {return GetValue(nameof(IsActive),false);}}

    [CodabixEntity(Order=40),CodabixEntityOperationAccess(Exclude=CodabixNodeOperationAccess.Write)]
    public string? Message {get {return GetValue<string>(nameof(Message),null);}}

    [CodabixEntity(Order=50),CodabixEntityOperationAccess(Exclude=CodabixNodeOperationAccess.Write)]
    public DateTime Time {get {return GetValue(nameof(Time),default(DateTime));}}

    /// <summary>
    /// GetMember is called twice. Only a missing member raises InvalidOperationException; the
    /// null-forgiving operators add no runtime check, so a member whose Binding is null is not
    /// caught by this test. The other four node accessors follow the same pattern.
    /// </summary>
    public ICodabixNode EventIdNode {
        get {
            return GetMember(nameof(EventId))!=null?GetMember(nameof(EventId))!.Binding!.Node:throw new InvalidOperationException("The member does not exist or does not have a node assigned.");
        }
    }
    public ICodabixNode EventTypeNode {
        get {
            return GetMember(nameof(EventType))!=null?GetMember(nameof(EventType))!.Binding!.Node:throw new InvalidOperationException("The member does not exist or does not have a node assigned.");
        }
    }
    public ICodabixNode IsActiveNode {
        get {
            return GetMember(nameof(IsActive))!=null?GetMember(nameof(IsActive))!.Binding!.Node:throw new InvalidOperationException("The member does not exist or does not have a node assigned.");
        }
    }
    public ICodabixNode MessageNode {
        get {
            return GetMember(nameof(Message))!=null?GetMember(nameof(Message))!.Binding!.Node:throw new InvalidOperationException("The member does not exist or does not have a node assigned.");
        }
    }
    public ICodabixNode TimeNode {
        get {
            return GetMember(nameof(Time))!=null?GetMember(nameof(Time))!.Binding!.Node:throw new InvalidOperationException("The member does not exist or does not have a node assigned.");
        }
    }
    #endregion
}
