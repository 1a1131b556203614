using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CefSharp;
using Codabix;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Common;
using Codabix.Host.Host;
using Codabix.Host.Utils;
using TaskDialogButton = System.Windows.Forms.TaskDialogButton;

namespace BackupDialogs;

public sealed partial class MainWindow
{
    /// <summary>
    /// Lets the user choose the project directory and its settings (<see cref="ProjectSettingsWindow"/>); then starts the
    /// engine when it is stopped and a project directory is defined (the Start button starts it in any case).
    /// </summary>
    internal void SelectProjectDirectory(bool start, string? projectDirectory)
    {
        ProjectSettingsWindow window;
        try
        {
            window = new ProjectSettingsWindow(this, null!, false, projectDirectory) { Owner = this };
        }
        catch (OperationCanceledException)
        {
            return;
        }

        this.settingsWindow = window;
        try
        {
            window.ShowDialog();
        }
        finally
        {
            this.settingsWindow = null;
        }

        if ((start || window.GetDialogResult() == true) && !this.projectDirectorySelected && this.GetCurrentState() == ServiceState.Stopped
            && this.settings.IsEffectiveProjectDirectoryDefined)
        {
            this.BeginStartup(false, false);
            return;
        }

        this.UpdateView();
    }

    /// <summary>Reloads the web configurator and the service status.</summary>
    void Refresh()
    {
        this.RefreshServiceStatus(true, false);
        if (this.viewMode == ViewMode.Browser)
            this.NavigateBrowser(this.GetBrowserUrl(), true);
    }

    /// <summary>Restarts the engine and the web server in this process (starts them when they are stopped).</summary>
    internal void RestartInProcess()
    {
        if (this.GetCurrentState() == ServiceState.Running)
            this.BeginShutdown(() => this.BeginStartup(false, false), true);
        else if (this.GetCurrentState() == ServiceState.Stopped && !this.projectDirectorySelected)
            this.BeginStartup(false, false);
    }

    /// <summary>A backup file (.cbx) dropped onto the window opens its restore (<see cref="BackupInfoWindow"/>).</summary>
    void OnWindowDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] { Length: 1 } files
            || !files[0].EndsWith(StringTable.aap(-1196267032), StringComparison.OrdinalIgnoreCase))
            return;

        try
        {
            var peek = Codabix.BackupAndRestore.CodabixBackup.PeekBackup(files[0]);
            new BackupInfoWindow(this, this, files[0], this.GetAppropriateProjectDirectory()!, peek, null).ShowDialog();
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            ShowErrorDialog(this, exception);
        }
    }

    void SetBrowserVisible(bool visible)
    {
        this.browser.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        this.NavigateBrowser(visible ? this.GetBrowserUrl() : GetStartUrl(null), visible);
    }

    /// <summary>The web configurator: of the engine in this process, or of the service's project.</summary>
    string GetBrowserUrl()
    {
        if (!this.projectDirectorySelected)
            return this.hostUrl ?? GetStartUrl(null);

        int? httpPort = null;
        try
        {
            httpPort = CodabixProjectSettings.LoadFromDirectory(this.projectDirectory).HttpPort;
        }
        catch (Exception exception) when (exception.CanCatch())
        {
        }
        return GetStartUrl(httpPort);
    }

    sealed partial class Callbacks
    {
        /// <summary>Runs on the UI thread after the start task ended.</summary>
        public void UiAction() => CommandManager.InvalidateRequerySuggested();

        /// <summary>Runs on the UI thread after the stop task ended.</summary>
        public void UiDone() => CommandManager.InvalidateRequerySuggested();
    }

    sealed partial class StartupContext
    {
        /// <summary>
        /// Starts the web server and the engine on the host runner's thread, as the console program does: a directory without a
        /// project file gets new project settings and new databases (so does a project reset, or a SQLite project without its
        /// database); an upgrade of the database only when the user asked for it (<see cref="RetryRequested"/>).
        /// </summary>
        public void Run()
        {
            var owner = this.Handlers.Owner!;
            string directory = Path.GetFullPath(this.ProjectDirectory!);
            Directory.CreateDirectory(directory);

            this.IsFirstRun = !File.Exists(CodabixProjectSettings.GetProjectSettingsFilePath(directory));
            if (this.IsFirstRun)
            {
                HostUtils.LoadOrCreateNewProjectSettings(directory, out var newProjectSettings);
                CodabixProjectSettings.SaveToDirectory(directory, newProjectSettings);
            }

            CodabixProjectSettings.InitializeSingletonProjectSettings(directory);
            var projectSettings = CodabixProjectSettings.Instance;
            bool initializeDatabase = this.IsFirstRun || this.Handlers.ResetProject
                || (projectSettings.DatabaseMode == CodabixDatabaseMode.LocalSqlite && !File.Exists(Database.GetSQLiteFilename(DatabaseKind.Main, directory)));

            var bindings = new List<(CodabixHttpBinding Binding, bool Required)>();
            bindings.AddRange(CodabixHost.GetDefaultHttpServerBindings(projectSettings.HttpPort, projectSettings.HttpBindingSettings.UseLocalPort));
            bindings.AddRange(projectSettings.HttpBindingSettings.HttpBindings.Select(binding => (binding, false)));

            var host = new CodabixHost();
            var bindingErrors = host.StartWebServer(bindings);
            try
            {
                host.StartEngine(initializeDatabase, this.RetryRequested, bindingErrors, action => owner.hostRunner.ScheduleAction(action, false, true), null, null);
            }
            catch
            {
                host.StopWebServer();
                throw;
            }

            owner.host = host;
            this.HttpPort = projectSettings.HttpPort;
        }
    }

    sealed partial class UpgradeDialogState
    {
        public void PageCreated(object? sender, EventArgs e) => this.Owner!.SetProgressState(new ProgressState(TaskbarState.Paused, (100L, 100L)));

        public void PageDestroyed(object? sender, EventArgs e) => this.Owner!.SetProgressState(null);

        public void PageClosed(object? sender, EventArgs e) => this.Owner!.SetProgressState(null);

        /// <summary>The start ended: shows the project's name and the view of the new state.</summary>
        public void Complete(bool isFirstRun)
        {
            var owner = this.Owner!;
            if (owner.GetCurrentState() == ServiceState.Running)
                owner.projectName = CodabixProjectSettings.Instance.ProjectName;
            owner.UpdateTitle();
            owner.UpdateControls();
            owner.UpdateView();
        }
    }

    sealed partial class LicenseErrorState
    {
        public void PageCreated(object? sender, EventArgs e) => this.Context!.Handlers.Owner!.SetProgressState(new ProgressState(TaskbarState.Error, (100L, 100L)));
    }

    sealed partial class BrowserLoadState
    {
        public void Load() => this.Owner!.browser.Load(this.Url ?? GetStartUrl(null));

        public void OnInitializedChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            this.Owner!.browser.IsBrowserInitializedChanged -= this.OnInitializedChanged;
            this.Owner.Dispatcher.InvokeAsync(this.Load);
        }
    }

    sealed partial class DeferredMessage
    {
        public void Show() => MessageDialog.ShowMessage(this.Owner!, this.Message!, null, this.Owner!.Title, DialogImage.Ok, DialogIcon.Information);
    }

    sealed partial class CloseDialogState
    {
        public void OnCancelClick(object? sender, EventArgs e) => this.Closing = true;

        /// <summary>The restart with the other project directory began: nothing else may be chosen meanwhile.</summary>
        public void Restore()
        {
            this.Closing = true;
            this.CloseButton!.Enabled = false;
            this.OpenButton!.Enabled = false;
        }

        /// <summary>The restart ended: closes the dialog.</summary>
        public void Cancel()
        {
            this.Closing = false;
            this.CloseButton!.Enabled = true;
            this.CloseButton.PerformClick();
        }
    }
}
