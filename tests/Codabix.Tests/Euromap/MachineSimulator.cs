using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Codabix.Tests.Euromap;

/// <summary>
/// An injection moulding machine as EUROMAP 63 describes it, on a session directory: it answers each SESSnnnn.REQ by
/// running the job file's commands (GETINFO, REPORT, SET, UPLOAD, DOWNLOAD, ABORT, EVENT) on its parameters and data
/// sets in memory, writes the data files, the job's log and the session's response (PROCESSED). Cyclic reports
/// append a row each interval until they are aborted; events append a row for each alarm raised (ALARMS) or
/// parameter set (CHANGES).
/// </summary>
internal sealed class MachineSimulator : IDisposable
{
    private readonly string directory;
    private readonly CancellationTokenSource stop = new();
    private readonly Task loop;
    private readonly ConcurrentDictionary<string, (string File, string[] Parameters, TimeSpan Interval, DateTime Next)> cyclicReports = new();

    private readonly ConcurrentDictionary<string, (string File, bool Changes)> events = new();

    public MachineSimulator(string directory)
    {
        this.directory = directory;
        this.loop = Task.Run(this.RunAsync);
    }

    public ConcurrentDictionary<string, string> Parameters { get; } = new(new Dictionary<string, string>
    {
        ["ActCntCyc"] = "1234",
        ["SetCntMld"] = "500",
        ["ActTimCyc"] = "12.5",
        ["SetDescJob"] = "Cap 38mm",
    });

    public ConcurrentDictionary<string, byte[]> DataSets { get; } = new();

    /// <summary>Whether the machine answers requests (false: a machine that is off).</summary>
    public bool Answering { get; set; } = true;

    /// <summary>The job files the machine ran.</summary>
    public ConcurrentQueue<string> Jobs { get; } = new();

    private async Task RunAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(50));
        while (await timer.WaitForNextTickAsync(this.stop.Token).ConfigureAwait(false))
        {
            try
            {
                this.Tick();
            }
            catch (IOException)
            {
                // a file the plugin is writing or removing: the next tick sees it again
            }
        }
    }

    private void Tick()
    {
        {
            if (!Directory.Exists(this.directory))
                return;

            if (this.Answering)
            {
                foreach (var request in Directory.GetFiles(this.directory, "*.REQ"))
                {
                    var response = Path.ChangeExtension(request, ".RSP");
                    if (!File.Exists(response))
                        this.Answer(request, response);
                }
            }

            foreach (var (name, report) in this.cyclicReports)
            {
                if (DateTime.UtcNow < report.Next)
                    continue;

                File.AppendAllText(Path.Combine(this.directory, report.File), this.Row(report.Parameters));
                this.cyclicReports[name] = report with { Next = DateTime.UtcNow + report.Interval };
            }
        }
    }

    private void Answer(string requestFile, string responseFile)
    {
        var request = File.ReadAllText(requestFile);
        var match = Regex.Match(request, "^(\\d+)\\s+EXECUTE\\s+\"([^\"]+)\"");
        var commands = SplitCommands(File.ReadAllText(Path.Combine(this.directory, match.Groups[2].Value)));
        this.Jobs.Enqueue(string.Join(";\n", commands));

        var log = new StringBuilder();
        string? logFile = null;
        for (var i = 0; i < commands.Count; i++)
        {
            var words = Words(commands[i]);
            if (words[0] == "JOB")
            {
                logFile = words[3];
                continue;
            }

            string? error;
            try
            {
                error = this.Run(words);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            log.Append(DateTime.UtcNow.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture)).Append(' ').Append(i)
                .Append(error == null ? " PROCESSED" : " ERROR \"" + error + "\"").Append(";\r\n");
        }

        if (logFile != null)
            Write(Path.Combine(this.directory, logFile), log.ToString());
        Write(responseFile, match.Groups[1].Value + " EXECUTE PROCESSED \"" + match.Groups[2].Value + "\";\r\n");
    }

    /// <summary>Runs one command; the error it logs, or null.</summary>
    private string? Run(List<string> words)
    {
        switch (words[0])
        {
            case "GETINFO":
                Write(Path.Combine(this.directory, words[1]), "Parameter,Description,Unit,Kind\r\n"
                    + string.Concat(this.Parameters.Keys.Order().Select(name => $"{name},\"{name} of the machine\",{(name.StartsWith("ActTim") ? "s" : "")},{(name.StartsWith("SetDesc") ? "A" : "N")}\r\n")));
                return null;
            case "REPORT":
            {
                var file = words.First(word => word.Contains('.'));
                var names = words.SkipWhile(word => word != "PARAMETERS").Skip(1).SelectMany(word => word.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToArray();
                var unknown = names.FirstOrDefault(name => !this.Parameters.ContainsKey(name));
                if (unknown != null)
                    return "Unknown parameter " + unknown;

                var path = Path.Combine(this.directory, file);
                File.WriteAllText(path, string.Join(",", names) + "\r\n" + this.Row(names));
                var cyclic = words.IndexOf("CYCLIC");
                if (cyclic >= 0 && words[cyclic + 1] == "TIME")
                    this.cyclicReports[words[1]] = (file, names, TimeSpan.Parse(words[cyclic + 2], CultureInfo.InvariantCulture), DateTime.UtcNow + TimeSpan.Parse(words[cyclic + 2], CultureInfo.InvariantCulture));
                return null;
            }
            case "SET":
                if (!this.Parameters.ContainsKey(words[1]))
                    return "Unknown parameter " + words[1];
                foreach (var (file, _) in this.events.Values.Where(e => e.Changes))
                    File.AppendAllText(Path.Combine(this.directory, file), $"{words[1]},{this.Parameters[words[1]]},{words[2]},SET,{DateTime.Now:yyyy-MM-dd HH:mm:ss}\r\n");
                this.Parameters[words[1]] = words[2];
                return null;
            case "UPLOAD":
                if (!this.DataSets.TryGetValue(words[1], out var data))
                    return "Unknown data set " + words[1];
                File.WriteAllBytes(Path.Combine(this.directory, words[2]), data);
                return null;
            case "DOWNLOAD":
                this.DataSets[words[1]] = File.ReadAllBytes(Path.Combine(this.directory, words[2]));
                return null;
            case "ABORT":
                this.cyclicReports.TryRemove(words[2], out _);
                this.events.TryRemove(words[2], out _);
                return null;
            case "EVENT":
            {
                var file = words.First(word => word.Contains('.'));
                var changes = words.Contains("CHANGES");
                File.WriteAllText(Path.Combine(this.directory, file), changes ? "Parameter,OldValue,NewValue,Reason,Time\r\n" : "EventId,EventType,IsActive,Message,Time\r\n");
                this.events[words[1]] = (file, changes);
                return null;
            }
            default:
                return "Unknown command " + words[0];
        }
    }

    /// <summary>Raises an alarm: a row in the file of each ALARMS event.</summary>
    public void RaiseAlarm(int id, string message)
    {
        foreach (var (file, _) in this.events.Values.Where(e => !e.Changes))
            File.AppendAllText(Path.Combine(this.directory, file), $"{id},1,1,\"{message}\",{DateTime.Now:yyyy-MM-dd HH:mm:ss}\r\n");
    }

    private string Row(IEnumerable<string> names) => string.Join(",", names.Select(name => this.Parameters[name])) + "\r\n";

    private static void Write(string path, string text)
    {
        File.WriteAllText(path + ".TMP", text);
        File.Move(path + ".TMP", path, true);
    }

    /// <summary>The commands of a job file (ended by ';' outside quotes).</summary>
    private static List<string> SplitCommands(string text)
    {
        var commands = new List<string>();
        var current = new StringBuilder();
        var quoted = false;
        foreach (var c in text)
        {
            if (c == '"')
                quoted = !quoted;
            if (c == ';' && !quoted)
            {
                commands.Add(current.ToString().Trim());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }
        return commands.Where(command => command.Length > 0).ToList();
    }

    /// <summary>The words of a command (a quoted text is one word, without its quotes).</summary>
    private static List<string> Words(string command) =>
        Regex.Matches(command, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

    public void Dispose()
    {
        this.stop.Cancel();
        try
        {
            this.loop.Wait(TimeSpan.FromSeconds(5));
        }
        catch (AggregateException)
        {
        }
    }
}
