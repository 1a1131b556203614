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
            CodabixBackupScanOptions.HistoryValues,

        // Names under which callers use the same flags: the backup scanner and reader (Codabix.Engine), the backup schema (Codabix.Engine)
        // and the backup dialogs (Codabix.Launcher: "Files" shows IncludeProjectSettings, "History" IncludeLooseFiles, "secrets" IncludeStubs).
        MetadataOnly = ProjectSettings,
        CODABIX_APPLICATION = ProjectSettings,
        JSON_SCHEMA = SecurityKeys,
        DATA = Database,
        CODABIX_ENVIRONMENT = ProjectDirectory,
        JSON = Logfiles,
        Files = ProjectDirectory,
        no_data = SecurityKeys,
        skip_schema = HistoryValues,
        IncludeDatabase = Database,
        IncludeProjectSettings = ProjectDirectory,
        IncludeLooseFiles = HistoryValues,
        IncludeStubs = SecurityKeys,
        IncludeDuplicateFiles = ProjectSettings,
        IncludeUserFiles = Logfiles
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
