/*
 * An empty marker attribute that can be applied once to any target and is not inherited.
 */
using System;

namespace System.Reflection
{
    [AttributeUsage( AttributeTargets.All, AllowMultiple = false, Inherited = false )]
    internal sealed class PreserveAttribute : Attribute
    {
    }
}
