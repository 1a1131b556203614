#nullable enable

using System.Xml.Serialization;
using Beltanix;
using Beltanix.EntityModel;

[BeltanixEntity(
    Name = "Status",
    KeyType = BeltanixEntityKeyType.Resource
)]
internal sealed class StatusEntity : BeltanixEntityObject
{
    [BeltanixEntity(Order = 10)]
    [BeltanixEntityOperationAccess(Exclude = BeltanixNodeOperationAccess.Write)]
    public uint Code
    {
        get
        {
            return GetValue(nameof(Code), 0U);
        }
    }

    [BeltanixEntity(Order = 20)]
    [BeltanixEntityOperationAccess(Exclude = BeltanixNodeOperationAccess.Write)]
    public string? Text
    {
        get
        {
            return GetValue<string?>(nameof(Text), null);
        }
    }
}
