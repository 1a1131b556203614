/*
 * Declares a device's name on its class, at most once per class and inherited by subclasses. The
 * constructor passes the name through Guard.DenyNullOrEmpty before storing it, and CodabixDevice
 * reads Name to name new instances.
 */
using System;
using Lorvirix;

namespace Codabix.EntityModel.Modules.Device
{
    [AttributeUsage(AttributeTargets.Class,
               AllowMultiple = false,
               Inherited = true)]
    public class CodabixDeviceAttribute : Attribute
    {
        private readonly String _name;

        public CodabixDeviceAttribute(String name)
        {
            Guard.DenyNullOrEmpty(name, aa.mo(111055531));

            _name = name;
        }

        /// <summary>
        /// Gets declared name of the device.
        /// </summary>
        public String Name
        {
            get { return _name; }
        }
    }
}
