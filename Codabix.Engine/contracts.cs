using System;
using System.Collections.Generic;
using System.IO;
using Codabix.Common;
using Codabix.Configuration;
using Codabix.Engine.Backup;

internal interface IBackupEntrySource
{
    Stream OpenEntryStream(string[] entryPath);
}

internal interface IBackupScanner
{
    BackupSourceBase Scan(CodabixBackupScanOptions scanOptions);
}

internal interface IBackupSinkFactory
{
    IBackupSink CreateSink(CodabixBackupScanOptions scanOptions);
}

internal interface IBackupSink : IDisposable
{
    void Write(CodabixBackupDataIndex dataIndex);

    void Write(CodabixProjectSettings projectSettings, bool isProjectCreation);

    /// <summary>Gets the writer of the database tables, or null when the target takes no database data.</summary>
    IBackupWriter? GetWriter();

    /// <summary>Gets the target of the project files, or null when the target takes no files.</summary>
    IBackupEntrySource? GetEntrySource();

    /// <summary>Finishes the target after all items have been written.</summary>
    void Complete();
}

internal interface IBackupWriter : IDisposable
{
    void Write(PathSource pathSource);

    void Flush();

    void Write(DatabaseDescriptor descriptor);

    void EndTable();

    void Write(IReadOnlyList<object> values);

    void Write(DatabaseKind databaseKind, string name, long id);
}

internal interface ICompletable
{
    void Complete();
}

internal interface ICursor
{
    bool MoveNext();

    object GetCurrent();

    void Reset();
}
