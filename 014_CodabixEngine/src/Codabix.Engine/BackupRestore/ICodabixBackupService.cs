using Codabix.Configuration;
using System;
using System.IO;

namespace Codabix.Engine.Backup
{
    [Flags]
    public enum CodabixBackupScanOptions : long
    {
        ProjectSettings = 1 << 0,

        SecurityKeys = 1 << 1,

        Database = 1 << 2,

        ProjectDirectory = 1 << 3,

        Logfiles = 1 << 4,

        HistoryValues = 1 << 5,

        Default =
            CodabixBackupScanOptions.ProjectSettings |
            CodabixBackupScanOptions.SecurityKeys |
            CodabixBackupScanOptions.Database |
            CodabixBackupScanOptions.ProjectDirectory |
            CodabixBackupScanOptions.HistoryValues
    }

    public interface ICodabixBackupProvider
    {
        string FileExtension
        {
            get;
        }

        string GetDefaultBackupFilename(CodabixProjectSettings projectSettings);

        void CreateBackup(Func<Stream> backupFileStreamCreator, CodabixBackupScanOptions scanOptions);

        CodabixBackupPeek PeekBackup(Stream backupFileStream);

        void ScheduleRestoreBackup(FileStream backupFileStream, CodabixBackupScanOptions scanOptions = CodabixBackupScanOptions.Default, (byte[] hashedMasterPassword, byte[] hashedPasswordSalt)? adminPassword = null, Action beforeRestoreCallback = null, Action<Exception> afterRestoreCallback = null);
    }
}
