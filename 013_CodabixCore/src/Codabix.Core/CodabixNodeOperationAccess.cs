namespace Codabix;

[Flags]
public enum CodabixNodeOperationAccess : long
{
    ReadNodeValue = 1L,
    WriteNodeValue = 2L,
    AddChildNode = 4L,
    RemoveChildNode = 8L,
    ReadNodeHistoryValues = 16L,
    Delete = 32L,
    Execute = 64L,
    Full = 127L,
}
