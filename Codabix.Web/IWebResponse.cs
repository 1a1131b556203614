/*
 * Contract for a response status and an error that may be null.
 */
namespace Codabix.Web;

public interface IWebResponse
{
    WebResponseStatus Status { get; set; }

    WebError? Error { get; set; }
}
