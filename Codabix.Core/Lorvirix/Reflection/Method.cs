/*
 * Reads a delegate type's Invoke signature through reflection and yields its parameter types in
 * declaration order; for example, Action<int, string> gives int, then string.
 */
namespace Lorvirix.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class Method
    {
        private static IEnumerable<Type> EnumerateParameterTypes<TDelegate>() where TDelegate : Delegate
        {
            return typeof(TDelegate).GetMethod(nameof(Action.Invoke)).GetParameters()
                .Select(parameter => new { parameter, type = parameter.ParameterType })
                .Select(item => item.type);
        }
    }
}
