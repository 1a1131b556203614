/*
 * Exposes user authentication and user lookup over SignalR by forwarding each hub call to a
 * UserServiceController and blocking on its task result. The controller is built lazily from the
 * plugin-wide user service and the calling connection's principal. It is then cached for the
 * lifetime of this hub instance. The class-level authorization applies to every method except
 * Authenticate.
 */
using Codabix.Web;
using Codabix.Web.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;

namespace Codabix.SignalRInterfacePlugin.Hubs
{
    [Authorize]
    internal class UsersHub : Hub
    {
        private readonly ICodabixUserService userService;

        private Codabix.Web.Controllers.UserServiceController userServiceController;

        /// <summary>
        /// Built on first access rather than in the constructor, because it needs the caller's
        /// principal from Context.
        /// </summary>
        private Codabix.Web.Controllers.UserServiceController Controller =>
            this.userServiceController ??= new UserServiceController(this.userService, this.Context.User, null);

        public UsersHub()
        {
            // Relies on the Plugin constructor having already run, since Instance is only assigned
            // there.
            this.userService = Plugin.Instance!.UserService;

        }

        /// <summary>
        /// Exempt from the class-level Authorize so callers without a signed-in user can reach it.
        /// </summary>
        [AllowAnonymous]
        public IActionResult Authenticate(AuthenticateModel model) => Controller.Authenticate(model).Result;

        public IActionResult Get(long id) => Controller.Get(id).Result;

        public IActionResult GetAll() => Controller.GetAll().Result;

        private bool TryFindNodes(ICodabixNodeLock nodeLock, IEnumerable<CodabixNodeQueryIdentifier> identifiers, out List<ICodabixNode> result, out List<CodabixNodeQueryIdentifier> notFoundIds)
        {
            result = new List<ICodabixNode>();
            notFoundIds = new List<CodabixNodeQueryIdentifier>();
            foreach (var identifier in identifiers)
            {
                var node = nodeLock.FindNode(identifier, CodabixFindNodeOptions.ReturnNullIfNotFound);
                if (node == null)
                {
                    notFoundIds.Add(identifier);
                    continue;
                }

                result.Add(node);
            }

            return notFoundIds.Count == 0;
        }
    }
}
