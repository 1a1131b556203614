/*
 * Stores a user service, caller principal and HTTP context given at construction and exposes them
 * to derived controllers.
 */
using System.Security.Claims;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Codabix.Web.Controllers;

public class ServiceControllerBase : ControllerBase
{
    private readonly HttpContext httpContext;

    private readonly ClaimsPrincipal user;

    private readonly ICodabixUserService userService;

    public ServiceControllerBase(ICodabixUserService userService, ClaimsPrincipal user, HttpContext httpContext)
    {
        this.userService = userService;
        this.user = user;
        this.httpContext = httpContext;
    }

    /// <summary>
    /// Hiding the ControllerBase members means derived code gets these injected values, not the
    /// framework's.
    /// </summary>
    public new HttpContext HttpContext => httpContext;

    public new ClaimsPrincipal User => user;

    public ICodabixUserService UserService => userService;
}
