/*
 * Combinable retrieval flags; Create and Overwrite alias the two bits.
 */
namespace Codabix;

[Flags]
public enum CodabixNodeRetrievalOptions
{
    None = 0,
    CreateIfMissing = 1,
    UpdateIfExists = 2,
    Create = CreateIfMissing,
    Overwrite = UpdateIfExists,
}
