/*
 * Issues signed login tokens and serves user records scoped by role. Authenticate accepts either
 * the admin login or a stored user's password and returns the user with an RSA-SHA512 JWT valid
 * seven days. Get and GetAll use the Role and Name of the principal passed to the constructor to
 * decide what a caller may read.
 */
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;

namespace Codabix.Web.Controllers;

public class UserServiceController : ServiceControllerBase
{
    public UserServiceController(ICodabixUserService userService, ClaimsPrincipal user, HttpContext httpContext)
        : base(userService, user, httpContext)
    {
    }

    public ActionResult<User> Authenticate(AuthenticateModel model)
    {
        User? user = null;

        ClaimsIdentity? claims = null;

        // A name matching the admin login never reaches the stored-user lookup, even when the
        // admin password fails.
        if (UserService.VerifyAdminLoginName(model.Username))
        {
            // Admin sign-in also needs AdminPrerequisite to equal the constant that fills all
            // three admin claims and is tested as the role.
            if (model.AdminPrerequisite == AdministrationPrerequisites.True &&
                UserService.GetAdminLoginPasswordVerification().Invoke(model.Password))
            {
                user = new User();

                claims = new ClaimsIdentity(new Claim[] {
                    new Claim(ClaimTypes.Name, AdministrationPrerequisites.True),
                    new Claim(ClaimTypes.Role, AdministrationPrerequisites.True),
                    new Claim(ClaimTypes.Surname, AdministrationPrerequisites.True)
                });
            }
        }
        else
        {
            ICodabixUser beltanixUser = UserService.GetUsers(queryUsername: model.Username).Users.FirstOrDefault()!;

            if (beltanixUser != null)
            {
                if (beltanixUser.VerifyLoginPassword(model.Password))
                {
                    user = new User(beltanixUser);

                    // Name and Role both carry the numeric id as an invariant string, which Get
                    // and GetAll parse back; Surname carries the user type.
                    claims = new ClaimsIdentity(new Claim[] {
                        new Claim(ClaimTypes.Name, user.Id!.Value.ToInvariantString()),
                        new Claim(ClaimTypes.Role, user.Id!.Value.ToInvariantString()),
                        new Claim(ClaimTypes.Surname, user.Type)
                    });
                }
            }
        }

        // Unknown name, wrong password and failed admin prerequisite all leave user null and get
        // the same 401.
        if (user == null)
        {
            return HttpContext.CreateProblemResult("401", LocalizedResources.InvalidUserNamePasswordCombinationMessage, null);
        }

        SecurityTokenDescriptor tokenDescriptor = new()
        {
            Subject = claims,
            Expires = DateTime.UtcNow.AddDays(7),
            SigningCredentials = new SigningCredentials(Authentication.IssuerSigningKeyWithPrivate(),
                (SecurityAlgorithms.RsaSha512))
        };

        JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();

        JwtSecurityToken token = tokenHandler.CreateJwtSecurityToken(tokenDescriptor);

        // The encoded token string travels in the response body.
        user.Token = tokenHandler.WriteToken(token);

        return Ok(user);
    }

    public ActionResult<User> Get(long id)
    {
        ICodabixUser beltanixUser = UserService.GetUsers(queryUserId: id).Users.FirstOrDefault()!;

        if (User.IsInRole(AdministrationPrerequisites.True))
        {
            if (beltanixUser != null)
            {
                return Ok(new User(beltanixUser));
            }

            return NotFound();
        }
        else
        {
            // Non-admins may read only the record whose id equals their Name claim: Name "42" with
            // id 42 succeeds, while 43 is forbidden.
            if (Int64.Parse(User.Identity!.Name!, CultureInfo.InvariantCulture) == id)
            {
                return Ok(new User(beltanixUser));
            }

            return Forbid();
        }
    }

    public ActionResult<List<User>> GetAll()
    {
        List<User> users = new();

        long? id = default!;

        if (!User.IsInRole(AdministrationPrerequisites.True))
        {
            // Non-admins are narrowed to their own id, while for admins id stays null when passed
            // as the filter.
            id = long.Parse(User.Identity!.Name!, CultureInfo.InvariantCulture);
        }

        IEnumerable<ICodabixUser> oUsers = UserService.GetUsers(queryUserId: id).Users;

        foreach (ICodabixUser oUser in oUsers)
        {
            users.Add(new User(oUser));
        }

        return Ok(users);
    }
}
