namespace Codabix.EntityModel
{
    public enum CodabixEntityKeyType
    {
        Identifier = 0,
        Name = 1,
    }
}
