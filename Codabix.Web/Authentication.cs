/*
 * Supplies JWT bearer validation settings. The signing key is built from the public parameters of
 * the shared signing instance, and a separate internal accessor builds a key that also carries the
 * private parameters.
 */
using Codabix.Security;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

namespace Codabix.Web
{
    public static class Authentication
    {
        #region Auto Properties

        /// <summary>
        /// A new parameter object is built on every read. Only the signing key is validated, and
        /// issuer and audience are not checked.
        /// </summary>
        public static TokenValidationParameters TokenValidationParameters => new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = IssuerSigningKey,

            ValidateIssuer = false,
            ValidateAudience = false,
            NameClaimType = ResourceStrings.jb(2109075393),
            RoleClaimType = ResourceStrings.jb(2109075200)
        };

        #endregion

        #region Auto Properties

        /// <summary>
        /// Passes false, so the private parameters are not requested and this key carries only what
        /// is needed to verify.
        /// </summary>
        public static RsaSecurityKey IssuerSigningKey => new RsaSecurityKey(Codabix.Security.CodabixSigning.Instance.GetRSAParameters(false));

        #endregion

        #region Public Methods

        /// <summary>
        /// Assigns a freshly built parameter set, replacing any set placed on the options earlier.
        /// </summary>
        public static void Configure(JwtBearerOptions options)
        {
            (options).TokenValidationParameters = TokenValidationParameters;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Passes true to include the private parameters, so unlike the public property this key
        /// can produce signatures; it is visible only inside the assembly.
        /// </summary>
        internal static RsaSecurityKey IssuerSigningKeyWithPrivate()
        {
            return new RsaSecurityKey(Codabix.Security.CodabixSigning.Instance.GetRSAParameters(true));
        }

        #endregion
    }
}
