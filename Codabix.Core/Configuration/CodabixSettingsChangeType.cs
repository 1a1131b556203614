/*
 * Kinds of change to settings, with None as zero default.
 */
namespace Codabix.Configuration
{
    public enum CodabixSettingsChangeType
    {
        None = 0,
        Created = 1,
        Updated = 2,
        Deleted = 3,
    }
}
