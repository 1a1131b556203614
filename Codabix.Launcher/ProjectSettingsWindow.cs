/*
 * The window edits two layers of settings. One is a clone of the main window's application
 * settings, which chooses the project directory. The other is the project settings, loaded from
 * that directory or, in hosted mode, cloned from an object the caller passes in. Edits stay in
 * memory and are tracked by two change flags until ApplySettings validates them and writes them
 * back: project settings are saved to the directory or applied onto the hosted object, and
 * application settings are saved and applied to the main window. Service actions relaunch this
 * executable elevated through StartElevatedProcess and set isBusy until a callback, run on the UI
 * dispatcher, clears it. RefreshButtonStates is rerun after each such change to recompute which
 * controls are enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Codabix.BackupAndRestore;
using Codabix.Configuration;
using Codabix.Environment;
using Codabix.Host.Configuration;
using Codabix.Host.Service;
using Codabix.Host.Utils;
using Codabix.NamedInstance;
using Forms = System.Windows.Forms;
using Lorvirix;

namespace BackupDialogs
{
/// <summary>
/// Interaction logic for ProjectSettingsWindow.xaml
/// </summary>
internal sealed partial class ProjectSettingsWindow : Window
{
	#region Fields

	private readonly MainWindow mainWindow;
	/// <summary>
	/// Set only when no hosted settings are given; it stays null in hosted mode, so each use is
	/// guarded by a hostedProjectSettings check or a null-conditional call.
	/// </summary>
	private readonly Codabix.Host.Configuration.CodabixApplicationSettings applicationSettings;
	/// <summary>
	/// Non-null selects hosted mode: directory and service widgets are hidden, and saving applies
	/// onto this object instead of writing a directory.
	/// </summary>
	private readonly CodabixProjectSettings hostedProjectSettings;
	/// <summary>
	/// Working copy edited through the property grid. It is null until loaded and is reset to null
	/// on a directory change before reloading; the open and export buttons follow its nullness.
	/// </summary>
	private CodabixProjectSettings projectSettings;
	private ProjectSettingsModel settingsModel;
	/// <summary>
	/// True while an elevated child process runs; it disables OK, Cancel and the service buttons
	/// and blocks closing the window.
	/// </summary>
	private bool isBusy;
	/// <summary>
	/// Set at the end of the constructor so that change notifications raised while building the
	/// window do not alter the change flags.
	/// </summary>
	private readonly bool isInitialized;
	private bool applicationSettingsChanged;
	private bool projectSettingsChanged;
	/// <summary>
	/// Kept apart from Window.DialogResult and set by OkButton_Click only when no restart prompt
	/// follows.
	/// </summary>
	private bool? dialogResult;

	#endregion

	#region Constructors

	/// <summary>
	/// Throws OperationCanceledException after closing itself if the user cancels the forced first
	/// directory selection, so callers must be ready for construction to fail.
	/// </summary>
	public ProjectSettingsWindow(MainWindow mainWindow, CodabixProjectSettings hostedProjectSettings, bool expandDetails, string? projectDirectory = null)
	{
		Lorvirix.Guard.DenyNull(mainWindow, StringTable.aap(-1196272551), false);
		InitializeComponent();
		// --
		this.mainWindow = mainWindow;
		Title = StringTable.aap(-1196272536);
		// --
		var bitmapSource = ImageResources.GetShield();
		this.shieldImage.Source = bitmapSource;
		this.startImage.Source = bitmapSource;
		this.stopImage.Source = bitmapSource;
		this.removeImage.Source = bitmapSource;
		// --
		detailsExpander.IsExpanded = expandDetails;
		// --
		if (hostedProjectSettings == null)
		{
			// A clone, so the main window's settings stay untouched until ApplySettings applies
			// this copy back.
			this.applicationSettings = (Codabix.Host.Configuration.CodabixApplicationSettings)mainWindow.GetSettings().Clone();
			directoryTextBox.Text = this.applicationSettings.EffectiveProjectDirectory ?? string.Empty;
			// An override directory disables browsing, and any projectDirectory argument is then
			// ignored.
			if (Codabix.Host.Configuration.CodabixApplicationSettings.OverrideProjectDirectory != null)
			{
				browseButton.IsEnabled = false;
			}
			else if (projectDirectory != null)
			{
				// A directory passed in counts as an unsaved application change, so OK will
				// persist it.
				this.applicationSettings.SelectedProjectDirectory = projectDirectory;
				directoryTextBox.Text = projectDirectory;
				this.applicationSettingsChanged = true;
			}
		}
		else
		{
			// --//€ Hiding widgets (for host mode CodabixProjectSettings UI). €//--
			this.hostedProjectSettings = hostedProjectSettings;
			directoryTextBox.Visibility = Visibility.Collapsed;
			browseButton.Visibility = Visibility.Collapsed;
			directoryLabel.Visibility = Visibility.Collapsed;
		}
		// With initial set to true the grid host is not collapsed here even when the hint shows;
		// Window_Loaded collapses it after positioning the splitter.
		this.LoadProjectSettings(true);
		// --//€ Events
		if (hostedProjectSettings == null)
		{
			// Local functions give stable delegate instances, so the same handlers can be removed
			// from the main window when this window closes.
			void OnServiceStatusChanged(object? sender, EventArgs e) => this.RefreshButtonStates();
			void OnStateChanged() => this.RefreshButtonStates();
			mainWindow.AddStatusChangedHandler(OnServiceStatusChanged);
			mainWindow.AddStateChangedHandler(OnStateChanged);
			Closed += (sender, e) =>
			{
				mainWindow.RemoveStatusChangedHandler(OnServiceStatusChanged);
				mainWindow.RemoveStateChangedHandler(OnStateChanged);
			};
		}
		else
		{
			// --//€ Hiding widgets (for host mode CodabixProjectSettings UI). €//--
			settingsButton.Visibility = Visibility.Collapsed;
			helpButton.Visibility = Visibility.Collapsed;
			runButton.Visibility = Visibility.Collapsed;
			detailsExpander.Visibility = Visibility.Collapsed;
		}
		// --
		this.isInitialized = true;
		// --
		this.RefreshButtonStates();
		// Only in non-hosted mode with browsing allowed, and while the main window is not
		// starting, a missing directory forces a selection. isInitialized is already true here, so
		// the selection reloads settings through OnProjectDirectoryChanged.
		if (this.hostedProjectSettings == null && browseButton.IsEnabled)
		{
			if (!this.mainWindow.GetIsStarting() && !this.applicationSettings.IsEffectiveProjectDirectoryDefined)
			{
				if (!this.SelectProjectDirectory(mainWindow))
				{
					Close();
					throw new OperationCanceledException();
				}
			}
		}
	}

	#endregion

	#region Properties

	public bool? GetDialogResult() => this.dialogResult;

	public void SetDialogResult(bool? value) =>
		this.dialogResult = value;

	public bool GetIsBusy() => this.isBusy;

	#endregion

	#region Functions

	/// <summary>
	/// Start other codabix instance.
	/// </summary>
	/// <param name="argument">Settings data or project directory</param>
	public static bool StartElevatedProcess(string argument, System.Windows.Threading.Dispatcher? dispatcher, Action<bool, int>? callback)
	{
		// The argument is passed behind a prefixed switch. A named instance is forwarded as well,
		// so the child works on the same instance.
		var exe = Environment.ProcessPath!;
		var list = new List<string>()
		{
			CodabixEnvironment.FormatPrefixedCommandLineArgument(StringTable.aap(-1196263220), argument),
		};

		if (CodabixNamedInstance.InstanceName != null)
		{
			list.Add(CodabixEnvironment.FormatPrefixedCommandLineArgument(StringTable.aap(-1196272524), CodabixNamedInstance.InstanceName));
		}

		// --
		Process? process;
		// A verb takes effect only with UseShellExecute set to true.
		var processStartInfo = new ProcessStartInfo(exe)
		{
			UseShellExecute = true,
			Verb = StringTable.aap(-1196272614),
		};
		foreach (var item in list)
		{
			processStartInfo.ArgumentList.Add(item);
		}
		// Declining the elevation prompt invokes the callback synchronously with (false, 0) and
		// returns false. Other start failures propagate to the caller.
		try
		{
			process = Process.Start(processStartInfo)!;
		}
		catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223) // ERROR_CANCELLED
		{
			callback?.Invoke(false, 0);
			return false;
		}

		// --
		if (dispatcher != null && callback != null)
		{
			// Waiting happens on a dedicated thread so the UI stays responsive. If waiting or
			// reading the exit code throws, int.MinValue is reported, and the callback runs on the
			// dispatcher with started set to true.
			void action()
			{
				int exitCode;
				try
				{
					process.WaitForExit();
					exitCode = process.ExitCode;
				}
				catch
				{
					exitCode = int.MinValue;
				}
				finally
				{
					process.Dispose();
				}
				dispatcher.Invoke(() =>
				{
					callback(true, exitCode);
				});
			}

			new Thread(action).Start();
		}
		else
		{
			// Without both a dispatcher and a callback, the handle is released at once and the
			// child runs unobserved.
			process.Dispose();
		}
		// --
		return true;
	}

	public static void ShowConfirmDialog(System.Windows.Threading.Dispatcher dispatcher, Forms.TaskDialogButton confirmButton, Action onCompleted, Action? onStarted, MainWindow host, Forms.TaskDialogPage page, bool restart, string projectDirectory)
	{
		// The button must not close the dialog on its own; onCompleted decides when the dialog
		// goes away.
		confirmButton.AllowCloseDialog = false;
		confirmButton.Click += (_, _) =>
		{
			// The host shuts down first. Its continuation then sets the project directory and
			// begins startup on the dispatcher, and the finally block runs onCompleted even if
			// startup throws. onStarted runs right after shutdown has been requested.
			host.BeginShutdown(() => dispatcher.Invoke(() =>
			{
				try
				{
					host.SetProjectDirectory(projectDirectory);
					host.BeginStartup(restart, false);
				}
				finally
				{
					onCompleted();
				}
			}), false);
			onStarted?.Invoke();
		};
	}

	private static void SetSplitterPosition(Visual visual, Forms.PropertyGrid propertyGrid, int width)
	{
		try
		{
			// The width is given in device-independent units and scaled to pixels; 200 at a DPI
			// scale of 1.5 becomes 300. The checked cast throws on overflow, and that exception is
			// swallowed like a reflection failure.
			width = checked((int)Math.Round(MainWindow.GetDpiScale(visual) * width));
			// Two non-public members are reached by reflection, first on the grid and then on the
			// object it returns; any failure that passes the CanCatch filter leaves the default
			// splitter in place.
			var gridView = typeof(Forms.PropertyGrid).GetMethod(StringTable.aap(-1196272618), BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(propertyGrid, null);
			gridView!.GetType().GetMethod(StringTable.aap(-1196272592), BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(gridView, new object[] { width });
		}
		catch (Exception e) when (e.CanCatch())
		{
		}
	}

	public void RefreshButtonStates()
	{
		// --//€ Enabling/Disabling settings file related buttons
		bool enabled2;
		bool enabled;
		// Open and export need loaded project settings.
		enabled2 = enabled = (projectSettings != null);
		openButton.IsEnabled = enabled;
		exportButton.IsEnabled = enabled2;
		// --//€ Enabling/Disabling service related buttons
		bool disableOk;
		if (isBusy)
		{
			disableOk = true;
		}
		else if (hostedProjectSettings == null)
		{
			// In non-hosted mode, OK is disabled while the service is Running or Stopping.
			disableOk = this.mainWindow.GetCurrentState() == ServiceState.Running || this.mainWindow.GetCurrentState() == ServiceState.Stopping;
		}
		else
		{
			disableOk = false;
		}
		bool enabled7;
		// Run, help and settings are enabled only when nothing is unsaved, nothing is busy, the
		// window is not hosted, and the service is neither Running nor Stopping.
		if (!this.applicationSettingsChanged && !this.projectSettingsChanged && !isBusy && this.hostedProjectSettings == null)
		{
			bool enabled8;
			if (this.mainWindow.GetCurrentState() == ServiceState.Running || this.mainWindow.GetCurrentState() == ServiceState.Stopping)
			{
				enabled8 = false;
			}
			else
			{
				enabled8 = true;
			}
			enabled7 = enabled8;
		}
		else
		{
			enabled7 = false;
		}
		runButton.IsEnabled = enabled7;
		helpButton.IsEnabled = enabled7;
		settingsButton.IsEnabled = enabled7;
		// The hosted check comes first, so the null applicationSettings of hosted mode is never
		// read. Otherwise OK additionally requires a defined project directory.
		okButton.IsEnabled = disableOk ? false : (this.hostedProjectSettings == null ? this.applicationSettings.IsEffectiveProjectDirectoryDefined : true);
		cancelButton.IsEnabled = !isBusy;
		// --
		this.RefreshServiceButtons();
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		SetSplitterPosition(this, this.propertyGrid, 200);
		// --
		if (this.hintLabel.Visibility == Visibility.Visible)
		{
			// Done after SetSplitterPosition so the grid is still shown when its splitter is set.
			this.propertyGridHost.Visibility = Visibility.Collapsed;
		}
	}

	private void BrowseButton_Click(object? sender, EventArgs? e) =>
		this.SelectProjectDirectory(this);

	private void LoadProjectSettings(bool initial)
	{
		// With no directory, the grid is cleared and the hint is shown instead.
		if (this.hostedProjectSettings == null && !applicationSettings.IsEffectiveProjectDirectoryDefined)
		{
			propertyGrid.SelectedObject = null;
			if (!initial)
			{
				propertyGridHost.Visibility = Visibility.Collapsed;
			}
			hintLabel.Visibility = Visibility.Visible;
		}
		else
		{
			hintLabel.Visibility = Visibility.Collapsed;
			propertyGridHost.Visibility = Visibility.Visible;
			// --
			if (this.hostedProjectSettings == null)
			{
				// A false return marks the settings as changed, so that OK writes them to the
				// directory.
				if (!HostUtils.LoadOrCreateNewProjectSettings(applicationSettings.EffectiveProjectDirectory, out this.projectSettings))
				{
					this.projectSettingsChanged = true;
				}
			}
			else
			{
				this.projectSettings = (CodabixProjectSettings)this.hostedProjectSettings.Clone();
			}
			// --
			this.settingsModel = new ProjectSettingsModel(this.projectSettings);
			settingsModel.SetOwner(this);
			// --
			settingsModel.SettingsChanged += this.SettingsModel_SettingsChanged;
			propertyGrid.SelectedObject = this.settingsModel;
			var gridItem = propertyGrid.SelectedGridItem;
			// Walks up to the root item, then expands the category whose label matches the string
			// table entry only when DatabaseMode differs from its default.
			while (gridItem.Parent != null)
			{
				gridItem = gridItem.Parent;
			}
			for (int i = 0; i < gridItem.GridItems.Count; i++)
			{
				var gridItem2 = gridItem.GridItems[i];
				if (gridItem2.Label == StringTable.aap(-1196271673))
				{
					gridItem2.Expanded = settingsModel.DatabaseMode != default;
					break;
				}
			}
		}
	}

	private bool SelectProjectDirectory(Window owner)
	{
		// Changing the directory is refused while the main window is starting or an elevated task
		// runs.
		if (this.mainWindow.GetIsStarting() || this.isBusy)
		{
			Forms.TaskDialogPage taskDialogPage = new Forms.TaskDialogPage()
			{
				Caption = base.Title,
				Icon = Forms.TaskDialogIcon.ShieldWarningYellowBar,
				Heading = StringTable.aap(-1196271624),
				Text = StringTable.aap(-1196271798),
				AllowCancel = true,
			};
			Forms.TaskDialog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(owner).Handle, taskDialogPage, Forms.TaskDialogStartupLocation.CenterOwner);
			return false;
		}
		else if (this.projectSettingsChanged)
		{
			Forms.TaskDialogPage taskDialogPage = new Forms.TaskDialogPage()
			{
				Caption = base.Title,
				Heading = StringTable.aap(-1196271921),
				Text = StringTable.aap(-1196271880),
			};
			taskDialogPage.Buttons.Add(Forms.TaskDialogButton.Yes);
			taskDialogPage.Buttons.Add(Forms.TaskDialogButton.No);
			taskDialogPage.DefaultButton = Forms.TaskDialogButton.No;
			if (Forms.TaskDialogButton.Yes != Forms.TaskDialog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(owner).Handle, taskDialogPage, Forms.TaskDialogStartupLocation.CenterOwner))
			{
				return false;
			}
		}
		using (Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog())
		{
			folderBrowserDialog.Description = StringTable.aap(-1196272012);
			folderBrowserDialog.ShowNewFolderButton = true;
			folderBrowserDialog.UseDescriptionForTitle = true;
			if (this.applicationSettings.EffectiveProjectDirectory != null)
			{
				folderBrowserDialog.SelectedPath = this.applicationSettings.EffectiveProjectDirectory;
			}
			if (folderBrowserDialog.ShowDialog(new WindowHandleWrapper(owner)) != Forms.DialogResult.OK)
			{
				return false;
			}
			try
			{
				var dir = folderBrowserDialog.SelectedPath!;
				// --//€ Ensuring full path.
				dir = Path.GetFullPath(dir);
				var dirInfo = new DirectoryInfo(dir);
				if (dirInfo.Exists)
				{
					// --//€ Using an existing directory.
					// --
					// --//€ Alert user for not empty directory.
					if (dirInfo.EnumerateFileSystemInfos().Any() && !File.Exists(Path.Combine(dirInfo.FullName, StringTable.aap(-1196272083))))
					{
						var taskDialogPage = new Forms.TaskDialogPage()
						{
							Icon = Forms.TaskDialogIcon.Warning,
							Caption = base.Title,
							Heading = StringTable.aap(-1196272077),
							Text = StringTable.aap(-1196271138)
								+ dir
								+ StringTable.aap(-1196271106)
								+ StringTable.aap(-1196271232)
								+ StringTable.aap(-1196271282)
								+ StringTable.aap(-1196264633)
								+ StringTable.aap(-1196271271)
								+ StringTable.aap(-1196271259)
								+ StringTable.aap(-1196264633)
								+ StringTable.aap(-1196271353)
								+ StringTable.aap(-1196271339)
								+ StringTable.aap(-1196271381)
								+ StringTable.aap(-1196271484),
						};
						taskDialogPage.Buttons.Add(Forms.TaskDialogButton.Yes);
						taskDialogPage.Buttons.Add(Forms.TaskDialogButton.No);
						taskDialogPage.DefaultButton = Forms.TaskDialogButton.No;
						if (Forms.TaskDialogButton.Yes != Forms.TaskDialog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(owner).Handle, taskDialogPage, Forms.TaskDialogStartupLocation.CenterOwner))
						{
							return false;
						}
					}
				}
				// The setting changes only after every confirmation has passed.
				this.applicationSettings.SelectedProjectDirectory = dir;
				directoryTextBox.Text = dir;
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				var hwnd = new System.Windows.Interop.WindowInteropHelper(owner).Handle;
				Forms.TaskDialogPage taskDialogPage = new Forms.TaskDialogPage()
				{
					Text = ex.Message,
					Caption = base.Title,
					Icon = Forms.TaskDialogIcon.Error,
				};
				taskDialogPage.Buttons.Add(Forms.TaskDialogButton.OK);
				Forms.TaskDialog.ShowDialog(hwnd, taskDialogPage, Forms.TaskDialogStartupLocation.CenterOwner);
				return false;
			}
		}
		// --
		this.OnProjectDirectoryChanged();
		// --
		return true;
	}

	private void OnProjectDirectoryChanged()
	{
		// Guards against calls made before the constructor has finished.
		if (!this.isInitialized)
		{
			return;
		}
		// --
		this.projectSettings = null;
		this.projectSettingsChanged = false;
		this.applicationSettingsChanged = true;
		// --
		this.LoadProjectSettings(false);
		// --
		this.RefreshButtonStates();
	}

	private void OnProjectSettingsChanged()
	{
		if (!this.isInitialized)
		{
			return;
		}
		this.projectSettingsChanged = true;
		this.RefreshButtonStates();
	}

	/// <summary>
	/// Returns true when something was saved, false when nothing had changed, and null after
	/// showing an error. On failure the change flags stay set, so the user can correct the input
	/// and retry.
	/// </summary>
	private bool? ApplySettings(out bool? restartRequired)
	{
		restartRequired = null;
		try
		{
			// --//€ Final validation but also validation with a tiny static amount of data.
			this.applicationSettings?.Validate();
			this.projectSettings?.Validate();
			// --
			if (this.projectSettingsChanged && this.projectSettings != null)
			{
				if (this.hostedProjectSettings == null)
				{
					CodabixProjectSettings.SaveToDirectory(this.applicationSettings.EffectiveProjectDirectory!, this.projectSettings);
				}
				else
				{
					this.hostedProjectSettings.Apply(this.projectSettings);
				}
			}
			// --
			if (this.applicationSettingsChanged)
			{
				// Saving marks the main window not ready, so InstallServiceButton_Click refuses to
				// install until it is ready again.
				Codabix.Host.Configuration.CodabixApplicationSettings.SaveInstance(this.applicationSettings);
				this.mainWindow.GetSettings().Apply(this.applicationSettings);
				this.mainWindow.SetIsReady(false);
			}
			// --
			if (this.hostedProjectSettings == null && this.mainWindow.GetIsStarting())
			{
				// Runs after the settings were applied, so a newly chosen directory differs from
				// the running one. For example, a host running A with B selected gives restart as
				// true. projectSettingsChanged is read before the flags are cleared below.
				var restart = this.mainWindow.GetStartupException() != null || this.mainWindow.GetProjectDirectory() != this.mainWindow.GetSettings().EffectiveProjectDirectory;
				// restartRequired stays null unless the main window is starting and either a
				// restart is needed or project settings changed.
				if (restart || this.projectSettingsChanged)
				{
					restartRequired = restart;
				}
			}
			// --
			if (this.applicationSettingsChanged || this.projectSettingsChanged)
			{
				this.applicationSettingsChanged = false;
				this.projectSettingsChanged = false;
				// --
				return true;
			}
			else
			{
				return false;
			}
		}
		catch (Exception e) when (e.CanCatch())
		{
			var title = (e is CodabixProjectSettingsValidationException t) ? t.MessageTitle : StringTable.aap(-1196271436);
			MessageDialog.ShowMessage(this, e.Message, title, base.Title, DialogImage.Ok, DialogIcon.Error);
			return null;
		}
	}

	private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Closing must wait, because the completion callback updates this window.
		if (this.isBusy)
		{
			e.Cancel = true;
		}
	}

	private void RunServiceCommand(ServiceCommand command)
	{
		// A declined elevation prompt still clears the flag, because the callback is invoked
		// synchronously.
		this.isBusy = true;
		this.RefreshButtonStates();
		// --
		StartElevatedProcess(command == ServiceCommand.Start ? StringTable.aap(-1196271500) : command == ServiceCommand.Stop ? StringTable.aap(-1196271508) : StringTable.aap(-1196272742), Dispatcher, this.OnServiceCommandCompleted);
	}

	/// <summary>
	/// Callers set isBusy before calling; the callback clears it. An error is reported only for an
	/// install, with a non-zero exit code such as int.MinValue after a failed wait. A declined
	/// prompt reports exit code 0 and shows nothing.
	/// </summary>
	private void RunServiceSetup(bool install, string arguments)
	{
		this.RefreshButtonStates();
		// --
		StartElevatedProcess(install ? CodabixEnvironment.FormatPrefixedCommandLineArgument(StringTable.aap(-1196271580), arguments) : StringTable.aap(-1196271585), Dispatcher,
			(bool started, int exitCode) =>
			{
				this.isBusy = false;
				this.mainWindow.RefreshServiceStatus(false, true);
				this.RefreshButtonStates();
				if (install)
				{
					if (exitCode != 0)
					{
						MessageDialog.ShowMessage(this, StringTable.aap(-1196276928), null, base.Title, DialogImage.Ok, DialogIcon.Error);
					}
				}
			});
	}

	private void InstallServiceButton_Click(object sender, RoutedEventArgs e)
	{
		// Installing is refused while the service is Running or Stopping, and also while
		// application changes are unsaved or the main window is not ready.
		if (this.mainWindow.GetCurrentState() == ServiceState.Running || this.mainWindow.GetCurrentState() == ServiceState.Stopping)
		{
			Forms.TaskDialogPage taskDialogPage = new Forms.TaskDialogPage()
			{
				Caption = base.Title,
				Text = StringTable.aap(-1196270655),
				Icon = Forms.TaskDialogIcon.Information,
			};
			Forms.TaskDialog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(this).Handle, taskDialogPage, Forms.TaskDialogStartupLocation.CenterOwner);
		}
		else if (this.applicationSettingsChanged || !this.mainWindow.GetIsReady())
		{
			Forms.TaskDialogPage taskDialogPage = new Forms.TaskDialogPage()
			{
				Caption = base.Title,
				Text = StringTable.aap(-1196270717),
				Icon = Forms.TaskDialogIcon.Information,
			};
			Forms.TaskDialog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(this).Handle, taskDialogPage, Forms.TaskDialogStartupLocation.CenterOwner);
		}
		else
		{
			// Settings are applied before installing; on failure the error has been shown and
			// nothing becomes busy. restartRequired is not used here.
			if (this.ApplySettings(out bool? restartRequired) == null)
			{
				return;
			}
			statusLabel.Content = StringTable.aap(-1196270744);
			this.isBusy = true;
			this.RefreshButtonStates();
			// --
			if (this.mainWindow.GetCurrentState() != ServiceState.Stopped)
			{
				this.mainWindow.BeginShutdown(this.InstallService, false);
			}
			else
			{
				this.InstallService();
			}
		}
	}

	private void RemoveServiceButton_Click(object sender, RoutedEventArgs e)
	{
		statusLabel.Content = StringTable.aap(-1196270815);
		this.isBusy = true;
		this.RefreshButtonStates();
		this.RunServiceSetup(false, null);
	}

	/// <summary>
	/// Sends the Start command; RefreshServiceButtons enables this button only when the service is
	/// Stopped.
	/// </summary>
	private void UninstallButton_Click(object sender, RoutedEventArgs e) =>
		this.RunServiceCommand(ServiceCommand.Start);

	/// <summary>
	/// Sends the Stop command; it is enabled only while the service is Running.
	/// </summary>
	private void RestartServiceButton_Click(object sender, RoutedEventArgs e) =>
		this.RunServiceCommand(ServiceCommand.Stop);

	private void SettingsButton_Click(object sender, RoutedEventArgs e) =>
		ShowPasswordDialog();

	private void HelpButton_Click(object sender, RoutedEventArgs e)
	{
		MessageDialog dialog = new();
		dialog.SetCaption(StringTable.aap(-1196273124));
		dialog.SetStandardIcon(DialogIcon.Question);
		dialog.SetMainInstruction(StringTable.aap(-1196270854));
		dialog.SetContent(StringTable.aap(-1196270936));
		dialog.SetDetails(StringTable.aap(-1196270415));
		dialog.SetDetailsExpanded(true);
		dialog.SetCommonButtons(DialogImage.Yes | DialogImage.No);
		dialog.SetDefaultButton(DialogAnswer.No);
		dialog.SetAllowDialogCancellation(true);
		// Answering Yes opens the password dialog.
		dialog.CommonButtonClicked += (s, args) =>
		{
			if (args.Button == DialogAnswer.Yes)
			{
				this.ShowPasswordDialog();
			}
		};
		dialog.Show(this);
	}

	private void RunButton_Click(object sender, RoutedEventArgs e)
	{
		MessageDialog dialog = new();
		dialog.SetCaption(StringTable.aap(-1196272194));
		dialog.SetStandardIcon(DialogIcon.Refresh);
		dialog.SetMainInstruction(StringTable.aap(-1196270074));
		dialog.SetContent(StringTable.aap(-1196270042));
		dialog.SetCommonButtons(DialogImage.Yes | DialogImage.No);
		dialog.SetDefaultButton(DialogAnswer.No);
		dialog.SetAllowDialogCancellation(true);
		// --
		async void Restart()
		{
			// Disables closing and shows progress while the restart runs in process.
			dialog.SetButtonEnabled(DialogAnswer.Close, false);
			dialog.SetProgressBar(true, 0);
			try
			{
				this.mainWindow.RestartInProcess();
				// The result page is built only after a helper thread has completed the task and
				// has been joined.
				var completion = new TaskCompletionSource();
				var thread = new Thread(() => completion.SetResult());
				thread.Start();
				try
				{
					await completion.Task;
				}
				finally
				{
					thread.Join();
				}
				dialog.BeginNewPage(true);
				dialog.SetCaption(StringTable.aap(-1196272194));
				dialog.SetCommonButtons(DialogImage.Ok);
				dialog.SetStandardIcon(DialogIcon.ShieldSuccessGreenBar);
				dialog.SetMainInstruction(StringTable.aap(-1196272293));
				dialog.SetContent(StringTable.aap(-1196272267));
				dialog.SetAllowDialogCancellation(true);
				// Failures that pass the CanCatch filter replace the page with an error page
				// showing the exception message.
				dialog.ShowNewPage(default(EventHandler));
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				dialog.BeginNewPage(true);
				dialog.SetCaption(StringTable.aap(-1196272194));
				dialog.SetCommonButtons(DialogImage.Ok);
				dialog.SetStandardIcon(DialogIcon.Error);
				dialog.SetMainInstruction(StringTable.aap(-1196272324));
				dialog.SetContent(ex.Message);
				dialog.ShowNewPage(default(EventHandler));
			}
		}
		// --
		dialog.CommonButtonClicked += (s, args) =>
		{
			if (args.Button == DialogAnswer.Yes)
			{
				// Cancelling the click keeps the dialog open so its page can switch to progress
				// and then to the result.
				args.Cancel = true;
				Restart();
			}
		};
		dialog.Show(this);
	}

	private void ShowPasswordDialog() =>
		new PasswordPromptWindow(this, this.mainWindow).ShowDialog();

	private void OkButton_Click(object sender, RoutedEventArgs e)
	{
		var result = this.ApplySettings(out bool? restartRequired);
		// Null means an error was shown, so the window stays open for correction.
		if (result == null)
		{
			return;
		}
		if (restartRequired == null)
		{
			this.SetDialogResult(result.Value);
		}
		// --
		Close();
		if (this.hostedProjectSettings == null)
		{
			if (restartRequired.HasValue)
			{
				this.ShowRestartDialog(mainWindow, restartRequired.Value);
			}
		}
	}

	private void ShowRestartDialog(Window owner, bool restart)
	{
		Forms.TaskDialogPage? taskDialogPage;
		taskDialogPage = new()
		{
			Text = restart ? StringTable.aap(-1196277416) : StringTable.aap(-1196277369),
			Heading = restart ? StringTable.aap(-1196277444) : StringTable.aap(-1196277473),
			Caption = owner.Title,
			Icon = Forms.TaskDialogIcon.ShieldSuccessGreenBar,
		};
		var tdbClose = Forms.TaskDialogButton.Close;
		taskDialogPage.Buttons.Add(tdbClose);
		// The restart flag picks the texts. The command link starts the host shutdown and restart
		// through ShowConfirmDialog.
		var tdbRestart = new Forms.TaskDialogCommandLinkButton(restart ? StringTable.aap(-1196277535) : StringTable.aap(-1196277537), null, true, true)
		{
			ShowShieldIcon = true,
		};
		taskDialogPage.Buttons.Add(tdbRestart);
		taskDialogPage.DefaultButton = tdbRestart;

		// Close is disabled once confirmation begins. When startup has begun, it is re-enabled and
		// clicked to dismiss the dialog.
		ShowConfirmDialog(base.Dispatcher, tdbRestart, () =>
		{
			tdbClose.Enabled = true;
			tdbClose.PerformClick();
		}, () => tdbClose.Enabled = false, this.mainWindow, taskDialogPage, restart, this.mainWindow.GetSettings().EffectiveProjectDirectory!);

		Forms.TaskDialog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(owner).Handle, taskDialogPage, Forms.TaskDialogStartupLocation.CenterOwner);
	}

	private void OpenButton_Click(object sender, RoutedEventArgs e)
	{
		var ofd = new Forms.OpenFileDialog()
		{
			Title = StringTable.aap(-1196277515),
			Filter = StringTable.aap(-1196277615),
		};
		using (ofd)
		{
			if (ofd.ShowDialog(new WindowHandleWrapper(this)) != Forms.DialogResult.OK)
			{
				return;
			}
			var fileName = ofd.FileName;
			try
			{
				// Files with the extension from the string table are read as backups and their
				// embedded project settings are applied. Other files are loaded into a temporary
				// object that uses the same password security, then applied onto the working copy.
				if (!fileName.EndsWith(StringTable.aap(-1196267032), StringComparison.OrdinalIgnoreCase))
				{
					// --//€ Import from project
					var temp = new CodabixProjectSettings(this.projectSettings.PasswordSecurity);
					temp.Load(fileName);
					this.projectSettings.Apply(temp);
				}
				else
				{
					// --//€ Import from backup
					var peek = CodabixBackup.PeekBackup(fileName);
					this.projectSettings.Apply(peek.ProjectSettings);
				}
				// Assigning the same model again makes the grid show the values that were just
				// applied.
				this.propertyGrid.SelectedObject = settingsModel; // --//€ Refresh items.
				this.OnProjectSettingsChanged();
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				MessageDialog mb = new();
				mb.SetCaption(ofd.Title);
				mb.SetMainInstruction(StringTable.aap(-1196277651));
				mb.SetContent(ex.Message);
				mb.SetStandardIcon(DialogIcon.Error);
				mb.SetCommonButtons(DialogImage.Ok);
				mb.Show(this);
			}
		}
	}

	private void ExportButton_Click(object sender, RoutedEventArgs e)
	{
		var sfd = new Forms.SaveFileDialog()
		{
			Title = StringTable.aap(-1196277750),
			DefaultExt = StringTable.aap(-1196277738),
			Filter = StringTable.aap(-1196277721),
		};
		using (sfd)
		{
			if (sfd.ShowDialog(new WindowHandleWrapper(this)) != Forms.DialogResult.OK)
			{
				return;
			}
			var fileName = sfd.FileName;
			try
			{
				// The settings are written into a fresh data object, which is then saved to the
				// chosen file; errors are shown and the dialog returns normally.
				var temp = new CodabixSettingsJData();
				this.projectSettings.Write(temp);
				temp.Save(fileName);
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				MessageDialog mb = new();
				mb.SetCaption(sfd.Title);
				mb.SetMainInstruction(StringTable.aap(-1196276758));
				mb.SetContent(ex.Message);
				mb.SetStandardIcon(DialogIcon.Error);
				mb.SetCommonButtons(DialogImage.Ok);
				mb.Show(this);
			}
		}
	}

	private void RefreshServiceButtons()
	{
		if (this.hostedProjectSettings != null)
		{
			return;
		}
		// In this code, installing is offered only when the status has no value, while the other
		// buttons require a status.
		var status = this.mainWindow.GetServiceStatus();
		// The status label is not updated while busy, so the progress text set by the caller stays
		// visible.
		if (this.isBusy)
		{
			installServiceButton.IsEnabled = false;
			uninstallButton.IsEnabled = false;
			restartServiceButton.IsEnabled = false;
			removeServiceButton.IsEnabled = false;
			return;
		}
		statusLabel.Content = MainWindow.DescribeServiceStatus(status, this.mainWindow.GetIsStarting());
		installServiceButton.IsEnabled = this.applicationSettings.IsEffectiveProjectDirectoryDefined && !status.HasValue;
		// Start, stop and remove also require that no application or project changes are unsaved.
		uninstallButton.IsEnabled = !this.applicationSettingsChanged && !this.projectSettingsChanged && status.HasValue && status.Value == CodabixServiceStatus.Stopped;
		restartServiceButton.IsEnabled = !this.applicationSettingsChanged && !this.projectSettingsChanged && status.HasValue && status.Value == CodabixServiceStatus.Running;
		removeServiceButton.IsEnabled = !this.applicationSettingsChanged && !this.projectSettingsChanged && status.HasValue && this.mainWindow.GetIsStarting();
	}

	private void SettingsModel_SettingsChanged(object? sender, EventArgs e) =>
		this.OnProjectSettingsChanged();

	private void OnServiceCommandCompleted(bool started, int exitCode)
	{
		// Reached through the dispatcher, or synchronously when elevation was declined; in that
		// case started is false and no error is shown.
		this.isBusy = false;
		this.mainWindow.RefreshServiceStatus(false, true);
		this.RefreshButtonStates();
		if (started)
		{
			if (exitCode != 0)
			{
				MessageDialog.ShowMessage(this, StringTable.aap(-1196276928), null, base.Title, DialogImage.Ok, DialogIcon.Error);
			}
		}
	}

	/// <summary>
	/// Runs directly, or as the shutdown continuation from InstallServiceButton_Click. It clears
	/// the project when the main window is starting, points the main window at the chosen
	/// directory, then launches the elevated install with service arguments built for that
	/// directory.
	/// </summary>
	private void InstallService()
	{
		if (this.mainWindow.GetIsStarting())
		{
			this.mainWindow.ClearProject();
		}
		this.mainWindow.SetProjectDirectory(this.applicationSettings.EffectiveProjectDirectory);
		this.RunServiceSetup(true, HostUtils.GetServiceCommandLineArguments(true, this.applicationSettings.EffectiveProjectDirectory, false));
	}

	#endregion

	private enum ServiceCommand
	{
		Start,
		Stop,
		Restart,
	}
}
}
