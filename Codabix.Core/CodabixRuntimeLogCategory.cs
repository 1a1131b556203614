/*
 * Log categories rising with severity; Information, Load and DatabaseConnect share Info's value 1.
 */
namespace Codabix
{
    public enum CodabixRuntimeLogCategory
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        Information = Info,
        Load = Info,
        DatabaseConnect = Info,
    }
}
