using System;
using System.Diagnostics;

namespace Lorvirix.ComponentModel
{
    /// <summary>
    /// Provides a default name for the marked member. Cannot be marked with the same attribute more than once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumMemberNameAttribute : Attribute
    {
        /// <summary>
        /// Contains the name of the member.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        /// <summary>
        /// Initializes a new instance of <see cref="EnumMemberNameAttribute" />.
        /// </summary>
        /// <param name="name">
        /// The name to assign to the member.
        /// </param>
        public EnumMemberNameAttribute(string name)
        {
            // Stored unchanged; EnumMember passes it through TrimToNull and uses the field name if
            // that yields null.
            this.name = name;
        }

        /// <summary>
        /// Gets the name of the member.
        /// </summary>
        public string Name
        {
            get => this.name;
        }
    }
}
