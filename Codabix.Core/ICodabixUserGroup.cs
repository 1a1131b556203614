/*
 * User group with id, name, member users, node identifiers and one access type.
 */
using System;

namespace Codabix
{
    public interface ICodabixUserGroup
    {
        Int64 Id { get; }
        String Name { get; }
        CodabixNodeIdentifierReadOnlyCollection NodeIdentifiers { get; }
        CodabixUserReadOnlyCollection Users { get; }
        CodabixUserGroupAccessType AccessType { get; }
    }
}
