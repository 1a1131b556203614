/*
 * Names the type that holds resources for a class, method, property, parameter or return value,
 * with at most one per target. The type is fixed by the constructor, and Name is an optional
 * setting that stays null unless it is assigned.
 */
using System;
using System.Diagnostics;

namespace Codabix.EntityModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = true)]
    public class CodabixEntityResourcesAttribute: Attribute
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type type;

        #endregion

        #region Constructors

        public CodabixEntityResourcesAttribute(Type type)
        {
            this.type = type;
        }

        #endregion

        #region Properties

        public string Name
        {
            get => name;
            set => name = value;
        }

        public Type Type => type;

        #endregion
    }
}
