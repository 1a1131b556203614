namespace Codabix
{
    public enum CodabixUserGroupAccessType : long
    {
        NoAccess = 0,
        ReadOnlyAccess = 10,
        ReadWriteAccess = 20,
    }
}
