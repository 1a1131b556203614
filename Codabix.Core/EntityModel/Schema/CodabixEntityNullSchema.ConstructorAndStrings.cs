namespace Codabix.EntityModel.Schema;

public sealed partial class CodabixEntityNullSchema
{
    private CodabixEntityNullSchema()
        : base("Null", CodabixEntityType.GetType(CodabixNodeType.Folder))
    {
    }

    private static class Strings
    {
        internal const string ThrowCreateEntityNotSupported = "The null schema does not describe an entity and cannot create one.";

        internal const string SuffixNullObject = " (null)";
    }
}
