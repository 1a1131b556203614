/*
 * A status entity with two read-only properties: a numeric code that falls back to 0 and a text
 * that falls back to null. Neither has a setter, and write access is excluded from node
 * operations.
 */
#nullable enable

using System.Xml.Serialization;
using Codabix;
using Codabix.EntityModel;

[CodabixEntity(
    Name = "Status",
    KeyType = CodabixEntityKeyType.Resource
)]
internal sealed class StatusEntity : CodabixEntityObject
{
    [CodabixEntity(Order = 10)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public uint Code
    {
        get
        {
            return GetValue(nameof(Code), 0U);
        }
    }

    [CodabixEntity(Order = 20)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public string? Text
    {
        get
        {
            return GetValue<string?>(nameof(Text), null);
        }
    }
}
