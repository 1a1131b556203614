/*
 * Request body for authentication: data annotations require both credentials, and a computed
 * read-only property is derived from the user name.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web
{
    public class AuthenticateModel 
    {
        #region Public Properties

        [Required]
        public System.String Username { get; set; }

        #endregion

        #region Public Properties

        [Required]
        public System.String Password { get; set; }

        #endregion

        #region Auto Properties

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public System.String AdminPrerequisite
        {
            get
            {
                // String equality here is ordinal and case-sensitive, so "Admin" or " admin"
                // yields null, and the JsonIgnore condition above then omits the property from
                // serialized output.
                if (Username == "admin")
                {
                    return "admin";
                }

                return null;
            }
        }

        #endregion
    }
}
