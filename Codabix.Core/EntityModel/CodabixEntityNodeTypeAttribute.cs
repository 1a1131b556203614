/*
 * Attribute that marks a class or property with a CodabixNodeType, read back through Type; only
 * one may be applied per target, and derived classes inherit it.
 */
using System;

namespace Codabix.EntityModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CodabixEntityNodeTypeAttribute : Attribute
    {
        CodabixNodeType type;
        public CodabixEntityNodeTypeAttribute(CodabixNodeType type)
        {
            this.type = type;
        }
        public CodabixNodeType Type
        {
            get
            {
                return type;
            }
        }
    }
}
