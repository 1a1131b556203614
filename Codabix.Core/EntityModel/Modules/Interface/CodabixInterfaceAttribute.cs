/*
 * Declares an interface name on a class, at most once per class and inherited by subclasses. The
 * constructor passes the name through Guard.DenyNullOrEmpty before keeping it for the read-only
 * Name getter.
 */
using System;
using Lorvirix;

namespace Codabix.EntityModel.Modules.Interface
{
    [AttributeUsage(AttributeTargets.Class,
      AllowMultiple = false,
      Inherited = true)]
    public class CodabixInterfaceAttribute : Attribute
    {
        private readonly String _name;

        public CodabixInterfaceAttribute(String name)
        {
            Guard.DenyNullOrEmpty(name, aa.mo(111055531));

            _name = name;
        }

        /// <summary>
        /// Gets declared name of the interface.
        /// </summary>
        public String Name
        {
            get { return _name; }
        }
    }
}
