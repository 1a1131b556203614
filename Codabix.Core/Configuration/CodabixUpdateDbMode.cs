/*
 * Database update mode: Normal as the zero default, or Restricted.
 */
namespace Codabix.Configuration
{
    public enum CodabixUpdateDbMode
    {
        Normal = 0,
        Restricted = 1,
    }
}
