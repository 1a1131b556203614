/*
 * Turns a FormatException into a problem-details body with status 406, a fixed title, the
 * exception message as detail, and an extra Error code property.
 */
using Hellang.Middleware.ProblemDetails;
using Microsoft.AspNetCore.Http;

namespace Codabix.RestInterfacePlugin
{
    internal class FormatProblemDetails : Microsoft.AspNetCore.Mvc.ProblemDetails
    {
        string error;

        public FormatProblemDetails(System.FormatException ex)
        {
            Error = "InvalidRequestFormat";
            Title = "Input request is invalid.";
            Detail = ex.Message;
            Status = StatusCodes.Status406NotAcceptable;
        }

        public string Error { get => error; set => error = value; }
    }
}
