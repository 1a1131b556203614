/*
 * An attribute that sets the read access of a class, method, property, parameter or return value.
 * Access is computed on each read: the start value loses the Exclude flags and then gains the
 * Include flags. For example, with start A|B, Exclude B and Include C, the result is A|C. A flag
 * named in both Include and Exclude stays set, because Include is applied last.
 */
using System;
using System.Diagnostics;

namespace Codabix.EntityModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = true)]
    public class CodabixEntityReadAccessAttribute: Attribute
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodePropertyAccess access;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodePropertyAccess exclude;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodePropertyAccess include;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts from the default read access of an entity; use <see cref="Include"/> and <see cref="Exclude"/> to change it.
        /// </summary>
        public CodabixEntityReadAccessAttribute()
            : this(CodabixEntity.DefaultPropertyAccess)
        {
        }

        public CodabixEntityReadAccessAttribute(CodabixNodePropertyAccess access)
        {
            this.access = access;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Include is applied after Exclude, so it wins for flags named in both.
        /// </summary>
        public CodabixNodePropertyAccess Access => (access & ~exclude) | include;

        public CodabixNodePropertyAccess Exclude
        {
            get => exclude;
            set => exclude = value;
        }

        public CodabixNodePropertyAccess Include
        {
            get => include;
            set => include = value;
        }

        #endregion
    }
}
