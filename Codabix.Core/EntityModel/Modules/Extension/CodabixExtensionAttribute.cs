/*
 * Declares an extension's name on its class, at most once per class and inherited by subclasses.
 * The constructor passes the name through Guard.DenyNullOrEmpty before storing it, and
 * CodabixExtension reads Name to name new instances.
 */
using System;
using Lorvirix;

namespace Codabix.EntityModel.Modules.Extension
{
    [AttributeUsage(AttributeTargets.Class,
               AllowMultiple = false,
               Inherited = true)]
    public class CodabixExtensionAttribute : Attribute
    {
        private readonly String _name;

        public CodabixExtensionAttribute(String name)
        {
            Guard.DenyNullOrEmpty(name, aa.mo(111055531));

            _name = name;
        }

        /// <summary>
        /// Gets declared name of the extension.
        /// </summary>
        public String Name
        {
            get { return _name; }
        }
    }
}
