/// <summary>
/// Declares no members; only the type and its Preserve attribute exist.
/// </summary>
[Preserve]
internal static class StringHolders
{
}
