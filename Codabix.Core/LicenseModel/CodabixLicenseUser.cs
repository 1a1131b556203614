using System.Diagnostics.CodeAnalysis;
using Lorvirix;
using Lorvirix.Licensing;

namespace Codabix.LicenseModel;

/// <summary>
/// Codabix-specific license user.
/// </summary>
public class CodabixLicenseUser
{
    /// <summary>
    /// The underlying license user.
    /// </summary>
    private readonly LicenseUser licenseUser;

    /// <summary>
    /// Constructs a license user.
    /// </summary>
    /// <param name="licenseUser">The underlying license user.</param>
    internal CodabixLicenseUser(LicenseUser licenseUser)
    {
        // Every property below reads through this field with no null check of its own, so a null
        // user has to be stopped here rather than at the first property access.
        Guard.DenyNull(licenseUser);

        // Only the reference is stored and no values are read yet, so each property returns
        // whatever the underlying user holds at the moment it is read. The constructor is
        // internal, so only this assembly creates instances.
        this.licenseUser = licenseUser;
    }

    /// <summary>
    /// Gets the name of the city where the user resides.
    /// </summary>
    public virtual string CityName => this.licenseUser.CityName;

    /// <summary>
    /// Gets the user's contact first name.
    /// </summary>
    public virtual string ContactFirstName => this.licenseUser.ContactFirstName;

    /// <summary>
    /// Gets the user's contact last name.
    /// </summary>
    public virtual string ContactLastName => this.licenseUser.ContactLastName;

    /// <summary>
    /// Gets the name of the company the user or contact belongs to.
    /// </summary>
    public virtual string CompanyName => this.licenseUser.CompanyName;

    /// <summary>
    /// Gets the name of the country where the user resides.
    /// </summary>
    public virtual string CountryName => this.licenseUser.CountryName;

    /// <summary>
    /// Gets the user's email address.
    /// </summary>
    public virtual string Email => this.licenseUser.Email;

    /// <summary>
    /// Gets the user's first name.
    /// </summary>
    public virtual string FirstName => this.licenseUser.FirstName;

    /// <summary>
    /// Gets the user's last name.
    /// </summary>
    public virtual string LastName => this.licenseUser.LastName;

    /// <summary>
    /// Gets the name of the retailer from whom the user purchased the product.
    /// </summary>
    public virtual string RetailerName => this.licenseUser.RetailerName;

    /// <summary>
    /// Gets the name of the street where the user resides.
    /// </summary>
    public virtual string StreetName => this.licenseUser.StreetName;

    /// <summary>
    /// Gets the street number where the user resides.
    /// </summary>
    public virtual string StreetNumber => this.licenseUser.StreetNumber;

    /// <summary>
    /// Gets the zip code of the city where the user resides.
    /// </summary>
    public virtual string ZipCode => this.licenseUser.ZipCode;
}
