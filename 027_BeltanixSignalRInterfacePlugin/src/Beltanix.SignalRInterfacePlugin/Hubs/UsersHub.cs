using Beltanix.Web;
using Beltanix.Web.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;

namespace Beltanix.SignalRInterfacePlugin.Hubs
{
    [Authorize]
    internal class UsersHub : Hub
    {
        private readonly IBeltanixUserService userService;

        private readonly Beltanix.Web.Controllers.UserServiceController userServiceController;

        public UsersHub()
        {
            this.userService = Plugin.Instance!.UserService;
            this.userServiceController = new UserServiceController(this.userService, this.Context.User, null);
        }

        [AllowAnonymous]
        public IActionResult Authenticate(AuthenticateModel model) => userServiceController.Authenticate(model);

        public IActionResult Get(long id) => userServiceController.Get(id);

        public IActionResult GetAll() => userServiceController.GetAll();

        private bool TryFindNodes(IBeltanixNodeLock nodeLock, IEnumerable<BeltanixNodeQueryIdentifier> identifiers, out List<IBeltanixNode> result, out List<BeltanixNodeQueryIdentifier> notFoundIds)
        {
            result = new List<IBeltanixNode>();
            notFoundIds = new List<BeltanixNodeQueryIdentifier>();
            foreach (var identifier in identifiers)
            {
                var node = nodeLock.FindNode(identifier, BeltanixFindNodeOptions.ReturnNullIfNotFound);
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
