namespace Lorvirix;

internal static class ObjectExtensions
{
    /// <summary>
    /// Casts a value to one of its base types or interfaces at compile time.
    /// </summary>
    public static T StaticCast<T>(this T value) => value;
}
