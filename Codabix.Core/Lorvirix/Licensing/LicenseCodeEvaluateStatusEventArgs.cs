using EventArgs = System.EventArgs;

namespace Lorvirix.Licensing;

/// <summary>
/// Describes the change of status of the license code tracked by the <see cref="LicenseManager" />.
/// </summary>
public class LicenseCodeEvaluateStatusEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseCodeEvaluateStatusEventArgs" /> class.
    /// </summary>
    /// <param name="status">The status.</param>
    public LicenseCodeEvaluateStatusEventArgs(LicenseStatus status)
    {
        // Status keeps a public setter, so any holder of these arguments can overwrite the value
        // after construction.
        Status = status;
    }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    /// <value>
    /// The status.
    /// </value>
    public LicenseStatus Status { get; set; }
}
