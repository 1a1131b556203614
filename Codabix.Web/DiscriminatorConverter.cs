/*
 * Newtonsoft inheritance converter. When writing, it takes a derived type's discriminator from a
 * type-mapping attribute on its base class. When reading, it rewrites the incoming discriminator
 * into a "...NodeValue" type name before the base lookup. A per-thread flag can switch reading off
 * for exactly one CanRead check.
 */
using NJsonSchema.Converters;
using System.Reflection;
using Newtonsoft.Json.Linq;

internal sealed partial class DiscriminatorConverter : NJsonSchema.NewtonsoftJson.Converters.JsonInheritanceConverter
{
    #region Private Classes

    private sealed partial class DiscriminatorHolder
    {
        public System.Type TargetType;
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// ThreadStatic gives each thread its own flag, and because it is static it is shared by every
    /// converter instance on that thread.
    /// </summary>
    [System.ThreadStatic]
    private static System.Boolean cannot_read__thread_static;

    #endregion

    #region Public Properties

    public override System.Boolean CanRead
    {
        get
        {
            // This is a one-shot switch: the first check after the flag is raised reports false
            // and clears it, so later checks on the same thread read normally again.
            if (cannot_read__thread_static)
            {
                cannot_read__thread_static = false;

                return false;
            }

            return true;
        }
    }

    #endregion

    #region Public Methods

    public override string GetDiscriminatorValue(System.Type type)
    {
        var discriminatorHolder = new DiscriminatorHolder();
        discriminatorHolder.TargetType = type;

        // Scans the base type's attributes, inherited ones included, with the holder's match
        // predicate and takes the first hit; First throws when nothing matches.
        return (System.Linq.Enumerable.First(System.Linq.Enumerable.Where(discriminatorHolder.TargetType.BaseType.GetCustomAttributes(true), new System.Func<object, System.Boolean>(discriminatorHolder.IsMatch))) as TypeMappingAttribute).GetDiscriminatorValue();
    }

    protected override System.Type GetDiscriminatorType(Newtonsoft.Json.Linq.JObject jObject, System.Type objectType, string discriminatorValue)
    {
        // Capitalizes the first letter and appends a suffix, so "double" becomes
        // "DoubleNodeValue". An empty discriminator makes Substring(0, 1) throw.
        var discriminatorValueEx = $@"{discriminatorValue.Substring(0, 1).ToUpper()}{discriminatorValue.Substring(1, discriminatorValue.Length - 1)}NodeValue";

        return base.GetDiscriminatorType(jObject, objectType, discriminatorValueEx);
    }

    #endregion
}
