using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Reflection
{
    /// <summary>
    /// Extended build information.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class AssemblyBuildInfoAttribute : Attribute
    {
        private readonly DateTime buildDate;
        private readonly int buildNumber;
        private readonly string buildId;

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber) {
            this.buildDate = DateTime.ParseExact(buildDate, @"yyyy-MM-ddTHH\:mm\:ssK", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            this.buildNumber = buildNumber;
        }

        public AssemblyBuildInfoAttribute(string buildDate, int buildNumber, string buildId) : this(buildDate, buildNumber) {
            this.buildId = buildId;
        }

        public DateTime BuildDate {
            get { return this.buildDate; }
        }

        public int BuildNumber {
            get { return this.buildNumber; }
        }

        public string BuildId {
            get { return this.buildId; }
        }
    }
}
