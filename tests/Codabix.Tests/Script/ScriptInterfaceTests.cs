using Codabix.Tests.Engine;

namespace Codabix.Tests.Script;

/// <summary>
/// The script interface plugin in the running program: scripts saved in the project's script store (the engine's
/// ICodabixScriptService) run in their own JavaScript sessions.
/// </summary>
[Collection(EngineCollection.Name)]
public class ScriptInterfaceTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    /// <summary>Waits for a runtime log message that contains a text.</summary>
    private sealed class LogWaiter : ICodabixRuntimeLogListener, IDisposable
    {
        private readonly List<(string Text, TaskCompletionSource<string> Seen)> waits = new();

        public LogWaiter() => CodabixRuntimeLog.AddLogListener(this);

        public Task<string> WaitFor(string text)
        {
            var seen = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (this.waits)
            {
                this.waits.Add((text, seen));
            }
            return seen.Task.WaitAsync(Timeout);
        }

        public void Log(string text, CodabixRuntimeLogCategory category, DateTime logDate)
        {
            lock (this.waits)
            {
                foreach (var wait in this.waits.Where(w => text.Contains(w.Text)))
                {
                    wait.Seen.TrySetResult(text);
                }
            }
        }

        public bool CanLog(CodabixRuntimeLogCategory category) => true;

        public void Dispose() => CodabixRuntimeLog.RemoveLogListener(this);
    }

    private static long SaveScript(ProjectHost project, string name, string source) =>
        project.GetService<ICodabixScriptService>().CreateScript(new CodabixScriptStructure { Name = name, Enabled = true, SourceScript = source, CompiledScript = source });

    [Fact]
    public async Task Script_Runs_ItsLoggingIsInTheRuntimeLog_ASyntaxErrorIsReportedAndTheOtherScriptsKeepRunning()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();

        var logged = log.WaitFor("Script 'Hello': hello from 3");
        var failed = log.WaitFor("Script 'Broken' failed:");
        var ticked = log.WaitFor("Script 'Ticker': tick 2");
        SaveScript(project, "Broken", "var x = ;");
        SaveScript(project, "Hello", "logger.log('hello from ' + (1 + 2));");
        SaveScript(project, "Ticker", "var n = 0; var t = timer.setInterval(function () { logger.log('tick ' + (++n)); if (n == 2) timer.clearInterval(t); }, 50);");

        Assert.Contains("hello from 3", await logged);
        Assert.Contains("Broken", await failed);
        Assert.Contains("tick 2", await ticked);
    }
}
