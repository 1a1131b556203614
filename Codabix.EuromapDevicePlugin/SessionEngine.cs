using Codabix.EuromapDevicePlugin;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// How the commands of the session and job files are written (the channel's settings).
/// </summary>
internal sealed class EvaluationContext
{
    public EvaluationContext(string lineEnding, string listDelimiter, string commandEnding, bool multiLine, DeviceCommandResponseMode responseMode)
    {
        LineEnding = lineEnding;
        ListDelimiter = listDelimiter;
        CommandEnding = commandEnding;
        MultiLine = multiLine;
        ResponseMode = responseMode;
    }

    public string LineEnding { get; }
    public string ListDelimiter { get; }
    public string CommandEnding { get; }
    public bool MultiLine { get; }
    public DeviceCommandResponseMode ResponseMode { get; }

    /// <summary>One command of its clauses (empty ones left out): on one line, or one clause a line (MultiLine).</summary>
    public string Command(params string[] clauses) => string.Join(MultiLine ? LineEnding : " ", clauses.Where(c => !string.IsNullOrEmpty(c)));

    public string List(IEnumerable<string> items) => string.Join(MultiLine ? ListDelimiter + LineEnding : ListDelimiter, items);

    public static string Quote(string text) => "\"" + text + "\"";

    public static string Mode(DeviceSession session) => session switch
    {
        DeviceSession.Append => "APPEND",
        DeviceSession.Rewrite => "REWRITE",
        _ => null,
    };

    public static string Operator(Kind kind) => kind switch
    {
        Kind.NotEquals => "!=",
        Kind.GreaterThan => ">",
        Kind.LessThan => "<",
        Kind.GreaterThanOrEquals => ">=",
        Kind.LessThanOrEquals => "<=",
        _ => "=",
    };

    public static string Value(object value) => value switch
    {
        null => "\"\"",
        string text => Quote(text),
        bool flag => flag ? "1" : "0",
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        _ => Quote(value.ToString()),
    };

    public static string Time(DateTime time) => time.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
}

/// <summary>
/// What a job reads its result from: the session directory, and which of the session's commands are its own.
/// </summary>
internal sealed class ExecutionContext
{
    public ExecutionContext(CsvSource source, string session, int firstCommand, int commandCount)
    {
        Source = source;
        Session = session;
        FirstCommand = firstCommand;
        CommandCount = commandCount;
    }

    public CsvSource Source { get; }
    public string Session { get; }
    public int FirstCommand { get; }
    public int CommandCount { get; }

    /// <summary>The error the machine logged for each of the job's commands (null: processed).</summary>
    public Exception[] GetErrors(ReadOnlyItemList2 items)
    {
        var errors = new Exception[CommandCount];
        foreach (var record in items.GetItems().OfType<TimestampedRecord>())
        {
            var index = record.Index - FirstCommand;
            if (index >= 0 && index < CommandCount && record.Name == "ERROR")
                errors[index] = new InvalidOperationException(record.Text);
        }
        return errors;
    }
}

internal enum JobPriority : int
{
    Normal = 0
}

/// <summary>
/// How data is written to a file: replacing it, appended to it, or the file deleted.
/// </summary>
internal enum FileWriteMode : int
{
    Replace = 0, Append = 1, Delete = 2
}

/// <summary>
/// The user name and password of a session directory on a server.
/// </summary>
internal sealed class Credentials
{
    public Credentials(string user, string password)
    {
        User = user;
        Password = password;
    }

    public string User { get; }
    public string Password { get; }
}

internal enum Source : int
{
    Alarms = 0, CurrentAlarms = 1, Changes = 2
}

internal enum TextFormat : int
{
    Plain = 0, Quoted = 1
}

internal abstract partial class DeviceConfig
{
    internal DeviceConfig Child(string name) => Resolve(name, GetOwner());

    internal IEnumerable<DeviceConfig> Children() => GetChildren();

    internal bool IsDirectory() => HasChildren();

    internal byte[] Read()
    {
        Open();
        try
        {
            return ReadData();
        }
        finally
        {
            Close();
        }
    }

    internal void Write(byte[] data, FileWriteMode mode) => WriteData(data, mode);
}

internal abstract partial class ResourceProvider
{
    internal DeviceConfig GetEntry(Uri uri, Credentials credentials) => CreateEntry(uri, credentials);

    protected virtual void Dispose(bool disposing)
    {
    }
}

/// <summary>
/// The session directory on the local file system.
/// </summary>
internal class EmptyBase : ResourceProvider
{
    public override string GetProviderName() => "LocalFileSystem";

    protected override DeviceConfig CreateEntry(Uri uri, Credentials credentials)
    {
        var directory = new System.IO.DirectoryInfo(uri.LocalPath);
        if (!directory.Exists)
            throw new System.IO.DirectoryNotFoundException("The session directory '" + directory.FullName + "' does not exist.");

        return new FileSystemEntry(this, uri, directory);
    }
}

internal sealed partial class FileSystemEntry
{
    public override string GetKey() => _info.Name;
    public override Uri GetUri() => _uri;
    public override Credentials GetOwner() => null;
    protected override DeviceConfig GetRoot() => _owner.GetEntry(_uri, null);

    protected override DeviceConfig Resolve(string name, Credentials credentials)
    {
        var path = System.IO.Path.Combine(_info.FullName, name);
        return new FileSystemEntry(_owner, new Uri(path), System.IO.Directory.Exists(path) ? new System.IO.DirectoryInfo(path) : new System.IO.FileInfo(path));
    }

    protected override IEnumerable<DeviceConfig> GetChildren() => ((System.IO.DirectoryInfo)_info).EnumerateFileSystemInfos().Select(info => (DeviceConfig)new FileSystemEntry(_owner, new Uri(info.FullName), info)).ToList();

    protected override bool HasChildren() => _info is System.IO.DirectoryInfo directory && directory.Exists;

    protected override void Open()
    {
        _info.Refresh();
        if (!_info.Exists)
            throw new System.IO.FileNotFoundException("The file '" + _info.Name + "' does not exist.", _info.FullName);
    }

    protected override void Close()
    {
    }

    protected override byte[] ReadData() => System.IO.File.ReadAllBytes(_info.FullName);

    protected override void WriteData(byte[] data, FileWriteMode mode)
    {
        switch (mode)
        {
            case FileWriteMode.Delete:
                System.IO.File.Delete(_info.FullName);
                break;
            case FileWriteMode.Append:
                using (var stream = new System.IO.FileStream(_info.FullName, System.IO.FileMode.Append))
                    stream.Write(data);
                break;
            default:
                // written beside and moved in: the machine never sees a half written file
                var temporary = _info.FullName + ".TMP";
                System.IO.File.WriteAllBytes(temporary, data);
                System.IO.File.Move(temporary, _info.FullName, true);
                break;
        }
    }
}

internal sealed partial class FtpConnection
{
    public override string GetProviderName() => "Ftp";

    internal FluentFTP.FtpClient GetClient()
    {
        if (m_ftpClient == null || !m_ftpClient.IsConnected)
        {
            m_ftpClient?.Dispose();
            m_ftpClient = new FluentFTP.FtpClient(m_host, m_user ?? "anonymous", m_password ?? string.Empty, m_port);
            m_ftpClient.Connect();
        }
        return m_ftpClient;
    }

    protected override DeviceConfig CreateEntry(Uri uri, Credentials credentials)
    {
        if (!GetClient().DirectoryExists(Uri.UnescapeDataString(uri.AbsolutePath)))
            throw new System.IO.DirectoryNotFoundException("The session directory '" + Uri.UnescapeDataString(uri.AbsolutePath) + "' does not exist on the FTP server.");

        return new EndpointBinding(this, uri, credentials);
    }

    protected override void Dispose(bool disposing)
    {
        m_ftpClient?.Dispose();
        m_ftpClient = null;
    }
}

internal sealed partial class EndpointBinding
{
    private string GetPath() => Uri.UnescapeDataString(address.AbsolutePath);

    public override string GetKey() => address.Segments.Last().TrimEnd('/');
    public override Uri GetUri() => address;
    public override Credentials GetOwner() => credentials;
    protected override DeviceConfig GetRoot() => new EndpointBinding(connection, new Uri(address, "/"), credentials);
    protected override DeviceConfig Resolve(string name, Credentials credentials) => new EndpointBinding(connection, new Uri(address.AbsoluteUri.TrimEnd('/') + "/" + name), credentials);

    protected override IEnumerable<DeviceConfig> GetChildren() => connection.GetClient().GetListing(GetPath()).Select(item => Resolve(item.Name, credentials)).ToList();

    protected override bool HasChildren() => connection.GetClient().DirectoryExists(GetPath());

    protected override void Open()
    {
        if (!connection.GetClient().FileExists(GetPath()))
            throw new System.IO.FileNotFoundException("The file '" + GetKey() + "' does not exist.", GetPath());
    }

    protected override void Close()
    {
    }

    protected override byte[] ReadData()
    {
        if (!connection.GetClient().DownloadBytes(out var data, GetPath()))
            throw new System.IO.IOException("The file '" + GetKey() + "' could not be read.");
        return data;
    }

    protected override void WriteData(byte[] data, FileWriteMode mode)
    {
        var client = connection.GetClient();
        var path = GetPath();
        switch (mode)
        {
            case FileWriteMode.Delete:
                if (client.FileExists(path))
                    client.DeleteFile(path);
                break;
            case FileWriteMode.Append:
                client.UploadBytes(data, path, FluentFTP.FtpRemoteExists.AddToEnd);
                break;
            default:
                client.UploadBytes(data, path + ".TMP", FluentFTP.FtpRemoteExists.Overwrite);
                client.MoveFile(path + ".TMP", path, FluentFTP.FtpRemoteExists.Overwrite);
                break;
        }
    }
}

/// <summary>
/// The session directory as the jobs use it: the files' encoding, list delimiter and command format.
/// </summary>
internal sealed partial class CsvSource
{
    internal EvaluationContext Context
    {
        get => m_context;
        set => m_context = value;
    }

    internal DeviceConfig Directory => m_config;

    private void SetSeparator(char separator) => m_separator = separator;

    internal bool Exists(string file)
    {
        try
        {
            m_config.Child(file).Read();
            return true;
        }
        catch (System.IO.FileNotFoundException)
        {
            return false;
        }
    }

    internal string TryReadText(string file)
    {
        try
        {
            return m_encoding.GetString(m_config.Child(file).Read());
        }
        catch (System.IO.FileNotFoundException)
        {
            return null;
        }
    }

    internal byte[] ReadBytes(string file) => m_config.Child(file).Read();

    internal void WriteBytes(string file, byte[] data) => m_config.Child(file).Write(data, FileWriteMode.Replace);

    internal void WriteText(string file, string text) => WriteBytes(file, m_encoding.GetBytes(text));

    internal void Delete(string file) => m_config.Child(file).Write(null, FileWriteMode.Delete);

    internal static string[] SplitLines(string text) => text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// A data file: the first line names the columns, each further line is a row of values (quoted or plain, split at the list delimiter).
    /// </summary>
    internal StringTable ReadTable(string file)
    {
        var text = TryReadText(file) ?? throw new System.IO.FileNotFoundException("The file '" + file + "' does not exist.", file);
        var lines = SplitLines(text);
        if (lines.Length == 0)
            return new StringTable(Array.Empty<string>(), Array.Empty<IReadOnlyList<string>>());

        return new StringTable(SplitRow(lines[0]), lines.Skip(1).Select(line => SplitRow(line)).ToList());
    }

    private IReadOnlyList<string> SplitRow(string line)
    {
        var values = new List<string>();
        var value = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '"')
            {
                if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                {
                    value.Append('"');
                    i++;
                }
                else
                {
                    quoted = !quoted;
                }
            }
            else if (c == m_separator && !quoted)
            {
                values.Add(value.ToString().Trim());
                value.Clear();
            }
            else
            {
                value.Append(c);
            }
        }
        values.Add(value.ToString().Trim());
        return values;
    }
}

internal sealed partial class StringTable
{
    public IReadOnlyList<string> GetColumns() => _columns;

    public IReadOnlyList<IReadOnlyList<string>> GetRows() => _rows;
}

/// <summary>
/// Finds the next free session number (no request or response file of it in the session directory).
/// </summary>
internal sealed partial class RangeProducer
{
    private int next = -1;

    internal CsvSource GetSource() => source;

    internal (int number, string name) Next()
    {
        for (var i = minimum; i < maximum; i++)
        {
            if (next < minimum || next >= maximum)
                next = minimum;

            var number = next++;
            var name = nameProvider(number);
            if (!source.Exists(name + ".REQ") && !source.Exists(name + ".RSP"))
                return (number, name);

            log?.Invoke("The session " + name + " is in use.");
        }

        throw new InvalidOperationException("All session numbers are in use.");
    }
}

/// <summary>
/// Queues jobs to the machine: one session (SESSnnnn.REQ) that executes one job file (SESSnnnn.JOB) holding the jobs' commands.
/// </summary>
internal sealed partial class CommandContext
{
    public void QueueJobs(IEnumerable<BaseRequest> jobs, Action completed, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();

        var source = m_producer.GetSource();
        var context = source.Context;
        var (number, name) = m_producer.Next();
        var session = new SessionState(source, name);

        var commands = new List<string> { context.Command("JOB", name, "RESPONSE", EvaluationContext.Quote(name + ".LOG")) };
        foreach (var job in jobs)
        {
            var jobCommands = job.GetNamePattern().Evaluate(context);
            job.Attach(session, commands.Count, jobCommands.Count, completed);
            commands.AddRange(jobCommands);
        }

        source.WriteText(name + ".JOB", string.Concat(commands.Select(command => command + context.CommandEnding + context.LineEnding)));
        source.WriteText(name + ".REQ", context.Command(number.ToString("00000000", CultureInfo.InvariantCulture), "EXECUTE", EvaluationContext.Quote(name + ".JOB")) + context.CommandEnding + context.LineEnding);
    }

    /// <summary>
    /// One session: its response (SESSnnnn.RSP) and the job's log (SESSnnnn.LOG), read once for all its jobs.
    /// </summary>
    internal sealed class SessionState
    {
        private static readonly Regex LogLine = new Regex(@"^\s*(\d{8})\s+(\d{2}:\d{2}:\d{2})\s+(\d+)\s+([A-Z_]+)\s*(?:""(.*)"")?", RegexOptions.Compiled);

        private readonly object sync = new object();
        private ReadOnlyItemList2 items;

        public SessionState(CsvSource source, string name)
        {
            Source = source;
            Name = name;
        }

        public CsvSource Source { get; }
        public string Name { get; }
        public Exception Error { get; private set; }

        /// <summary>The log's records once the machine answered the session, else null.</summary>
        public ReadOnlyItemList2 Poll()
        {
            lock (sync)
            {
                if (items != null)
                    return items;

                var response = Source.TryReadText(Name + ".RSP");
                var log = Source.TryReadText(Name + ".LOG");
                if (response == null && (log == null || Source.Context.ResponseMode != DeviceCommandResponseMode.MayLinger))
                    return null;

                if (response != null && !response.Contains("PROCESSED"))
                {
                    var message = Regex.Match(response, "\"([^\"]*)\"[^\"]*$").Groups[1].Value;
                    Error = new InvalidOperationException("The machine refused the session " + Name + ": " + (message.Length > 0 ? message : response.Trim()));
                }

                var records = new List<TimestampedFlag>();
                foreach (var line in CsvSource.SplitLines(log ?? string.Empty))
                {
                    var match = LogLine.Match(line);
                    if (!match.Success)
                        continue;

                    DateTime.TryParseExact(match.Groups[1].Value + " " + match.Groups[2].Value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time);
                    records.Add(new TimestampedRecord(match.Groups[4].Value, int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture), match.Groups[5].Value, new DateTimeOffset(time, TimeSpan.Zero)));
                }
                items = new ReadOnlyItemList2(records);

                Release();
                return items;
            }
        }

        /// <summary>Removes the session's files.</summary>
        public void Release()
        {
            foreach (var extension in new[] { ".REQ", ".RSP", ".JOB", ".LOG" })
            {
                try
                {
                    Source.Delete(Name + extension);
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is FluentFTP.Exceptions.FtpException)
                {
                }
            }
        }
    }
}

internal sealed partial class NamePattern
{
    internal IReadOnlyList<string> Evaluate(EvaluationContext context) => m_actions.Select(action => action.Evaluate(context)).ToList();
}

internal sealed partial class ReadOnlyItemList2
{
    public IReadOnlyList<TimestampedFlag> GetItems() => items;
}

internal sealed partial class TimestampedRecord
{
    public string Name => name;
    public int Index => index;
    public string Text => text;
}
