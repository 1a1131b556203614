namespace Lorvirix.Resources
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Resources;

    public static class PackageResources
    {
        /// <summary>
        /// Creates a resource manager for the namespace of resource designer generated source code.
        /// Intended for use within packages that are used by various projects that have resource designer files
        /// in their own projects namespace (root namespace). Prevents resource design source code generation bugs.
        /// </summary>
        /// <typeparam name="T">The type for which to retrieve resources.</typeparam>
        /// <param name="rootNamespace">The namespace of the resource designer generated source code
        /// containing the designer class.</param>
        /// <returns>A resource manager for package resources.</returns>
        public static ResourceManager CreateManager<T>(string rootNamespace)
            where T : Component
        {
            if (!typeof(T).IsDefined(typeof(ObfuscationAttribute)))
            {
                throw new ArgumentException("Resource manager type is missing [Obfuscation] attribute.");
            }

            var @namespace = rootNamespace ?? Boilerplate.CallerType.Namespace;
            return new($"{@namespace}.{typeof(T).Name}", typeof(T).Assembly);
        }

        /// <summary>
        /// Creates a resource manager for the namespace of resource designer generated source code.
        /// Intended for use within packages that are used by various projects that have resource designer files
        /// in their own projects namespace (root namespace). Prevents resource design source code generation bugs.
        /// </summary>
        /// <typeparam name="T">The type for which to retrieve resources.</typeparam>
        /// <param name="rootNamespace">The namespace of the resource designer generated source code
        /// containing the designer class.</param>
        /// <param name="location">The location of the designer file within the assembly relative to
        /// its root folder.</param>
        /// <returns>A resource manager for package resources.</returns>
        public static ResourceManager CreateManager<T>(string rootNamespace, string location)
            where T : class
        {
            if (typeof(T).IsSubclassOf(typeof(Component)))
            {
                throw new ArgumentException("To create a resource manager from a class merely inheriting"
                    + " from 'System.ComponentModel.Component' instead use the non-generic method overload"
                    + " and specify the resources full name via the 'location' parameter.");
            }

            if (!typeof(T).IsDefined(typeof(ObfuscationAttribute)))
            {
                throw new ArgumentException("Resource manager type is missing [Obfuscation] attribute.");
            }

            var @namespace = rootNamespace ?? Boilerplate.CallerType.Namespace;
            var source = $"{@namespace}.{location}.{typeof(T).Name}";
            return new(source, typeof(T).Assembly);
        }
    }
}
