/*
 * Declares the two exchange modes, Implicit and Explicit.
 */
namespace Codabix.XmlExchangePlugin
{
    internal enum XmlExchangeMode
    {
        Implicit,
        Explicit
    }
}
