// The namespace Lorvirix.Extensions is named by `using` lines in Codabix.Core (CodabixNodeIdentifier.cs,
// CodabixNodeContext.cs, CodabixEntityMethodTypeMemberSchema.cs); those files use no type from it (the Lorvirix
// extension methods they call live in namespace Lorvirix). This declaration makes the namespace exist.
namespace Lorvirix.Extensions
{
}
