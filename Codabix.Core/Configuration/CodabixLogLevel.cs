/*
 * Log levels in steps of 10, with Disabled at 100 above all.
 */
namespace Codabix.Configuration
{
    public enum CodabixLogLevel
    {
        Debug = 0,
        Info = 10,
        Warning = 20,
        Error = 30,
        Disabled = 100,
    }
}
