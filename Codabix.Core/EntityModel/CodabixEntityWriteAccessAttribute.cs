using System;
using System.Diagnostics;

namespace Codabix.EntityModel
{
    /// <summary>
    /// An attribute to express the required access level to write a <see cref="ICodabixEntity"/>'s value from the underlying node's <see cref="CodabixNodeProperty.WritePropertyAccess"/> value.
    /// </summary>
    /// <seealso cref="CodabixEntityReadAccessAttribute"/>
    [AttributeUsage( AttributeTargets.Class             | 
                     AttributeTargets.Method            | 
                     AttributeTargets.Property          | 
                     AttributeTargets.Parameter         | 
                     AttributeTargets.ReturnValue,
                     AllowMultiple  = false,
                     Inherited      = true)]
    public class CodabixEntityWriteAccessAttribute : Attribute
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodePropertyAccess _access;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodePropertyAccess _exclude;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodePropertyAccess _include;

        /// <summary>
        /// Starts from the default write access of an entity (none); use <see cref="Include"/> and <see cref="Exclude"/> to change it.
        /// </summary>
        public CodabixEntityWriteAccessAttribute()
            : this(CodabixEntity.EmptyPropertyAccess)
        {
        }

        public CodabixEntityWriteAccessAttribute(CodabixNodePropertyAccess access)
        {
            _access     = access;
        }
        
        /// <summary>
        /// Gets required access level for writing a specific <see cref="ICodabixEntity"/>.
        /// </summary>
        public CodabixNodePropertyAccess Access => (_access | _include) & ~_exclude;
        
        /// <summary>
        /// Gets or sets the required access to <b>NOT</b> write the <see cref="ICodabixEntity"/>.
        /// </summary>
        public CodabixNodePropertyAccess Exclude
        {
            get => _exclude;
            set => _exclude = value;
        }
        
        /// <summary>
        /// Gets or sets the required access to write the <see cref="ICodabixEntity"/> <b>ADDITIONALLY</b> to
        /// the access level specified on initialization.
        /// </summary>
        public CodabixNodePropertyAccess Include
        {
            get => _include;
            set => _include = value;
        }
    }
}
