/*
 * Adapts the host to the backup provider interface. Creating and peeking at backups go to the
 * static CodabixBackup helpers, using the stored application path and project settings. Restore
 * goes through a delegate given to the constructor, so a host that passes null gets a provider
 * that can create backups but cannot restore them.
 */
using Codabix.Engine.Backup;
using Codabix.Configuration;
using System;
using Codabix.BackupAndRestore;
using System.IO;

internal sealed class BackupProvider : ICodabixBackupProvider
{
    private readonly string applicationPath;
    private readonly CodabixProjectSettings projectSettings;
    /// <summary>
    /// Restore callback; when null, ScheduleRestoreBackup throws NotSupportedException.
    /// </summary>
    private readonly Action<FileStream, CodabixBackupScanOptions, (byte[] publicKey, byte[] privateKey)?, Action, Action<Exception>>? scheduleRestoreBackup;

    public BackupProvider(string applicationPath, CodabixProjectSettings projectSettings, Action<FileStream, CodabixBackupScanOptions, (byte[] publicKey, byte[] privateKey)?, Action, Action<Exception>>? scheduleRestoreBackup)
    {
        this.applicationPath = applicationPath;
        this.projectSettings = projectSettings;
        this.scheduleRestoreBackup = scheduleRestoreBackup;
    }

    public string FileExtension => ".wbackup";

    /// <summary>
    /// Uses the settings passed as the argument, not the ones stored in the field.
    /// </summary>
    public string GetDefaultBackupFilename(CodabixProjectSettings projectSettings) => CodabixBackup.GetDefaultBackupFilename(projectSettings);

    public void CreateBackup(Func<Stream> getWriteStream, CodabixBackupScanOptions scanOptions)
    {
        CodabixBackup.CreateBackup(getWriteStream, scanOptions, applicationPath, projectSettings);
    }

    public CodabixBackupPeek PeekBackup(Stream stream)
    {
        return CodabixBackup.PeekBackup(stream);
    }

    public void ScheduleRestoreBackup(FileStream stream, CodabixBackupScanOptions options, (byte[] hashedMasterPassword, byte[] hashedPasswordSalt)? encryptionKeys, Action onRestartPending, Action<Exception> onError)
    {
        if (scheduleRestoreBackup == null)
            throw new NotSupportedException();

        // The stream, key tuple and both callbacks are handed on unchanged; tuple elements match
        // by position, not by name.
        scheduleRestoreBackup.Invoke(stream, options, encryptionKeys, onRestartPending, onError);
    }
}
