/*
 * Access levels stored as long; Read and READ alias 10, while Write, WRITE and ReadWrite alias 20.
 */
namespace Codabix
{
    public enum CodabixUserGroupAccessType : long
    {
        NoAccess = 0,
        ReadOnlyAccess = 10,
        ReadWriteAccess = 20,
        None = NoAccess,
        Read = ReadOnlyAccess,
        READ = ReadOnlyAccess,
        ReadWrite = ReadWriteAccess,
        Write = ReadWriteAccess,
        WRITE = ReadWriteAccess,
    }
}
