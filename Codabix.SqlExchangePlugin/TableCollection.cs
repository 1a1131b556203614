using Codabix.EntityModel;

/// <summary>
/// Defines the collection of tables of a database channel.
/// </summary>
[CodabixEntity(Name = "Tables", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different tables of the database.")]
internal sealed class TableCollection : CodabixEntityObjectCollection<TableEntity>
{
}

/// <summary>
/// Defines the collection of procedures of a database channel.
/// </summary>
[CodabixEntity(Name = "Procedures", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different procedures of the database.")]
internal sealed class ProcedureCollection : CodabixEntityObjectCollection<VoidOperation>
{
}

/// <summary>
/// Defines the collection of functions of a database channel.
/// </summary>
[CodabixEntity(Name = "Functions", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different functions of the database.")]
internal sealed class FunctionCollection : CodabixEntityObjectCollection<ReturningOperation>
{
}
