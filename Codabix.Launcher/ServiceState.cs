namespace BackupDialogs;

/// <summary>
/// The state of the engine and web server the launcher runs in its own process (<see cref="MainWindow.BeginStartup"/>,
/// <see cref="MainWindow.BeginShutdown"/>).
/// </summary>
internal enum ServiceState
{
    Stopped,
    Starting,
    Running,
    Stopping,
}
