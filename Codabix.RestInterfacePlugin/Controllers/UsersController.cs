/*
 * Serves user endpoints over REST by handing each action to a UserServiceController. That
 * controller is built from the plugin's shared user service and the current request's user and
 * HTTP context. Authenticate is open to anonymous callers, while Get and GetAll need an authorized
 * caller. A lowest-priority catch-all route turns any unmatched path into a 404 problem-details
 * response.
 */
using Codabix.Web;
using Codabix.Web.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using NSwag.Annotations;
using System.Text.Json;

namespace Codabix.RestInterfacePlugin.Controllers
{
    [Authorize]
    [ApiController]
    public class UsersController : ControllerBase
    {
        const int MaxCount = 10000;

        private readonly ICodabixUserService userService;
        private readonly UserServiceController userServiceController;

        readonly JsonSerializerOptions serializerOptions;

        public UsersController(IActionContextAccessor actionContextAccessor)
        {
            userService = Plugin.Instance.UserService;
            // The wrapper is created per controller instance from the current request, so it needs
            // a non-null ActionContext when the controller is constructed.
            userServiceController = new UserServiceController(userService, actionContextAccessor.ActionContext.HttpContext.User, actionContextAccessor.ActionContext.HttpContext);

            serializerOptions = new JsonSerializerOptions();
            JsonOptionConfigurator.Configure(serializerOptions);
        }

        [OpenApiIgnore]
        [Route("{*url}", Order = 999)]
        public IActionResult CatchAll(string url)
        {
            // Order 999 makes this route match only after the others fail; for a request to
            // "foo/bar" the detail reads "Route 'foo/bar' is not supported."
            return NotFoundResponseFactory.Create(HttpContext, "Not Found", "Route '" + url + "' is not supported.");
        }

        [AllowAnonymous]
        [HttpPost("authenticate")]
        public IActionResult Authenticate([FromBody] AuthenticateModel model)
        {
            return userServiceController.Authenticate(model).Result;
        }

        [HttpGet("{id}")]
        public IActionResult Get(long id)
        {
            return userServiceController.Get(id).Result;
        }

        [HttpGet("")]
        public IActionResult GetAll()
        {
            return userServiceController.GetAll().Result;
        }
    }
}
