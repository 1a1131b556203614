/*
 * An assembly-level attribute carrying a build timestamp, a build number and an optional build
 * identifier. Its members are marked Preserve.
 */
using System;

namespace System.Reflection
{
    [AttributeUsage( AttributeTargets.Assembly, AllowMultiple = false, Inherited = false )]
    [Preserve]
    internal sealed class AssemblyBuildInfoAttribute : Attribute
    {
        [Preserve]
        public AssemblyBuildInfoAttribute( String buildDate, Int32 buildNumber )
        {
            // The string must match the format exactly, or ParseExact throws FormatException.
            // RoundtripKind sets the DateTime kind from the trailing K offset part.
            BuildDate   = DateTime.ParseExact( buildDate, @"yyyy-MM-ddTHH-mm-ss.fffK", Globalization.CultureInfo.InvariantCulture, Globalization.DateTimeStyles.RoundtripKind );
            BuildNumber = buildNumber;
        }

        [Preserve]
        public AssemblyBuildInfoAttribute( String buildDate, Int32 buildNumber, String buildId ) : this( buildDate, buildNumber )
        {
            // BuildId stays null when the two-argument constructor is used.
            BuildId = buildId;
        }

        [Preserve]
        public DateTime BuildDate { get; }

        [Preserve]
        public Int32 BuildNumber { get; }

        [Preserve]
        public String BuildId { get; }
    }
}
