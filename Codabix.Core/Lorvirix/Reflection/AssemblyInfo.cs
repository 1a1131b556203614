namespace Lorvirix.Reflection
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Provides access to common assembly attributes.
    /// </summary>
    public partial class AssemblyInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Assembly assembly;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FileInfo file;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Func<DateTime> buildDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Func<string> buildId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Func<int> buildNumber;

        public AssemblyInfo(Assembly assembly)
        {
            Guard.DenyNull(assembly, nameof(assembly));

            this.assembly = assembly;

            string location = assembly.Location;
            if (!string.IsNullOrEmpty(location))
            {
                this.file = new FileInfo(location);
            }

            const string metaDataAttributeTypeName = "System.Reflection.AssemblyBuildInfoAttribute";
            Type metaDataAttributeType = assembly.GetType(metaDataAttributeTypeName);
            if (metaDataAttributeType != null)
            {
                Attribute metaDataAttribute = assembly.GetAttribute(metaDataAttributeType);

                if (metaDataAttribute != null)
                {
                    this.buildDate = Property.CreateDelegates<DateTime>(metaDataAttribute, "BuildDate").GetMethod;
                    this.buildId = Property.CreateDelegates<string>(metaDataAttribute, "BuildId").GetMethod;
                    this.buildNumber = Property.CreateDelegates<int>(metaDataAttribute, "BuildNumber").GetMethod;
                }
            }
        }

        /// <summary>
        /// Gets the assembly.
        /// </summary>
        public Assembly Assembly => this.assembly;

        /// <summary>
        /// Gets the build date or null if the respective metadata is not available.
        /// </summary>
        public DateTime? BuildDate => this.buildDate?.Invoke();

        /// <summary>
        /// Gets the build ID or null if the respective metadata is not available.
        /// </summary>
        public string BuildId => this.buildId?.Invoke();

        /// <summary>
        /// Gets the build number or null if the respective metadata is not available.
        /// </summary>
        public int? BuildNumber => this.buildNumber?.Invoke();

        /// <summary>
        /// Gets the assembly file.
        /// </summary>
        public FileInfo File => this.file;

        /// <summary>
        /// Gets a value indicating whether the informational version of the assembly resolves to a pre release.
        /// </summary>
        public bool IsPreRelease => !string.IsNullOrEmpty(this.VersionSuffix);

        /// <summary>
        /// Gets the version suffix of the informational version.
        /// </summary>
        public string VersionSuffix
        {
            get
            {
                string version = this.InformationalVersion;
                int plus = version?.IndexOf('+', StringComparison.Ordinal) ?? -1;
                string core = plus != -1 ? version.Substring(0, plus) : version;
                int dash = core?.IndexOf('-', StringComparison.Ordinal) ?? -1;
                return dash != -1 ? core.Substring(dash + 1) : null;
            }
        }

        private TValue GetAttributeValue<T, TValue>(Func<T, TValue> selector) where T : Attribute
        {
            T attribute = Assembly.GetAttribute<T>();
            return attribute is null ? default : selector(attribute);
        }
    }
}
