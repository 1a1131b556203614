namespace Codabix
{
    public enum CodabixScriptState
    {
        NotRunning = 0, // running not started
        Running = 200,
        Stopped = 400, // running stopped
        StoppedAndFaulted = 401, // running stopped due to exception
        StoppedAndScheduledForRestart = 402,
        Error = StoppedAndFaulted,
    }
}
