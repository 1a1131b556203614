using System.Diagnostics;
using System.Security.Cryptography;
using Lorvirix.ProductModel;



namespace Lorvirix.Licensing
{
    /// <summary>
    /// Represents the license-user of the generated/signed licenses.
    /// </summary>
    [Preserve]
    public abstract class LicenseUser
    {
        /// <summary>
        /// Every backing field is hidden from the debugger's variable windows, so a watch on a
        /// license-user shows each value once, through its property rather than twice. Being
        /// readonly, these fields can only be assigned inside a constructor of this class.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string cityName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string contactFirstName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string contactLastName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string companyName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string countryName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string email;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string firstName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string lastName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string retailerName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string streetName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string streetNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string zipCode;

        /// <summary>
        /// Gets the name of the city of this license-user.
        /// </summary>
        public virtual string CityName
        {
            // Each getter is virtual, so a derived license-user may return its own value instead
            // of this field. Code that reads user data should go through the properties, not
            // assume the stored field is what callers see.
            get { return this.cityName; }
        }

        /// <summary>
        /// Gets the first name of the contactperson in the related company.
        /// </summary>
        public virtual string ContactFirstName
        {
            get { return this.contactFirstName; }
        }

        /// <summary>
        /// Gets the last name of the contactperson in the related company.
        /// </summary>
        public virtual string ContactLastName
        {
            get { return this.contactLastName; }
        }

        /// <summary>
        /// Gets the name of the company of this license-user.
        /// </summary>
        public virtual string CompanyName
        {
            get { return this.companyName; }
        }

        /// <summary>
        /// Gets the name of the country of this license-user.
        /// </summary>
        public virtual string CountryName
        {
            get { return this.countryName; }
        }

        /// <summary>
        /// Gets the E-Mail-Address of this license-user.
        /// </summary>
        public virtual string Email
        {
            get { return this.email; }
        }

        /// <summary>
        /// Gets the first name of this license-user.
        /// </summary>
        public virtual string FirstName
        {
            get { return this.firstName; }
        }

        /// <summary>
        /// Gets the last name of this license-user.
        /// </summary>
        public virtual string LastName
        {
            get { return this.lastName; }
        }

        /// <summary>
        /// Gets the name of the retailer.
        /// </summary>
        public virtual string RetailerName
        {
            // RetailerName is a plain string kept alongside the personal and company fields;
            // nothing in this class derives or checks it.
            get { return this.retailerName; }
        }

        /// <summary>
        /// Gets the name of the street of this license-user.
        /// </summary>
        public virtual string StreetName
        {
            get { return this.streetName; }
        }

        /// <summary>
        /// Gets the number of the street of this license-user.
        /// </summary>
        public virtual string StreetNumber
        {
            get { return this.streetNumber; }
        }

        /// <summary>
        /// Gets the zip-code of this license-user.
        /// </summary>
        public virtual string ZipCode
        {
            // No getter here validates, trims or substitutes a default, so any of these may be
            // null or empty if that is what was stored.
            get { return this.zipCode; }
        }
    }
}
