using System.Security.Claims;

namespace Codabix.Web.Controllers
{
    public partial class NodeServiceController
    {
        /// <summary>
        /// A node service controller outside of an HTTP request (the SignalR hub); error results then carry no trace id.
        /// </summary>
        public NodeServiceController(ICodabixNodeService nodeService, ICodabixUserService userService, ClaimsPrincipal user)
            : this(nodeService, userService, user, null)
        {
        }
    }
}
