using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace Codabix.Web
{
    public static class WebConstants
    {
        /// <summary>
        /// The scheme of the tokens that <see cref="Authentication.TokenValidationParameters"/> validates (JWT bearer).
        /// </summary>
        public const string AuthenticationSchemeName = JwtBearerDefaults.AuthenticationScheme;

        /// <summary>
        /// The query parameter that carries the token where a client cannot set the Authorization header (WebSockets, server-sent events).
        /// </summary>
        public const string AuthenticationAccessTokenName = "access_token";
    }
}
