namespace Lorvirix;

/// <summary>
/// Provides extension methods for all objects.
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// Returns the value typed as <typeparamref name="T"/>: an up-cast (e.g. to an interface the value implements, also an
    /// explicitly implemented one) that the compiler checks, unlike a cast expression.
    /// </summary>
    /// <typeparam name="T">The type to view the value as.</typeparam>
    /// <param name="value">The value.</param>
    /// <returns>The same value.</returns>
    public static T StaticCast<T>(this T value) => value;
}
