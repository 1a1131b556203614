/*
 * Marks a class with the Codabix type used for its path, at most once per class and inherited by
 * subclasses. Both constructors turn their argument, a CLR type or a type code, into a CodabixType
 * right away, and the result cannot change after construction.
 */
using System;
using System.Diagnostics;

namespace Codabix.EntityModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CodabixEntityPathTypeAttribute: Attribute
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixType type;

        #endregion

        #region Constructors

        public CodabixEntityPathTypeAttribute(Type type)
        {
            this.type = CodabixType.GetType(type);
        }

        public CodabixEntityPathTypeAttribute(CodabixTypeCode typeCode)
        {
            this.type = CodabixType.GetType(typeCode);
        }

        #endregion

        #region Properties

        public CodabixType Type => type;

        #endregion
    }
}
