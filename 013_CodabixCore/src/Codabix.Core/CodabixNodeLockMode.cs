namespace Codabix;

public enum CodabixNodeLockMode
{
    Read = 0,
    ReadWrite = 1,
}
