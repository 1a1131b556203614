using System;
using System.IO;
using NPOI.HSSF.UserModel;
using Renci.SshNet;
using Renci.SshNet.Common;

abstract partial class SshClientHolder<T>
{
    /// <summary>
    /// Disconnects and drops the client (the next <see cref="GetClient"/> connects a new one).
    /// </summary>
    private void InvalidateClient()
    {
        var oldClient = client;
        client = null!;
        oldClient?.Dispose();
    }

    /// <summary>
    /// The connection of a server setting "host" or "host:port" (port 22 when left out).
    /// </summary>
    protected static ConnectionInfo GetConnectionInfo(string server, string userName, string password, TimeSpan timeout)
    {
        string host = server;
        int port = 22;
        int colon = server.LastIndexOf(':');
        if (colon > 0 && server.IndexOf(':') == colon && int.TryParse(server.AsSpan(colon + 1), out int serverPort))
        {
            host = server[..colon];
            port = serverPort;
        }
        return new ConnectionInfo(host, port, userName, new PasswordAuthenticationMethod(userName, password)) { Timeout = timeout };
    }
}

internal sealed partial class SftpSource
{
    protected override SftpClient CreateClient(TimeSpan keepAliveInterval) =>
        new SftpClient(GetConnectionInfo(AddressField, NameField, DataField, TimeSpan.FromSeconds(30))) { KeepAliveInterval = keepAliveInterval };
}

internal sealed partial class ScpSource
{
    protected override ScpClient CreateClient(TimeSpan keepAliveInterval) =>
        new ScpClient(GetConnectionInfo(Directory, Name, Data, TimeSpan.FromSeconds(30))) { KeepAliveInterval = keepAliveInterval };
}

/// <summary>
/// A workbook file: Host is the template, Directory the save path and Password the file name (as the channel hands them in).
/// </summary>
internal abstract partial class ExcelFileBase
{
    public string Host() => NameField ?? string.Empty;

    public void Host(string value) => NameField = value;

    public string Directory() => WorksheetField ?? string.Empty;

    public void Directory(string value) => WorksheetField = value;

    public string Password() => UsernameField ?? string.Empty;

    public void Password(string value) => UsernameField = value;

    public MemoryStream Buffer
    {
        get => StreamField!;
        set => StreamField = value;
    }

    /// <summary>
    /// The path of the workbook: the save path (environment variables expanded) and the file name.
    /// </summary>
    protected string TargetPath => Path.Combine(Environment.ExpandEnvironmentVariables(Directory()), Password());

    public abstract bool Exists(string filePath);

    public long Size() => Buffer.Length;

    public void DownloadFile(string remotePath, string localPath)
    {
        using var stream = File.Create(localPath);
        LoadWorkbook(remotePath).Write(stream);
    }

    public void UploadFile(HSSFWorkbook book, bool saveExcel, string path) => Save(book, saveExcel, path);

    protected static HSSFWorkbook ReadWorkbook(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        return new HSSFWorkbook(stream);
    }

    protected static byte[] WriteWorkbook(HSSFWorkbook workbook)
    {
        using var stream = new MemoryStream();
        workbook.Write(stream, true);
        return stream.ToArray();
    }

    protected bool CreateFile(string? worksheetSource)
    {
        string path = worksheetSource ?? TargetPath;
        if (Exists(path))
        {
            return false;
        }
        Save(new HSSFWorkbook(), false, path);
        return true;
    }

    protected void OpenFile(string? path) => Buffer = new MemoryStream(WriteWorkbook(LoadWorkbook(path)));
}

internal sealed partial class LocalExcelWriter
{
    public override void Save(string source, string? worksheetSource = null) => Host(source);

    public override bool Create(string? worksheetSource = null) => CreateFile(worksheetSource);

    public override void Open(string? path = null) => OpenFile(path);

    public LocalExcelWriter(string templateFile, string savePath, string fileName)
        : base(templateFile, savePath, fileName)
    {
    }

    public override bool Exists(string filePath) => File.Exists(filePath);

    public override long Remove()
    {
        var file = new FileInfo(TargetPath);
        long length = file.Exists ? file.Length : 0;
        file.Delete();
        return length;
    }

    public override HSSFWorkbook LoadWorkbook(string? worksheetSource = null) => ReadWorkbook(File.ReadAllBytes(worksheetSource ?? TargetPath));

    public override void Save(HSSFWorkbook workbook, bool removeFirstNComments = false, string? worksheetSource = null)
    {
        string path = worksheetSource ?? TargetPath;
        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllBytes(path, WriteWorkbook(workbook));
    }
}

internal sealed partial class ConfiguredRecord
{
    public override void Save(string source, string? worksheetSource = null) => Host(source);

    public override bool Create(string? worksheetSource = null) => CreateFile(worksheetSource);

    public override void Open(string? path = null) => OpenFile(path);

    public override bool Exists(string filePath) => Source.GetClient().Exists(filePath);

    public override long Remove()
    {
        var client = Source.GetClient();
        if (!client.Exists(TargetPath))
        {
            return 0;
        }
        long length = client.GetAttributes(TargetPath).Size;
        client.DeleteFile(TargetPath);
        return length;
    }

    public override HSSFWorkbook LoadWorkbook(string? worksheetSource = null) => ReadWorkbook(Source.GetClient().ReadAllBytes(worksheetSource ?? TargetPath));

    public override void Save(HSSFWorkbook workbook, bool removeFirstNComments = false, string? worksheetSource = null)
    {
        using var stream = new MemoryStream(WriteWorkbook(workbook));
        Source.GetClient().UploadFile(stream, worksheetSource ?? TargetPath, true);
    }
}

internal sealed partial class ScpExcelWriter
{
    public override void Save(string source, string? worksheetSource = null) => Host(source);

    public override bool Create(string? worksheetSource = null) => CreateFile(worksheetSource);

    public override void Open(string? path = null) => OpenFile(path);

    public override bool Exists(string filePath)
    {
        try
        {
            lock (_lock)
            {
                Source.GetClient().Download(filePath, new CountingStream());
            }
            return true;
        }
        catch (ScpException)
        {
            return false;
        }
    }

    /// <summary>
    /// SCP cannot delete: the file is emptied to a new workbook.
    /// </summary>
    public override long Remove()
    {
        var counter = new CountingStream();
        lock (_lock)
        {
            Source.GetClient().Download(TargetPath, counter);
        }
        Save(new HSSFWorkbook());
        return counter.Length;
    }

    public override HSSFWorkbook LoadWorkbook(string? worksheetSource = null)
    {
        using var stream = new MemoryStream();
        lock (_lock)
        {
            Source.GetClient().Download(worksheetSource ?? TargetPath, stream);
        }
        return ReadWorkbook(stream.ToArray());
    }

    public override void Save(HSSFWorkbook workbook, bool removeFirstNComments = false, string? worksheetSource = null)
    {
        using var stream = new MemoryStream(WriteWorkbook(workbook));
        lock (_lock)
        {
            Source.GetClient().Upload(stream, worksheetSource ?? TargetPath);
        }
    }
}
