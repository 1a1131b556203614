namespace Codabix.EntityModel
{
    public enum CodabixEntityKeyType
    {
        Identifier = 0,
        Name = 1,

        // Names under which callers use the same key types.
        Default = Identifier,
        None = Identifier,
        ByIdentifier = Identifier,
        Id = Identifier,
        Guid = Identifier,
        Integer = Identifier,
        Index = Identifier,
        Generated = Identifier,
        Automatic = Name,
        Key = Name,
        Constant = Name,
        XmlNodeName = Name,
        NonEmptyString = Name,
        Path = Name,
        Raw = Name,
        Readonly = Name,
        Singleton = Name,
        Composite = Name,
        Resource = Name,
        Current = Name,
    }
}
