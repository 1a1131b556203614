/*
 * An attribute that sets the operation access of a class, method or property. Access starts from a
 * given value or the entity default, removes the Exclude flags, then adds the Include flags. For
 * example, with base A|B, Exclude B and Include C, the result is A|C; a flag in both Include and
 * Exclude stays set.
 */
using System;
using System.Diagnostics;

namespace Codabix.EntityModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CodabixEntityOperationAccessAttribute: Attribute
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodeOperationAccess access;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodeOperationAccess exclude;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixNodeOperationAccess include;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts from the default operation access of an entity; use <see cref="Include"/> and <see cref="Exclude"/> to change it.
        /// </summary>
        public CodabixEntityOperationAccessAttribute()
            : this(CodabixEntity.DefaultOperationAccess)
        {
        }

        public CodabixEntityOperationAccessAttribute(CodabixNodeOperationAccess access)
        {
            this.access = access;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Computed on each read, so Include and Exclude can be set in any order.
        /// </summary>
        public CodabixNodeOperationAccess Access => (access & ~exclude) | include;

        public CodabixNodeOperationAccess Exclude
        {
            get => exclude;
            set => exclude = value;
        }

        public CodabixNodeOperationAccess Include
        {
            get => include;
            set => include = value;
        }

        #endregion
    }
}
