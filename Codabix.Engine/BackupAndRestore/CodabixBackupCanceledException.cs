namespace Codabix.BackupAndRestore;

using System;

/// <summary>
/// The exception thrown by <see cref="CodabixBackup"/> when the creation or restoration of a backup was canceled through its cancel delegate.
/// </summary>
public class CodabixBackupCanceledException : OperationCanceledException
{
    public CodabixBackupCanceledException()
        : base("The backup operation was canceled.")
    {
    }
}
