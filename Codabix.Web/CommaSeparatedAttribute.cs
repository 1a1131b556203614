using System;

namespace Codabix.Web;

/// <summary>
/// Marks a query parameter whose values may be given as one comma separated list (?nodes=1,2,3).
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false)]
public sealed class CommaSeparatedAttribute : Attribute
{
    /// <summary>
    /// The separator of the values.
    /// </summary>
    public const string Token = ",";
}
