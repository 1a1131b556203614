namespace Lorvirix.Reflection
{
    using System;
    using System.Reflection;

    public partial class AssemblyInfo
    {
        /// <summary>
        /// Gets the company name (<see cref="AssemblyCompanyAttribute"/>) or null if not available.
        /// </summary>
        public string Company => this.GetAttributeValue<AssemblyCompanyAttribute, string>(attribute => attribute.Company);

        /// <summary>
        /// Gets the file version (<see cref="AssemblyFileVersionAttribute"/>) or null if not available.
        /// </summary>
        public Version FileVersion => this.GetAttributeValue<AssemblyFileVersionAttribute, Version>(
            attribute => Version.TryParse(attribute.Version, out Version version) ? version : null);

        /// <summary>
        /// Gets the informational version (<see cref="AssemblyInformationalVersionAttribute"/>) or null if not available.
        /// </summary>
        public string InformationalVersion => this.GetAttributeValue<AssemblyInformationalVersionAttribute, string>(attribute => attribute.InformationalVersion);

        /// <summary>
        /// Gets the product name (<see cref="AssemblyProductAttribute"/>) or null if not available.
        /// </summary>
        public string Product => this.GetAttributeValue<AssemblyProductAttribute, string>(attribute => attribute.Product);

        /// <summary>
        /// Gets the title (<see cref="AssemblyTitleAttribute"/>) or null if not available.
        /// </summary>
        public string Title => this.GetAttributeValue<AssemblyTitleAttribute, string>(attribute => attribute.Title);
    }
}
