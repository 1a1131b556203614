using System.Collections.Generic;
using System.Diagnostics;

namespace Lorvirix.Licensing
{
    /// <summary>
    /// A license user whose data is read from the key/value pairs of a license code.
    /// </summary>
    [Preserve]
    public class LicenseCodeUser : LicenseUser
    {
        #region Private fields

        /// <summary>
        /// Holds the parsed key/value pairs; every property reads from it on each access and
        /// nothing is cached.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, string> lookup;

        #endregion Private fields

        #region Internal constructors

        internal LicenseCodeUser(Dictionary<string, string> lookup)
        {
            Guard.DenyNull(lookup, aa.mo(111052684), false);

            // Kept by reference, not copied, so later changes the caller makes to the dictionary
            // show up in the properties.
            this.lookup = lookup;
        }

        #endregion Internal constructors

        #region Public properties

        /// <summary>
        /// Gets the name of the user's city.
        /// </summary>
        public override string CityName => lookup.TryGetValue(aa.mo(111068754), out string value) ? value : null;

        /// <summary>
        /// Gets the first name of the user's contact person.
        /// </summary>
        public override string ContactFirstName => lookup.TryGetValue(aa.mo(111068551), out string value) ? value : FirstName;

        /// <summary>
        /// Gets the last name of the user's contact person.
        /// </summary>
        public override string ContactLastName => lookup.TryGetValue(aa.mo(111068528), out string value) ? value : LastName;

        /// <summary>
        /// Gets the name of the user's company.
        /// </summary>
        public override string CompanyName => lookup.TryGetValue(aa.mo(111068959), out string value) ? value : null;

        /// <summary>
        /// Gets the name of the user's country.
        /// </summary>
        public override string CountryName => lookup.TryGetValue(aa.mo(111068786), out string value) ? value : null;

        /// <summary>
        /// Gets the user's email address.
        /// </summary>
        public override string Email => lookup.TryGetValue(aa.mo(111068853), out string value) ? value : null;

        /// <summary>
        /// Gets the user's first name.
        /// </summary>
        public override string FirstName => lookup.TryGetValue(aa.mo(111068922), out string value) ? value : null;

        /// <summary>
        /// Gets the user's last name.
        /// </summary>
        public override string LastName => lookup.TryGetValue(aa.mo(111068895), out string value) ? value : null;

        /// <summary>
        /// Gets the name of the retailer.
        /// </summary>
        public override string RetailerName => lookup.TryGetValue(aa.mo(111068668), out string value) ? value : null;

        /// <summary>
        /// Gets the license serial number.
        /// </summary>
        public string SerialNumber => lookup.TryGetValue(aa.mo(111068522), out string value) ? value : lookup.TryGetValue(aa.mo(111068487), out value) ? value : null;

        /// <summary>
        /// Gets the user's street.
        /// </summary>
        public override string StreetName => lookup.TryGetValue(aa.mo(111068717), out string value) ? value : null;

        /// <summary>
        /// Gets the user's street number.
        /// </summary>
        public override string StreetNumber => lookup.TryGetValue(aa.mo(111068687), out string value) ? value : null;

        /// <summary>
        /// Gets a value indicating whether branding should be suppressed.
        /// </summary>
        public bool UseNoBranding
        {
            get
            {
                if (lookup.TryGetValue(aa.mo(111068494), out string value))
                {
                    // bool.TryParse accepts only "True" or "False" in any letter case, so a value
                    // such as "1" or "yes" falls through to false.
                    if (bool.TryParse(value, out bool flag))
                    {
                        return flag;
                    }
                }

                // A missing key and an unparsable value both leave branding enabled.
                return false;
            }
        }

        public int Volume
        {
            get
            {
                // Starting at 1 makes a missing key yield a volume of 1.
                int num = 1;
                // int.TryParse writes 0 to num when it fails, so a failed parse and a non-positive
                // number both need the reset below. For example, "5" gives 5, while "0", "-2" and
                // "abc" give 1.
                if ((lookup.TryGetValue(aa.mo(111068564), out string value)) &&
                    (!int.TryParse(value, out num) || (num <= 0)))
                {
                    num = 1;
                }

                return num;
            }
        }

        /// <summary>
        /// Gets the user's zip code.
        /// </summary>
        public override string ZipCode => lookup.TryGetValue(aa.mo(111068744), out string value) ? value : null;

        #endregion Public properties
    }
}
