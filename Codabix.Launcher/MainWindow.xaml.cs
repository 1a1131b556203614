/*
 * Runs a desktop window that either starts an in-process host or follows an installed Windows
 * service. The constructor loads application settings, checks the license and picks one of three
 * paths: attach to the service's project directory, ask for a directory, or start the host unless
 * Shift or the administrator prompt vetoes it. BeginStartup and BeginShutdown run host work on the
 * runner through ScheduleAction, await it, then update the shared state fields (currentState,
 * runningProjectDirectory, projectName) on the UI thread. UpdateView turns service status or host
 * state into a view mode (none, status panel or browser) and swaps the panel, loading overlay and
 * taskbar progress. A 250 ms timer polls the service status, and a status panel for a starting or
 * stopping service also polls a local HTTP endpoint for a message.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf.HwndHost;
using Codabix;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Engine.Licensing;
using Codabix.Host.Configuration;
using Codabix.Host.Host;
using Codabix.Host.Service;
using Codabix.Host.Service.Windows;
using Codabix.Host.Utils;
using Codabix.NamedInstance;
using Codabix.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorvirix;
using TaskDialog = System.Windows.Forms.TaskDialog;
using TaskDialogButton = System.Windows.Forms.TaskDialogButton;
using TaskDialogCommandLinkButton = System.Windows.Forms.TaskDialogCommandLinkButton;
using TaskDialogExpander = System.Windows.Forms.TaskDialogExpander;
using TaskDialogExpanderPosition = System.Windows.Forms.TaskDialogExpanderPosition;
using TaskDialogIcon = System.Windows.Forms.TaskDialogIcon;
using TaskDialogPage = System.Windows.Forms.TaskDialogPage;
using TaskDialogStartupLocation = System.Windows.Forms.TaskDialogStartupLocation;

namespace BackupDialogs;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Loaded once from an application resource stream and passed as the product icon by
    /// CreateProductInfo.
    /// </summary>
    static readonly System.Drawing.Icon icon = new(Application.GetResourceStream(new Uri(StringTable.aap(-1196276443))).Stream);

    /// <summary>
    /// One static client serves every health probe, and it accepts all compression methods the
    /// handler supports.
    /// </summary>
    static readonly HttpClient httpClient = new(new SocketsHttpHandler { AutomaticDecompression = System.Net.DecompressionMethods.All });

    readonly CodabixApplicationSettings settings;
    readonly CodabixHostRunner hostRunner;
    /// <summary>
    /// First item of the current product model details from the license. When non-null it is
    /// appended to the window title and the product name.
    /// </summary>
    string? productData;
    /// <summary>
    /// State of the in-process host. Changes go through SetCurrentState so that registered state
    /// handlers run after each update.
    /// </summary>
    ServiceState currentState;
    /// <summary>
    /// True while the window follows the Windows service instead of an in-process host.
    /// SetProjectDirectory sets it, ClearProject clears it, and GetIsStarting returns it.
    /// </summary>
    bool projectDirectorySelected;
    /// <summary>
    /// Cancels the running health poll. Poll stores it, and hiding the status panel cancels it and
    /// clears it.
    /// </summary>
    CancellationTokenSource? probeCancellation;
    string? projectDirectory;
    /// <summary>
    /// Exception raised while reading the service's project directory. While set,
    /// GetAppropriateProjectDirectory falls back to the configured directory and ShowBackupOptions
    /// rethrows it.
    /// </summary>
    Exception? directoryLoadingError;
    /// <summary>
    /// Directory the in-process host was started with. It is reset to null whenever the host
    /// returns to Stopped.
    /// </summary>
    string? runningProjectDirectory;
    string? projectName;
    bool isReady;
    CodabixHost? host;
    string? hostUrl;
    /// <summary>
    /// Number of backup option dialogs currently open. It is raised and lowered around each modal
    /// ShowDialog call.
    /// </summary>
    int projectSettingsControlDialogsShownCount;
    /// <summary>
    /// When true, UpdateView shows no status text for a stopped host outside service mode.
    /// </summary>
    bool statusTextSuppressed;
    /// <summary>
    /// Records that automatic start was skipped, which selects its own status text. BeginStartup
    /// clears it.
    /// </summary>
    bool startDeclined;
    /// <summary>
    /// Set when a close is requested while the host is not stopped. It disables the toolbar,
    /// suppresses startup error dialogs, and makes BeginShutdown close the window when it finishes.
    /// </summary>
    bool closing;
    /// <summary>
    /// When non-null, startup and license dialogs are owned by this window, and the startup dialogs
    /// offer no directory selection button.
    /// </summary>
    ProjectSettingsWindow? settingsWindow;
    /// <summary>
    /// View currently shown. SetViewMode tears this view down before it applies the new one.
    /// </summary>
    ViewMode viewMode;

    readonly ChromiumWebBrowser browser;
    /// <summary>
    /// Page address, without query or fragment, that receives the version script in OnFrameLoadEnd.
    /// Null turns the script off, and volatile keeps the read in OnFrameLoadEnd current with the
    /// latest write.
    /// </summary>
    volatile string? browserUrl;

    /// <summary>
    /// Delays the loading overlay by twice the status interval, 500 ms, so a short stay in the None
    /// view does not flash it.
    /// </summary>
    readonly DispatcherTimer loadIndicatorTimer = new();
    readonly DispatcherTimer statusTimer = new();

    /// <summary>
    /// These four fields are created when the status panel is shown and reset to null when it is
    /// hidden.
    /// </summary>
    StackPanel? confirmPanel;
    ProgressIndicator? progressIndicator;
    Label? confirmLabel;
    /// <summary>
    /// Last polled Windows service status. A non-null value at construction switches the window
    /// into service mode.
    /// </summary>
    CodabixServiceStatus? serviceStatus;

    readonly DialogHandle taskbar;
    /// <summary>
    /// Explicit taskbar progress that overrides the view-derived state until it is set back to
    /// null.
    /// </summary>
    ProgressState? newStatus;

    /// <summary>
    /// Both delegate fields are changed only through the compare-and-swap add and remove methods
    /// below.
    /// </summary>
    Action? stateChangedHandlers;
    EventHandler? eventsAfterHostStatusChange;

    public MainWindow()
    {
        this.InitializeComponent();

        // Caps the window so it leaves a 120 by 80 unit margin in the work area. For example, a
        // 1920 by 1040 work area limits the window to 1800 by 960.
        var workingArea = SystemParameters.WorkArea;

        this.Width  = Math.Min(this.Width,  workingArea.Width  - 120d);
        this.Height = Math.Min(this.Height, workingArea.Height - 80d);

        this.hostRunner = new();

        HostUtils.MigrateProjectSettings();
        this.settings = CodabixApplicationSettings.CreateAndLoadInstance();

        // The browser starts collapsed and becomes visible only when the view mode becomes
        // Browser.
        this.browser = this.CreateBrowser();
        this.browser.Visibility = Visibility.Collapsed;
        this.BrowserHost.Children.Add(this.browser);

        this.LogoImage.Source = ImageResources.GetLogo();

        this.LoadingOverlay.Visibility = Visibility.Hidden;

        // The handle is created before Show so the taskbar wrapper gets a valid window handle.
        var interopHelper = new WindowInteropHelper(this);
        interopHelper.EnsureHandle();
        this.taskbar = new(interopHelper.Handle);
        this.taskbar.AttachTaskbarItem();

        this.UpdateTitle();

        // 2,500,000 ticks is 250 ms, so the overlay delay works out to 500 ms.
        this.statusTimer.Interval = new(2500000);
        this.statusTimer.Tick += this.OnStatusTimerTick;
        this.loadIndicatorTimer.Interval = new(this.statusTimer.Interval.Ticks * 2);
        this.loadIndicatorTimer.Tick += this.OnLoadIndicatorTimerTick;

        // The window is shown before the license check and the startup dialogs that follow, which
        // are centered on it.
        this.Show();

        CodabixEngine.InitializeLicense();

        this.serviceStatus = CodabixWindowsServiceControl.Status;

        this.statusTimer.IsEnabled = true;

        var licenseContext = CreateLicenseContext();

        // The title is built a second time so that it includes the product data read from the
        // license.
        this.productData = licenseContext.ih().CurrentProductModelDetails.Item1;

        this.UpdateTitle();

        // When ia(true) returns an exception, it is reported. The stopped flag is the negation of
        // id() and the changed flag is id() itself, so only one of them is ever true.
        var licenseException = licenseContext.ia(true);
        if (licenseException is not null)
            this.ShowLicenseError(licenseException, !licenseContext.id(), licenseContext.id());

        // With a service status available, the window follows the service's directory and never
        // starts its own host.
        if (this.serviceStatus is not null)
        {
            this.SetProjectDirectory(null);
            return;
        }
        // With no configured directory the user is asked for one. If it is still undefined
        // afterwards, the view is refreshed to show the no-directory text.
        if (!this.settings.IsEffectiveProjectDirectoryDefined)
        {
            this.SelectProjectDirectory(false, null);
            if (!this.settings.IsEffectiveProjectDirectoryDefined)
                this.UpdateView();
            return;
        }

        // Holding Shift at launch skips the automatic start. Whenever ic() is true the
        // administrator question is shown even if Shift already vetoed the start, and its answer
        // can only turn start off.
        bool start = !StartupKeyboard.IsShiftPressed();
        if (licenseContext.ic())
            start &= this.AskRunAsAdministrator(start);

        if (start)
        {
            this.BeginStartup(false, false);
            return;
        }

        // A declined start is recorded so that UpdateView picks the matching status text.
        this.startDeclined = true;
        this.UpdateView();
    }

    /// <summary>
    /// Lock-free add: the handler is combined with a snapshot and published only if the field still
    /// holds that snapshot, otherwise the loop retries with the newer value. This keeps concurrent
    /// adds and removes from losing each other.
    /// </summary>
    internal void AddStateChangedHandler(Action? action)
    {
        Action? oldValue = this.stateChangedHandlers;
        Action? assumedValue;
        do
        {
            assumedValue = oldValue;
            Action? newValue = (Action?)Delegate.Combine(assumedValue, action);
            oldValue = Interlocked.CompareExchange(ref this.stateChangedHandlers, newValue, assumedValue);
        }
        while (oldValue != assumedValue);
    }

    /// <summary>
    /// Same compare-and-swap loop as the add method, using Delegate.Remove. Removing a handler that
    /// is not registered leaves the list unchanged.
    /// </summary>
    internal void RemoveStateChangedHandler(Action? action)
    {
        Action? oldValue = this.stateChangedHandlers;
        Action? assumedValue;
        do
        {
            assumedValue = oldValue;
            Action? newValue = (Action?)Delegate.Remove(assumedValue, action);
            oldValue = Interlocked.CompareExchange(ref this.stateChangedHandlers, newValue, assumedValue);
        }
        while (oldValue != assumedValue);
    }

    /// <summary>
    /// Same compare-and-swap pattern, here for the handlers that RaiseStatusChanged invokes.
    /// </summary>
    internal void AddStatusChangedHandler(EventHandler? handler)
    {
        var oldValue = this.eventsAfterHostStatusChange;
        EventHandler? assumedValue;

        do
        {
            assumedValue = oldValue;
            var newValue = (EventHandler?)Delegate.Combine(assumedValue, handler);
            oldValue = Interlocked.CompareExchange(ref this.eventsAfterHostStatusChange, newValue, assumedValue);
        }
        while (oldValue != assumedValue);
    }

    internal void RemoveStatusChangedHandler(EventHandler? handler)
    {
        var oldValue = this.eventsAfterHostStatusChange;
        EventHandler? assumedValue;

        do
        {
            assumedValue = oldValue;
            var newValue = (EventHandler?)Delegate.Remove(assumedValue, handler);
            oldValue = Interlocked.CompareExchange(ref this.eventsAfterHostStatusChange, newValue, assumedValue);
        }
        while (oldValue != assumedValue);
    }

    internal CodabixApplicationSettings GetSettings() => this.settings;

    internal bool GetIsReady() => this.isReady;

    internal void SetIsReady(bool value) => this.isReady = value;

    /// <summary>
    /// Returns the service-mode flag, not whether the in-process host is starting.
    /// </summary>
    internal bool GetIsStarting() => this.projectDirectorySelected;

    internal string? GetProjectDirectory() => this.projectDirectory;

    internal Exception? GetStartupException() => this.directoryLoadingError;

    internal ServiceState GetCurrentState() => this.currentState;

    /// <summary>
    /// The field is updated before the handlers run, so each handler reads the new state.
    /// </summary>
    void SetCurrentState(ServiceState state)
    {
        this.currentState = state;
        this.stateChangedHandlers?.Invoke();
    }

    internal CodabixServiceStatus? GetServiceStatus() => this.serviceStatus;

    /// <summary>
    /// Checks run in order: no status, then unknown, then Starting, Running and Stopping. Every
    /// other value, including Stopped, gets the last text. isKnown is checked before the value, so
    /// an unknown status never reports its value.
    /// </summary>
    internal static string DescribeServiceStatus(CodabixServiceStatus? status, bool isKnown)
    {
        string description;
        if (!status.HasValue)
            description = StringTable.aap(-1196276487);
        else if (!isKnown)
            description = StringTable.aap(-1196276583);
        else if (status.Value == CodabixServiceStatus.Starting)
            description = StringTable.aap(-1196276652);
        else if (status.Value == CodabixServiceStatus.Running)
            description = StringTable.aap(-1196276731);
        else if (status.Value == CodabixServiceStatus.Stopping)
            description = StringTable.aap(-1196276689);
        else
            description = StringTable.aap(-1196275748);
        return description;
    }

    /// <summary>
    /// Returns the horizontal device scale of the visual's presentation source, for example 1.5 at
    /// 144 DPI. It returns 1 when the visual is not connected to a source.
    /// </summary>
    internal static double GetDpiScale(Visual visual)
    {
        var source = PresentationSource.FromVisual(visual);
        double scale = 1d;
        if (source is not null)
            scale = source.CompositionTarget.TransformToDevice.M11;
        return scale;
    }

    /// <summary>
    /// Shows only the first inner exception's message, in an expander after the footnote. Deeper
    /// inner exceptions are not shown.
    /// </summary>
    internal static void ShowErrorDialog(Window owner, Exception exception)
    {
        var page = new TaskDialogPage
        {
            Caption = owner.Title,
            Icon = TaskDialogIcon.Error,
            Text = exception.Message,
        };
        if (exception.InnerException is not null)
            page.Expander = new TaskDialogExpander { Text = exception.InnerException.Message, Position = TaskDialogExpanderPosition.AfterFootnote };

        TaskDialog.ShowDialog(new WindowInteropHelper(owner).Handle, page, TaskDialogStartupLocation.CenterOwner);
    }

    /// <summary>
    /// A license code found in the engine is loaded together with its stored flag. Without one, the
    /// manager is returned without a code.
    /// </summary>
    static LicenseManager CreateLicenseContext()
    {
        var licenseContext = new LicenseManager(false);
        var (licenseCode, isStored) = CodabixEngine.LicenseCodeValue;
        if (licenseCode is not null)
            licenseContext.ia(licenseCode, isStored);
        return licenseContext;
    }

    Lorvirix.ProductModel.ProductInfo CreateProductInfo(LicenseManager licenseContext)
    {
        var productInfo = new Lorvirix.ProductModel.ProductInfo();
        productInfo.License = licenseContext.ie();
        // The product name is the base name, plus a separator and the product data when that data
        // is known.
        productInfo.Name = StringTable.aap(-1196264633) + (this.productData is not null ? StringTable.aap(-1196261966) + this.productData : string.Empty);
        productInfo.Icon = icon;
        productInfo.Uri = new Uri(StringTable.aap(-1196262326));
        productInfo.Retailer = Lorvirix.ProductModel.Retailer.Lorvirix;
        productInfo.Version = new Version(StringTable.aap(-1196275835));
        return productInfo;
    }

    /// <summary>
    /// With a port, returns the host's local URL plus a path. Without a port, it builds an HTML
    /// page from table strings with each text part XML-escaped, and returns a prefix followed by
    /// the base64 of the page's UTF-8 bytes, so the page is carried inline in the string.
    /// </summary>
    static string GetStartUrl(int? httpPort)
    {
        if (httpPort.HasValue)
            return CodabixHost.GetLocalHostUrl(httpPort.Value) + StringTable.aap(-1196275824);

        var encoding = Encoding.UTF8;
        string title = StringTable.aap(-1196261694);
        string html = StringTable.aap(-1196261849)
            + XmlUtils.EncodeXml(encoding.WebName, true)
            + StringTable.aap(-1196275794)
            + XmlUtils.EncodeXmlText(title)
            + StringTable.aap(-1196276068)
            + XmlUtils.EncodeXmlText(StringTable.aap(-1196264633))
            + StringTable.aap(-1196276209)
            + XmlUtils.EncodeXmlText(StringTable.aap(-1196264633))
            + StringTable.aap(-1196276174)
            + XmlUtils.EncodeXmlText(StringTable.aap(-1196264633))
            + StringTable.aap(-1196275321)
            + XmlUtils.EncodeXmlText(StringTable.aap(-1196264633))
            + StringTable.aap(-1196275565);

        return StringTable.aap(-1196268215) + Convert.ToBase64String(encoding.GetBytes(html));
    }

    /// <summary>
    /// Reinitializes the singleton project settings only in service mode or while the host is
    /// stopped, so they are never replaced while an in-process host is starting, running or
    /// stopping.
    /// </summary>
    internal void ApplyProjectSettings()
    {
        if (this.GetIsStarting() || this.GetCurrentState() == ServiceState.Stopped)
            CodabixProjectSettings.InitializeSingletonProjectSettings(this.GetAppropriateProjectDirectory());
    }

    /// <summary>
    /// Fire-and-forget start of the in-process host. It needs service mode off and the host
    /// stopped, and otherwise throws InvalidOperationException. Each loop pass starts the runner
    /// and runs context.Run on it. Success sets Running, while failure resets state and reports the
    /// error. Only the upgrade choice in the database upgrade dialog loops again.
    /// </summary>
    internal async void BeginStartup(bool resetProject, bool autoStart)
    {
        var dialogState = new UpgradeDialogState { Owner = this, ResetProject = resetProject };
        if (this.projectDirectorySelected)
            throw new InvalidOperationException();
        if (this.GetCurrentState() != ServiceState.Stopped)
            throw new InvalidOperationException();

        var context = new StartupContext { Handlers = dialogState };
        // A start is now being attempted, so the declined text no longer applies.
        this.startDeclined = false;
        context.ProjectDirectory = this.settings.EffectiveProjectDirectory;
        // Recorded so GetAppropriateProjectDirectory returns it while the host is not stopped.
        this.runningProjectDirectory = context.ProjectDirectory;
        this.SetCurrentState(ServiceState.Starting);
        this.UpdateView();
        this.UpdateControls();
        context.IsFirstRun = false;
        // HttpPort starts null and is read after a successful run to build the start URL. If it is
        // still null, the inline page is used.
        context.HttpPort = null;
        // autoStart only seeds RetryRequested. Choosing upgrade sets it to true for the next pass.
        context.RetryRequested = autoStart;

        while (true)
        {
            // The runner is started on every pass because the failure path joins it before
            // looping.
            this.hostRunner.Start();
            var task = this.hostRunner.ScheduleAction(context.Run, false, false);
            bool showError = true;
            bool selectDirectory = false;

            try
            {
                try
                {
                    await task;
                }
                finally
                {
                    // The UI callback runs on the dispatcher whether Run succeeded or failed, and
                    // before the catch below handles any failure.
                    await this.Dispatcher.InvokeAsync(Callbacks.Instance.UiAction);
                }
            }
            catch (Exception exception) when (exception.CanCatch())
            {
                // The runner gets a final scheduled call with the same flags the shutdown path
                // uses, and is joined before state is reset or the loop starts it again.
                this.hostRunner.ScheduleAction(null, true, false);
                this.hostRunner.Join();
                string caption = this.Title;

                // While closing, no upgrade dialog is shown. The generic error dialog is skipped
                // as well, because it also checks the closing flag.
                if (exception is CodabixEngineDatabaseUpgradeRequiredException upgradeException && !this.closing)
                {
                    // The list of previous compatible versions is wrapped in table strings only
                    // when the exception supplies it, and is empty otherwise.
                    string previousVersions = upgradeException.PreviousCompatibleCodabixVersions is null
                        ? string.Empty
                        : string.Concat(StringTable.aap(-1196276869), upgradeException.PreviousCompatibleCodabixVersions, StringTable.aap(-1196261534));

                    var upgradePage = new TaskDialogPage
                    {
                        Caption = caption,
                        Heading = StringTable.aap(-1196276878),
                        Text = StringTable.aap(-1196276973)
                            + StringTable.aap(-1196264633)
                            + StringTable.aap(-1196277031)
                            + previousVersions
                            + StringTable.aap(-1196277034)
                            + StringTable.aap(-1196277023)
                            + StringTable.aap(-1196277105)
                            + StringTable.aap(-1196277065)
                            + StringTable.aap(-1196264633)
                            + StringTable.aap(-1196261966)
                            + StringTable.aap(-1196277133)
                            + upgradeException.NewMinimumCodabixVersion
                            + StringTable.aap(-1196277237)
                            + StringTable.aap(-1196277218)
                            + context.ProjectDirectory,
                        Icon = TaskDialogIcon.Warning,
                        Buttons = { TaskDialogButton.Cancel },
                        DefaultButton = TaskDialogButton.Cancel,
                    };
                    upgradePage.Created += dialogState.PageCreated;
                    upgradePage.Destroyed += dialogState.PageDestroyed;

                    var upgradeButton = new TaskDialogCommandLinkButton(
                        StringTable.aap(-1196277197),
                        StringTable.aap(-1196276264)
                            + StringTable.aap(-1196264633)
                            + StringTable.aap(-1196276233)
                            + upgradeException.NewMinimumCodabixVersion
                            + StringTable.aap(-1196261966)
                            + StringTable.aap(-1196276338),
                        true,
                        true);
                    upgradePage.Buttons.Add(upgradeButton);

                    // The directory selection button is offered only when no settings window is
                    // open.
                    TaskDialogCommandLinkButton? selectButton = null;
                    if (this.settingsWindow is null)
                    {
                        selectButton = new TaskDialogCommandLinkButton(StringTable.aap(-1196276322), StringTable.aap(-1196276315), true, true);
                        upgradePage.Buttons.Add(selectButton);
                    }

                    Window upgradeOwner = (Window?)this.settingsWindow ?? this;
                    var upgradeResult = TaskDialog.ShowDialog(new WindowInteropHelper(upgradeOwner).Handle, upgradePage, TaskDialogStartupLocation.CenterOwner);
                    // Choosing upgrade asks for a retry and loops without resetting state, so the
                    // state stays Starting across the retry.
                    if (upgradeResult == upgradeButton)
                    {
                        context.RetryRequested = true;
                        continue;
                    }

                    // Any other choice in the upgrade dialog suppresses the generic error dialog.
                    // The select button opens directory selection after state has been reset.
                    showError = false;
                    if (selectButton is not null && upgradeResult == selectButton)
                        selectDirectory = true;
                }

                // Every failure path resets to Stopped, clears the run-specific fields, and
                // completes the dialog state with false.
                this.SetCurrentState(ServiceState.Stopped);
                this.runningProjectDirectory = null;
                this.projectName = null;
                this.UpdateTitle();
                dialogState.Complete(false);

                if (showError && !this.closing)
                {
                    var errorState = new LicenseErrorState { Context = context };
                    errorState.IsLicenseError = exception is CodabixEngineLicenseException;
                    string message = exception.Message;
                    string? details = null;
                    var inner = exception;
                    // Joins the inner messages, the first one without a separator. For example,
                    // outer, then A, then B gives "A", a separator, "B", while the outer message
                    // becomes the main text.
                    while (inner.InnerException is not null)
                    {
                        inner = inner.InnerException;
                        if (details is null)
                            details = string.Empty;
                        else
                            details += StringTable.aap(-1196276374);
                        details += inner.Message;
                    }

                    errorState.Page = new TaskDialogPage
                    {
                        Text = message,
                        Heading = StringTable.aap(-1196276379),
                        Caption = caption,
                        Icon = errorState.IsLicenseError ? TaskDialogIcon.ShieldWarningYellowBar : TaskDialogIcon.ShieldErrorRedBar,
                        SizeToContent = true,
                        Expander = new TaskDialogExpander { Text = details, Position = TaskDialogExpanderPosition.AfterFootnote },
                        Buttons = { TaskDialogButton.Close },
                    };
                    errorState.Page.Created += errorState.PageCreated;
                    errorState.Page.Destroyed += dialogState.PageClosed;

                    TaskDialogCommandLinkButton? actionButton = null;
                    if (this.settingsWindow is null)
                    {
                        // The action button opens the license dialog for license errors and
                        // directory selection for any other error. It is left out while a settings
                        // window is open.
                        actionButton = new TaskDialogCommandLinkButton(errorState.IsLicenseError ? StringTable.aap(-1196276453) : StringTable.aap(-1196276322), null, true, true);
                        errorState.Page.Buttons.Add(actionButton);
                    }

                    Window errorOwner = (Window?)this.settingsWindow ?? this;
                    var errorResult = TaskDialog.ShowDialog(new WindowInteropHelper(errorOwner).Handle, errorState.Page, TaskDialogStartupLocation.CenterOwner);
                    if (actionButton is not null && errorResult == actionButton)
                    {
                        if (errorState.IsLicenseError)
                            this.ShowLicenseDialog();
                        else
                            this.SelectProjectDirectory(false, null);
                    }
                }
                else if (selectDirectory)
                    this.SelectProjectDirectory(false, null);

                return;
            }

            // On success the start URL is built from the reported port before the state becomes
            // Running. The handlers are completed with the first-run flag.
            this.hostUrl = GetStartUrl(context.HttpPort);
            this.SetCurrentState(ServiceState.Running);
            this.isReady = true;
            context.Handlers.Complete(context.IsFirstRun);
            return;
        }
    }

    /// <summary>
    /// Stops a running in-process host and throws InvalidOperationException in any other state.
    /// StopHost runs on the runner, the UI callback runs on the dispatcher even if stopping fails,
    /// and the runner is joined before the state becomes Stopped.
    /// </summary>
    internal async void BeginShutdown(Action? onComplete, bool skipRestart)
    {
        if (this.GetCurrentState() != ServiceState.Running)
            throw new InvalidOperationException();

        this.SetCurrentState(ServiceState.Stopping);
        this.UpdateControls();
        this.UpdateView();
        var task = this.hostRunner.ScheduleAction(this.StopHost, true, false);

        try
        {
            await task;
        }
        finally
        {
            await this.Dispatcher.InvokeAsync(Callbacks.Instance.UiDone);
        }

        this.hostRunner.Join();
        this.SetCurrentState(ServiceState.Stopped);
        this.runningProjectDirectory = null;
        this.projectName = null;
        this.UpdateTitle();

        // Close re-enters OnWindowClosing, which now sees Stopped and lets the window close.
        if (this.closing)
        {
            this.Close();
            return;
        }

        // skipRestart skips the control and view refresh. onComplete still runs last.
        if (!skipRestart)
        {
            this.UpdateControls();
            this.UpdateView();
        }

        onComplete?.Invoke();
    }

    /// <summary>
    /// Enters service mode and is a no-op when already in it. A null directory is read from the
    /// service, and a failure there is stored rather than thrown.
    /// </summary>
    internal void SetProjectDirectory(string? directory)
    {
        if (!this.projectDirectorySelected)
        {
            this.projectDirectorySelected = true;

            try
            {
                if (directory is null)
                    directory = CodabixWindowsServiceControl.GetServiceProjectDirectory();

                this.projectDirectory = directory;
            }
            catch (Exception exception) when (exception.CanCatch())
            {
                this.directoryLoadingError = exception;
            }

            CodabixProjectSettings? projectSettings = null;
            if (this.directoryLoadingError is null)
            {
                try
                {
                    // The project settings are read only for the title name, so a failure just
                    // leaves the name unset.
                    projectSettings = CodabixProjectSettings.LoadFromDirectory(this.projectDirectory);
                }
                catch (Exception exception) when (exception.CanCatch())
                {
                }
            }
            if (projectSettings is not null)
            {
                this.projectName = projectSettings.ProjectName;
                this.UpdateTitle();
            }

            // When the service's directory differs from the configured one, the warning dialog is
            // posted to the dispatcher so the current caller finishes first.
            if (this.directoryLoadingError is null && this.projectDirectory != this.settings.EffectiveProjectDirectory)
                this.Dispatcher.InvokeAsync(this.ShowProjectDirectoryDialog);

            // The forced refresh raises the status event and updates the view for the new mode.
            this.RefreshServiceStatus(true, false);
        }
    }

    /// <summary>
    /// Leaves service mode, clears every service-derived field, and refreshes title and view. It
    /// does nothing when not in service mode.
    /// </summary>
    internal void ClearProject()
    {
        if (this.projectDirectorySelected)
        {
            this.projectDirectorySelected = false;
            this.projectDirectory = null;
            this.directoryLoadingError = null;
            this.projectName = null;
            this.UpdateTitle();
            this.UpdateView();
        }
    }

    /// <summary>
    /// Acts when the status changed, when force is set, or when whenIdle is set while no view is
    /// shown, since &amp;&amp; binds tighter than ||. The view is updated only in service mode.
    /// </summary>
    internal void RefreshServiceStatus(bool force, bool whenIdle)
    {
        var status = CodabixWindowsServiceControl.Status;
        if (status != this.serviceStatus || force || whenIdle && this.viewMode == ViewMode.None)
        {
            this.serviceStatus = status;
            this.RaiseStatusChanged(EventArgs.Empty);
            if (this.projectDirectorySelected)
                this.UpdateView();
        }
    }

    /// <summary>
    /// Passing null returns the taskbar to the state derived from the view mode.
    /// </summary>
    internal void SetProgressState(ProgressState? state)
    {
        this.newStatus = state;
        this.ApplyTaskbarItem();
    }

    /// <summary>
    /// Builds the optional project name and separator, then the product name, the optional product
    /// data, and the optional bracketed instance name. Null characters in the name become spaces,
    /// and a blank name is left out.
    /// </summary>
    internal void UpdateTitle()
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(this.projectName))
            sb.Append(this.projectName.Replace('\0', ' ')).Append(StringTable.aap(-1196275652));

        sb.Append(StringTable.aap(-1196264633));
        if (this.productData is not null)
            sb.Append(StringTable.aap(-1196261966) + this.productData);
        if (CodabixNamedInstance.InstanceName is not null)
            sb.Append($"{StringTable.aap(-1196274741)}{CodabixNamedInstance.InstanceName}{StringTable.aap(-1196265801)}");
        this.Title = sb.ToString();
    }

    private protected void RaiseStatusChanged(EventArgs e) => this.eventsAfterHostStatusChange?.Invoke(this, e);

    /// <summary>
    /// In service mode this returns the service's directory, or the configured one when reading it
    /// failed. With the host not stopped it returns the directory the host runs on, and otherwise
    /// the configured directory.
    /// </summary>
    string? GetAppropriateProjectDirectory()
    {
        if (this.projectDirectorySelected)
            return this.directoryLoadingError is not null ? this.settings.EffectiveProjectDirectory : this.projectDirectory;

        if (this.GetCurrentState() != ServiceState.Stopped)
            return this.runningProjectDirectory;

        return this.settings.EffectiveProjectDirectory;
    }

    ChromiumWebBrowser CreateBrowser()
    {
        // Downloads get Dispatch to post work to the UI thread, and completed frame loads go to
        // OnFrameLoadEnd.
        var browser = new ChromiumWebBrowser(StringTable.aap(-1196274750))
        {
            DownloadHandler = new BrowserDownloadHandler(this.Dispatch, null),
            MenuHandler = new NoContextMenuHandler(),
            DragHandler = new FileDropDragHandler(),
            LoadHandler = new FrameLoadHandler(this.OnFrameLoadEnd),
            JsDialogHandler = new MessageBoxJsDialogHandler(),
        };
        return browser;
    }

    /// <summary>
    /// Every toolbar button is enabled exactly when the window is not closing.
    /// </summary>
    void UpdateControls()
    {
        this.StartButton.IsEnabled = !this.closing;
        this.LicenseButton.IsEnabled = !this.closing;
        this.SupportButton.IsEnabled = !this.closing;
        this.ProjectButton.IsEnabled = !this.closing;
        this.RefreshButton.IsEnabled = !this.closing;
    }

    /// <summary>
    /// Derives the view from one of three sources. In service mode it uses the service status;
    /// otherwise a host that is not stopped gives Browser when Running and Status when not. A
    /// stopped host with no service shows status text chosen by whether a directory is defined and
    /// whether start was declined.
    /// </summary>
    void UpdateView()
    {
        var viewMode = ViewMode.None;
        bool showStatusText = false;
        (bool? hostStarting, bool? serviceStarting) labelState = default;

        if (this.projectDirectorySelected)
        {
            if (this.serviceStatus == CodabixServiceStatus.Running)
                viewMode = ViewMode.Browser;
            else if (this.serviceStatus is CodabixServiceStatus.Starting or CodabixServiceStatus.Stopping)
            {
                viewMode = ViewMode.Status;
                labelState.serviceStarting = this.serviceStatus == CodabixServiceStatus.Starting;
            }
            else if (this.serviceStatus == CodabixServiceStatus.Stopped)
            {
                this.StatusText.Text = StringTable.aap(-1196274732) + CodabixWindowsService.CodabixServiceDisplayName + StringTable.aap(-1196274719);
                showStatusText = true;
            }
            else
            {
                // Null or other service statuses get a two-line text instead of the plain stopped
                // text.
                this.StatusText.Text = StringTable.aap(-1196274732) + CodabixWindowsService.CodabixServiceDisplayName + StringTable.aap(-1196274812) + Environment.NewLine + StringTable.aap(-1196274764);
                showStatusText = true;
            }

            // No status text is shown while the settings window reports it is busy.
            if (showStatusText && this.settingsWindow?.GetIsBusy() == true)
                showStatusText = false;
        }
        else if (this.GetCurrentState() != ServiceState.Stopped)
        {
            viewMode = this.GetCurrentState() == ServiceState.Running ? ViewMode.Browser : ViewMode.Status;
            labelState.hostStarting = this.currentState == ServiceState.Starting;
        }
        else if (!this.statusTextSuppressed)
        {
            if (!this.settings.IsEffectiveProjectDirectoryDefined)
                this.StatusText.Text = StringTable.aap(-1196274832);
            else if (!this.startDeclined)
                this.StatusText.Text = StringTable.aap(-1196274957);
            else
                this.StatusText.Text = StringTable.aap(-1196275104);
            showStatusText = true;
        }

        // The overlay is hidden before the switch only when leaving None. After the switch it is
        // requested only for None with text to show, which goes through the delay timer.
        if (this.viewMode == ViewMode.None)
            this.SetLoadingOverlayVisible(false);

        this.SetViewMode(viewMode, labelState);

        if (viewMode == ViewMode.None)
            this.SetLoadingOverlayVisible(showStatusText);

        this.ApplyTaskbarItem();
    }

    /// <summary>
    /// Even an unchanged mode is torn down and rebuilt, so each UpdateView in Status mode recreates
    /// the panel and restarts any health probe.
    /// </summary>
    void SetViewMode(ViewMode viewMode, (bool? hostStarting, bool? serviceStarting) labelState)
    {
        if (this.viewMode == ViewMode.Status)
            this.SetStatusPanelVisible(false, labelState);
        else if (this.viewMode == ViewMode.Browser)
            this.SetBrowserVisible(false);

        this.viewMode = viewMode;

        if (viewMode == ViewMode.Status)
        {
            this.SetStatusPanelVisible(true, labelState);
            return;
        }
        if (viewMode == ViewMode.Browser)
            this.SetBrowserVisible(true);
    }

    /// <summary>
    /// Showing builds a panel in grid column 1, row 3, with the browser host's margin, a started
    /// progress indicator, and a grey 16-point label. The host label takes precedence over the
    /// service label, and only the service label starts a health probe. Hiding must follow a show.
    /// </summary>
    void SetStatusPanelVisible(bool visible, (bool? hostStarting, bool? serviceStarting) labelState)
    {
        if (visible)
        {
            this.confirmPanel = new() { Margin = this.BrowserHost.Margin };
            Grid.SetColumn(this.confirmPanel, 1);
            Grid.SetRow(this.confirmPanel, 3);
            this.progressIndicator = new();
            this.confirmPanel.Children.Add(this.progressIndicator.GetElement());
            this.progressIndicator.Start();
            this.confirmLabel = new()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 16d,
                Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 120)),
            };

            if (labelState.hostStarting.HasValue)
                this.confirmLabel.Content = labelState.hostStarting.Value ? StringTable.aap(-1196274238) : StringTable.aap(-1196275171);
            else if (labelState.serviceStarting.HasValue)
            {
                string text = labelState.serviceStarting.Value ? StringTable.aap(-1196274360) : StringTable.aap(-1196274293);
                this.confirmLabel.Content = text;
                this.StartHealthProbe(text);
            }
            else
                this.confirmLabel.Content = string.Empty;

            this.confirmPanel.Children.Add(this.confirmLabel);
            this.RootGrid.Children.Add(this.confirmPanel);
            return;
        }

        var cancellation = this.probeCancellation;
        if (cancellation is not null)
        {
            // Exceptions raised by cancellation callbacks arrive as an AggregateException and are
            // ignored so the panel is still removed.
            try
            {
                cancellation.Cancel();
            }
            catch (AggregateException)
            {
            }

            this.probeCancellation = null;
        }

        this.RootGrid.Children.Remove(this.confirmPanel);
        this.progressIndicator!.Stop();
        this.progressIndicator = null;
        this.confirmLabel = null;
        this.confirmPanel = null;
    }

    /// <summary>
    /// Showing starts the delay timer unless the overlay is already visible or pending. Hiding
    /// cancels a pending show, or hides a visible overlay.
    /// </summary>
    void SetLoadingOverlayVisible(bool visible)
    {
        if (visible)
        {
            if (this.LoadingOverlay.Visibility == Visibility.Visible || this.loadIndicatorTimer.IsEnabled)
                return;

            this.loadIndicatorTimer.Start();
            return;
        }

        if (this.loadIndicatorTimer.IsEnabled)
        {
            this.loadIndicatorTimer.Stop();
            return;
        }

        this.LoadingOverlay.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// The address for the version script is stored only when notifyVersion is set. The load is
    /// posted at once if the browser is initialized, or deferred to its initialization event.
    /// </summary>
    void NavigateBrowser(string? url, bool notifyVersion)
    {
        var loadState = new BrowserLoadState { Owner = this, Url = url };
        this.browserUrl = notifyVersion ? loadState.Url : null;

        if (this.browser.IsBrowserInitialized)
        {
            this.Dispatcher.InvokeAsync(loadState.Load);
            return;
        }

        this.browser.IsBrowserInitializedChanged += loadState.OnInitializedChanged;
    }

    void OnStatusTimerTick(object? sender, EventArgs e) => this.RefreshServiceStatus(false, false);

    /// <summary>
    /// The timer fires only once per start.
    /// </summary>
    void OnLoadIndicatorTimerTick(object? sender, EventArgs e)
    {
        this.loadIndicatorTimer.Stop();
        this.LoadingOverlay.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// While the host is not stopped, the close is cancelled and marked as pending, and a running
    /// host is shut down so BeginShutdown can close the window afterwards. Service mode is left in
    /// every case, even when the close is cancelled.
    /// </summary>
    void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        if (this.GetCurrentState() != ServiceState.Stopped)
        {
            e.Cancel = true;
            this.closing = true;
            this.UpdateControls();
            if (this.GetCurrentState() == ServiceState.Running)
                this.BeginShutdown(null, false);
        }

        if (this.projectDirectorySelected)
            this.ClearProject();
    }

    void OnWindowClosed(object? sender, EventArgs e)
    {
        this.statusTimer.IsEnabled = false;
        // Stops status polling and releases the taskbar wrapper.
        this.taskbar.Dispose();
    }

    void OnLicenseButtonClick(object sender, RoutedEventArgs e) => this.ShowLicenseDialog();

    void OnStartButtonClick(object sender, RoutedEventArgs e) => this.SelectProjectDirectory(true, null);

    void OnSupportButtonClick(object sender, RoutedEventArgs e) => this.ShowSupportDialog();

    void OnProjectButtonClick(object sender, RoutedEventArgs e) => this.ShowBackupOptions();

    void OnRefreshButtonClick(object sender, RoutedEventArgs e) => this.Refresh();

    void ShowBackupOptions()
    {
        string? directory;
        CodabixProjectSettings projectSettings;
        try
        {
            if (this.projectDirectorySelected)
            {
                // The stored error is rethrown with its original stack, so the catch below shows
                // it like any load failure.
                if (this.directoryLoadingError is not null)
                    ExceptionDispatchInfo.Throw(this.directoryLoadingError);

                directory = this.projectDirectory;
            }
            else
            {
                if (!this.settings.IsEffectiveProjectDirectoryDefined)
                {
                    var messageDialog = new MessageDialog();
                    messageDialog.SetCaption(this.Title);
                    messageDialog.SetStandardIcon(DialogIcon.Warning);
                    messageDialog.SetContent(StringTable.aap(-1196274468));
                    messageDialog.Show(this);
                    return;
                }

                directory = this.settings.EffectiveProjectDirectory;
            }

            projectSettings = CodabixProjectSettings.LoadFromDirectory(directory);
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            ShowErrorDialog(this, exception);
            return;
        }

        // The counter is kept balanced by the finally even if the dialog throws.
        var window = new BackupOptionsWindow(this, this, directory, projectSettings);
        this.projectSettingsControlDialogsShownCount++;
        try
        {
            window.ShowDialog();
        }
        finally
        {
            this.projectSettingsControlDialogsShownCount--;
        }
    }

    /// <summary>
    /// Uses a fresh license manager. After the np call returns, the value ig() holds is stored back
    /// as the engine's license code with its stored flag, and a null value resets it to default.
    /// Title data is then refreshed.
    /// </summary>
    void ShowLicenseDialog()
    {
        var licenseContext = CreateLicenseContext();
        MessageBoxHelper.np(this.CreateProductInfo(licenseContext), new WindowHandleWrapper(this));

        if (licenseContext.ig().Value is not null)
            CodabixEngine.LicenseCodeValue = (licenseContext.ig().Value, licenseContext.ig().ValueIsStored);
        else
            CodabixEngine.LicenseCodeValue = default;

        this.productData = licenseContext.ih().CurrentProductModelDetails.Item1;
        this.UpdateTitle();
    }

    void ShowSupportDialog()
    {
        SupportDialog.Show(this.CreateProductInfo(CreateLicenseContext()), new WindowHandleWrapper(this));
    }

    bool AskRunAsAdministrator(bool start)
    {
        var ownerHandle = new WindowInteropHelper(this).Handle;

        var dialog = new TaskDialogPage
        {
            Caption = this.Title,
            Heading = StringTable.aap(-1196273881),
            Text = StringTable.aap(-1196273924),
            Icon = TaskDialogIcon.ShieldWarningYellowBar,
            Buttons = { TaskDialogButton.Yes, TaskDialogButton.No },
            DefaultButton = TaskDialogButton.No,
            Footnote = new System.Windows.Forms.TaskDialogFootnote { Text = StringTable.aap(-1196281444), Icon = TaskDialogIcon.Information },
            AllowCancel = true,
        };
        dialog.SizeToContent = true;

        // No, or cancelling (which is allowed), both give false, and a start that is already false
        // stays false.
        if (TaskDialog.ShowDialog(ownerHandle, dialog, TaskDialogStartupLocation.CenterOwner) != TaskDialogButton.Yes)
            start = false;

        return start;
    }

    void ShowLicenseError(CodabixEngineLicenseException exception, bool stopped, bool changed)
    {
        var page = new TaskDialogPage
        {
            Caption = this.Title,
            Icon = TaskDialogIcon.ShieldErrorRedBar,
        };
        // The stopped suffix wins over the changed suffix in the heading, and only the stopped
        // case adds text to the body.
        page.Heading = StringTable.aap(-1196281677) + (stopped ? StringTable.aap(-1196281852) : changed ? StringTable.aap(-1196281767) : string.Empty);
        page.Text = exception.Message + (stopped ? StringTable.aap(-1196280895) : string.Empty);
        page.SizeToContent = true;
        page.Buttons.Add(TaskDialogButton.Close);
        // While this dialog exists, the taskbar shows a full error bar.
        page.Created += this.OnErrorDialogCreated;
        page.Destroyed += this.OnErrorDialogDestroyed;

        var licenseButton = new TaskDialogCommandLinkButton(StringTable.aap(-1196276453), null, true, true);
        page.Buttons.Add(licenseButton);

        Window owner = (Window?)this.settingsWindow ?? this;
        if (TaskDialog.ShowDialog(new WindowInteropHelper(owner).Handle, page, TaskDialogStartupLocation.CenterOwner) == licenseButton)
            this.ShowLicenseDialog();
    }

    void OnToolBarLoaded(object sender, RoutedEventArgs e)
    {
        var toolBar = sender as ToolBar;
        // Collapses the named template part of the toolbar if it is a button.
        if (toolBar!.Template.FindName(StringTable.aap(-1196280947), toolBar) is ButtonBase overflowButton)
            overflowButton.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Order of precedence: an explicit progress state, then an indeterminate bar for Status, a
    /// paused full bar (100 of 100) for None, and no progress for Browser.
    /// </summary>
    void ApplyTaskbarItem()
    {
        if (this.newStatus.HasValue)
        {
            this.taskbar.SetProgress(this.newStatus.Value);
            return;
        }

        if (this.viewMode == ViewMode.Status)
        {
            this.taskbar.SetProgress(TaskbarState.Indeterminate, null);
            return;
        }
        if (this.viewMode == ViewMode.None)
        {
            this.taskbar.SetProgress(TaskbarState.Paused, (100L, 100L));
            return;
        }
        this.taskbar.SetProgress(TaskbarState.NoProgress, null);
    }

    /// <summary>
    /// Passed to StopEngine as a callback. It posts the message so it is shown on the UI thread.
    /// </summary>
    void ShowDeferredMessage(string message)
    {
        var deferredMessage = new DeferredMessage { Owner = this, Message = message };
        this.Dispatcher.InvokeAsync(deferredMessage.Show);
    }

    void StopHost()
    {
        // Runs on the runner. The field is cleared before stopping, and the engine stops before
        // the web server.
        var host = this.host;
        this.host = null;
        host!.StopEngine(null, this.ShowDeferredMessage);
        host.StopWebServer();
    }

    /// <summary>
    /// Warns that the service's directory differs from the configured one. Apply is disabled
    /// without a configured directory, Open is enabled only when no override directory is set, and
    /// the Cancel button starts hidden.
    /// </summary>
    void ShowProjectDirectoryDialog()
    {
        var dialogState = new CloseDialogState();
        var page = new TaskDialogPage
        {
            Caption = this.Title,
            Heading = StringTable.aap(-1196281000),
            Text = StringTable.aap(-1196281083)
                + (this.settings.IsEffectiveProjectDirectoryDefined ? this.settings.EffectiveProjectDirectory : StringTable.aap(-1196281179))
                + StringTable.aap(-1196281272)
                + this.projectDirectory,
            Icon = TaskDialogIcon.Warning,
            AllowCancel = true,
        };

        dialogState.CancelButton = TaskDialogButton.Cancel;
        dialogState.CancelButton.Visible = false;
        page.Buttons.Add(dialogState.CancelButton);
        dialogState.CloseButton = TaskDialogButton.Close;
        page.Buttons.Add(dialogState.CloseButton);

        var applyButton = new TaskDialogCommandLinkButton(StringTable.aap(-1196281233), StringTable.aap(-1196281225), true, true)
        {
            ShowShieldIcon = true,
        };
        dialogState.OpenButton = new TaskDialogCommandLinkButton(StringTable.aap(-1196280344), StringTable.aap(-1196280429), true, true);
        page.Buttons.Add(applyButton);
        page.Buttons.Add(dialogState.OpenButton);

        if (!this.settings.IsEffectiveProjectDirectoryDefined)
            applyButton.Enabled = false;

        dialogState.CanOverride = CodabixApplicationSettings.OverrideProjectDirectory is null;
        dialogState.OpenButton.Enabled = dialogState.CanOverride;
        dialogState.Closing = false;
        dialogState.CancelButton.Click += dialogState.OnCancelClick;

        // The apply button and the cancel and restore callbacks are handed to ShowConfirmDialog
        // before the dialog opens.
        ProjectSettingsWindow.ShowConfirmDialog(this.Dispatcher, applyButton, dialogState.Cancel, dialogState.Restore, this, page, true, this.settings.EffectiveProjectDirectory);

        // Open starts directory selection, seeded with the service's directory.
        if (TaskDialog.ShowDialog(new WindowInteropHelper(this).Handle, page, TaskDialogStartupLocation.CenterOwner) == dialogState.OpenButton)
            this.SelectProjectDirectory(false, this.projectDirectory);
    }

    /// <summary>
    /// The fragment is cut off first and then the query, so "a?b#c" becomes "a?b" and then "a".
    /// Only an address equal to browserUrl gets the version script, and script errors are ignored.
    /// </summary>
    void OnFrameLoadEnd(string? url, IFrame frame)
    {
        int? index = url?.IndexOf('#');
        if (index >= 0)
            url = url!.Substring(0, index.Value);

        index = url?.IndexOf('?');
        if (index >= 0)
            url = url!.Substring(0, index.Value);

        if (url == this.browserUrl)
        {
            // The script receives a one-line JSON object holding the Chromium version.
            string json = new JObject { [StringTable.aap(-1196280567)] = Cef.ChromiumVersion }.ToString(Formatting.None);
            try
            {
                frame.ExecuteJavaScriptAsync(StringTable.aap(-1196280545) + json + StringTable.aap(-1196280616), StringTable.aap(-1196274750), 1);
            }
            catch (Exception exception) when (exception.CanCatch())
            {
            }
        }
    }

    /// <summary>
    /// Posts the action without waiting for it to run.
    /// </summary>
    void Dispatch(Action action)
    {
        this.Dispatcher.InvokeAsync(action);
    }

    /// <summary>
    /// Starts a poll only when the project settings load and define an HTTP port. Errors while
    /// loading simply mean no poll.
    /// </summary>
    void StartHealthProbe(string text)
    {
        string? probeUrl = null;
        CodabixProjectSettings? projectSettings = null;
        try
        {
            if (this.directoryLoadingError is null)
                projectSettings = CodabixProjectSettings.LoadFromDirectory(this.projectDirectory);
        }
        catch (Exception exception) when (exception.CanCatch())
        {
        }

        if (projectSettings?.HttpPort is int httpPort)
        {
            string path = StringTable.aap(-1196280624);
            // Drops the path's first character before appending it to the local host URL.
            probeUrl = CodabixHost.GetLocalHostUrl(httpPort) + path.Substring(1, path.Length - 1);
            Poll();
        }

        // Polls every 200 ms. Failed or non-success responses just mean no message, and any
        // exception after cancellation ends the loop. The label shows the base text plus a line
        // with the service message, and is only written when that text changes.
        async void Poll()
        {
            var cancellation = new CancellationTokenSource();
            try
            {
                this.probeCancellation = cancellation;
                string? shownText = text;

                while (true)
                {
                    string? serviceMessage = null;

                    try
                    {
                        using var response = await httpClient.GetAsync(probeUrl, cancellation.Token);
                        response.EnsureSuccessStatusCode();
                        var result = JLinq.ParseJObject(await response.Content.ReadAsStringAsync(cancellation.Token), null);
                        serviceMessage = (string?)result[StringTable.aap(-1196276888)];
                    }
                    catch (Exception exception) when (exception.CanCatch())
                    {
                        if (cancellation.Token.IsCancellationRequested)
                            return;
                    }

                    try
                    {
                        cancellation.Token.ThrowIfCancellationRequested();
                        string newText = text;
                        if (!string.IsNullOrEmpty(serviceMessage))
                            newText = string.Concat(newText, Environment.NewLine, serviceMessage);

                        if (newText != shownText)
                        {
                            this.confirmLabel!.Content = newText;
                            shownText = newText;
                        }
                    }
                    catch (Exception exception) when (exception.CanCatch())
                    {
                        if (cancellation.Token.IsCancellationRequested)
                            return;
                    }

                    try
                    {
                        await Task.Delay(200, cancellation.Token);
                    }
                    catch (Exception exception) when (exception.CanCatch())
                    {
                        if (cancellation.Token.IsCancellationRequested)
                            return;
                    }
                }
            }
            finally
            {
                // The token source is disposed on every exit from the loop.
                cancellation.Dispose();
            }
        }
    }

    void StartWithProjectReset()
    {
        // Starts with the project reset flag set and no automatic retry.
        this.BeginStartup(true, false);
    }

    void OnErrorDialogCreated(object? sender, EventArgs e)
    {
        this.SetProgressState(new ProgressState(TaskbarState.Error, (100L, 100L)));
    }

    void OnErrorDialogDestroyed(object? sender, EventArgs e)
    {
        this.SetProgressState(null);
    }

    /// <summary>
    /// None shows at most the loading overlay and status text, Status shows the progress panel, and
    /// Browser shows the embedded browser.
    /// </summary>
    enum ViewMode
    {
        None,
        Status,
        Browser,
    }

    sealed partial class Callbacks
    {
        /// <summary>
        /// The single shared instance whose UI callbacks are posted after startup and after
        /// shutdown.
        /// </summary>
        public static readonly Callbacks Instance = new();
    }

    sealed partial class CloseDialogState
    {
        /// <summary>
        /// Buttons and flags shared by the project directory dialog and its click and restore
        /// callbacks.
        /// </summary>
        public TaskDialogButton? CancelButton;
        public bool Closing;
        public TaskDialogButton? CloseButton;
        public TaskDialogCommandLinkButton? OpenButton;
        public bool CanOverride;
    }

    sealed partial class UpgradeDialogState
    {
        /// <summary>
        /// Owner and reset flag set by BeginStartup for the upgrade and error dialogs.
        /// </summary>
        public MainWindow? Owner;
        public bool ResetProject;
        public Action<Action>? Dispatch;
    }

    sealed partial class StartupContext
    {
        public string? ProjectDirectory;
        public bool IsFirstRun;
        public bool RetryRequested;
        public int? HttpPort;
        /// <summary>
        /// Assigned at creation in BeginStartup, so it is not null during a startup pass.
        /// </summary>
        public UpgradeDialogState Handlers = null!;
    }

    sealed partial class BrowserLoadState
    {
        public MainWindow? Owner;
        /// <summary>
        /// Address loaded once the browser is ready, either at once or from its initialization
        /// event.
        /// </summary>
        public string? Url;
    }

    sealed class ProjectContext
    {
        public string? Name;
        public StartupContext? Context;
    }

    sealed class ShutdownContext
    {
        public string? Message;
        public UpgradeDialogState? Handlers;
    }

    sealed partial class LicenseErrorState
    {
        /// <summary>
        /// Chooses the error dialog's icon and which action its button performs.
        /// </summary>
        public bool IsLicenseError;
        public TaskDialogPage Page = null!;
        public StartupContext? Context;
    }

    sealed partial class DeferredMessage
    {
        /// <summary>
        /// Message that is shown later on the UI thread over Owner.
        /// </summary>
        public string? Message;
        public MainWindow? Owner;
    }
}
