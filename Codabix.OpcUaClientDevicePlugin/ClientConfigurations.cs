/*
 * An empty internal static class; it declares no members and adds no behavior.
 */
#nullable enable

internal static class ClientConfigurations
{
}
