using System;
using System.Diagnostics;

[Preserve]
internal struct TimestampedEntry
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly LicenseStore file;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DateTime creationTime;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string creationUser;

    /// <summary>
    /// All fields are readonly, so an entry never changes after construction. A default entry has
    /// null file and user.
    /// </summary>
    public TimestampedEntry(LicenseStore file, DateTime creationTime, string creationUser)
    {
        this.file = file;
        this.creationTime = creationTime;
        this.creationUser = creationUser;
    }
}
