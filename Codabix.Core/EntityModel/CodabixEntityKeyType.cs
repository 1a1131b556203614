namespace Codabix.EntityModel
{
    public enum CodabixEntityKeyType
    {
        Identifier = 0,
        Name = 1,

        // Names under which callers use the same key types.
        Automatic = Name,
        Generated = Name,
        Key = Name,
        // the SQL Exchange table's ColumnsSet: a fixed member, found again by its name
        Index = Name,
        Constant = Name,
        XmlNodeName = Name,
        NonEmptyString = Name,
        Path = Name,
        Raw = Name,
        Readonly = Name,
        Singleton = Name,
        Composite = Name,
        Instance = Name,
        Integer = Name,
        Resource = Name,
        Current = Name,
        // the OPC UA server's fixed settings (Transport, Diagnostics, Security, the policies) carry no identifier of their own
        Id = Name,
        // the EUROMAP report's fixed settings (Schedule, Condition) likewise
        None = Name,
        // the Socket channel's Endpoints and its Receive and Transmit endpoints likewise
        Default = Name,
        ByIdentifier = Name,
        // the MQTT channel's Transport and Application settings likewise
        Guid = Name,
    }
}
