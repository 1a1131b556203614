using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Lorvirix;

namespace Codabix;

/// <summary>
/// Implements a comparer for <see cref="Comparison{T}"/>
/// </summary>
/// <typeparam name="T">Element type</typeparam>
public class ComparisonComparer<T> : Comparer<T>
{
    /// <summary>
    /// The comparison delegate
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Comparison<T> _comparison;
    
    /// <summary>
    /// Gets the <see cref="Comparison{T}"/>
    /// </summary>
    public Comparison<T> Comparison => _comparison;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComparisonComparer{T}"/> class using 
    /// the given <see cref="Comparison{T}"/> delegate.
    /// </summary>
    /// <param name="comparison">The delegate</param>
    public ComparisonComparer(Comparison<T> comparison)
    {
        // A null delegate is rejected here, so Compare never calls one. Null x or y values go to
        // the delegate unchanged, and it must handle them.
        Guard.DenyNull(comparison);
        
        _comparison = comparison;
    }

    /// <summary>
    /// Compares two elements.
    /// </summary>
    /// <param name="x">First element</param>
    /// <param name="y">Second element</param>
    /// <returns>Comparison result</returns>
    public sealed override int Compare([AllowNull] T x, [AllowNull] T y) => _comparison(x, y);
}
