// The licensing files mark their types with [Preserve] (and LicenseCodeParameters with
// [System.Reflection.Preserve]): an attribute that tells the obfuscator/linker to keep a type as it is.
// The alias lets [Preserve] resolve in every file without a using of System.Reflection.
global using PreserveAttribute = System.Reflection.PreserveAttribute;

namespace System.Reflection
{
    /// <summary>
    /// Marks a type or member that must be kept (not renamed or removed) by obfuscation and trimming.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    internal sealed class PreserveAttribute : Attribute
    {
    }
}
