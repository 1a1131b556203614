/*
 * Hands out a NodeAccess for a signed-in user. For users outside the admin role it parses the
 * identity name as a numeric user ID and loads that user first, failing if none exists; admins get
 * a null user. It then awaits a node lock and gives it to the new NodeAccess, which owns it from
 * then on, unless construction fails.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Codabix.Web
{
    public class NodeAccessManager
    {
        private readonly ICodabixNodeService nodeService;
        private readonly ICodabixUserService userService;

        public NodeAccessManager(ICodabixNodeService nodeService, ICodabixUserService userService)
        {
            this.nodeService = nodeService;
            this.userService = userService;
        }

        public async Task<NodeAccess> EnterNodeAccess(ClaimsPrincipal user, CodabixNodeLockMode mode = CodabixNodeLockMode.Default)
        {
            ICodabixUser codabixUser = null!;
            if (!user.IsInRole(CodabixConstants.Admin))
            {
                // The name is parsed with the invariant culture; a name that is not a number
                // throws here before any lock is taken.
                var id = long.Parse(user.Identity!.Name!, System.Globalization.CultureInfo.InvariantCulture);
                codabixUser = this.userService.GetUsers(false, null, id, null).Item1.FirstOrDefault()!;
                if (codabixUser == null)
                    throw new InvalidOperationException("Could not find codabix user.");
            }

            var nl = await this.nodeService.EnterLockAsync(mode);
            try
            {
                return new NodeAccess(nl, user, codabixUser);
            }
            catch
            {
                // NodeAccess releases only its access level when its constructor fails, so the
                // lock is disposed here.
                nl.Dispose();
                throw;
            }
        }
    }
}
