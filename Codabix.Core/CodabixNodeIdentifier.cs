using System;
using System.Diagnostics;
using Lorvirix.Extensions;

namespace Codabix
{

    /// <summary>
    /// Represents a identifier that contains both the unique local identifier, and the global unique identifier.
    /// </summary>
    public class CodabixNodeIdentifier
    {

        /// <summary>
        /// The <c>global</c> identifier of the object, which survives a session based lifetime, allowing it to be unique across multiple users and countless versions.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid _global;

        /// <summary>
        /// The <c>local</c> identifier of the object which may not necessarily survive a session-based lifetime and is only meant to be used temporarily.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long _local;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="CodabixNodeIdentifier"/></c> class with the specified <c>local</c> and <c>global</c> identifier values.
        /// </summary>
        /// <param name="local">The <c>local</c> identifier of the object which may not necessarily survive a session-based lifetime and is only meant to be used temporarily.</param>
        /// <param name="global">The <c>global</c> identifier of the object, which survives a session based lifetime, allowing it to be unique across multiple users and countless versions.</param>
        public CodabixNodeIdentifier( long local, Guid global )
        {
            // Neither part is validated. ToString gives the local value, "@", then the GUID in "D"
            // form, hyphenated and uppercased.
            _local = local;
            _global = global;
        }

        /// <summary>
        /// Determines whether the specified <c>CodabixNodeIdentifier</c> instances are equal.
        /// </summary>
        /// <param name="left">The first <c>CodabixNodeIdentifier</c> to compare.</param>
        /// <param name="right">The second <c>CodabixNodeIdentifier</c> to compare.</param>
        public static bool operator ==( CodabixNodeIdentifier left, CodabixNodeIdentifier right ) => Equals( left, right );

        /// <summary>
        /// Determines whether the specified <c>CodabixNodeIdentifier</c> instances are not equal.
        /// </summary>
        /// <param name="left">The first <c>CodabixNodeIdentifier</c> to compare.</param>
        /// <param name="right">The second <c>CodabixNodeIdentifier</c> to compare.</param>
        public static bool operator !=( CodabixNodeIdentifier left, CodabixNodeIdentifier right ) => !( left == right );

        /// <summary>
        /// Gets the <c>global</c> identifier of the object.
        /// </summary>
        public Guid Global => _global;

        /// <summary>
        /// Gets the <c>local</c> identifier of the object.
        /// </summary>
        public long Local => _local;



        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        public override bool Equals( object obj )
        {
            // Null and objects of other types end here, so Equals(null) is false. The == operator
            // goes through object.Equals(left, right), which treats two nulls as equal and
            // otherwise calls this override.
            if ( obj is not CodabixNodeIdentifier other )
                return false;

            // Shortcut for the same instance; the result matches the field comparison below.
            if ( ReferenceEquals( this, other ) )
                return true;

            // Both parts must match: the same local value with a different global GUID is a
            // different identifier. GetHashCode combines exactly these two fields, so equal
            // identifiers always hash alike, as dictionary and keyed collection lookups require.
            return _local.Equals( other._local ) && _global.Equals( other._global );
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine( _local, _global );

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        public override string ToString() => _local.ToInvariantString() + "@" + _global.ToString( "D" ).ToUpperInvariant();
    }

}
