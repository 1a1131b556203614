/*
 * Declares the logging contract for entity status messages. Every operation comes as a void method
 * plus a Task-returning Async twin with the same parameters. Log takes an explicit
 * CodabixEntityStatusCategory, while LogError, LogInformation and LogWarning carry the level in
 * their names. Each group has three overloads, taking a message alone, a message with an int code,
 * or a message with an exception, and all end with params arguments.
 */
using System.Threading.Tasks;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityStatusLogger
    {
        /// <summary>
        /// Callers may omit the trailing arguments, and the params array then arrives empty rather
        /// than null.
        /// </summary>
        void Log(CodabixEntityStatusCategory category, string message, params object[] arguments);

        Task LogAsync(CodabixEntityStatusCategory category, string message, params object[] arguments);

        void Log(CodabixEntityStatusCategory category, int code, string message, params object[] arguments);

        Task LogAsync(CodabixEntityStatusCategory category, int code, string message, params object[] arguments);

        void Log(CodabixEntityStatusCategory category, System.Exception exception, string message,
            params object[] arguments);

        Task LogAsync(CodabixEntityStatusCategory category, System.Exception exception, string message,
            params object[] arguments);

        /// <summary>
        /// Same shape as the message-only Log overload, minus the category, which the method name
        /// fixes.
        /// </summary>
        void LogError(string message, params object[] arguments);

        Task LogErrorAsync(string message, params object[] arguments);

        void LogError(int code, string message, params object[] arguments);

        Task LogErrorAsync(int code, string message, params object[] arguments);

        void LogError(System.Exception exception, string message, params object[] arguments);

        Task LogErrorAsync(System.Exception exception, string message, params object[] arguments);

        void LogInformation(string message, params object[] arguments);

        Task LogInformationAsync(string message, params object[] arguments);

        void LogInformation(int code, string message, params object[] arguments);

        Task LogInformationAsync(int code, string message, params object[] arguments);

        void LogInformation(System.Exception exception, string message, params object[] arguments);

        Task LogInformationAsync(System.Exception exception, string message, params object[] arguments);

        void LogWarning(string message, params object[] arguments);

        Task LogWarningAsync(string message, params object[] arguments);

        void LogWarning(int code, string message, params object[] arguments);

        Task LogWarningAsync(int code, string message, params object[] arguments);

        void LogWarning(System.Exception exception, string message, params object[] arguments);

        Task LogWarningAsync(System.Exception exception, string message, params object[] arguments);
    }
}
