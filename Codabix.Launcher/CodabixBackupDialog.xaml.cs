using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Threading;

using Codabix.BackupAndRestore;
using Codabix.Engine.Backup;
using Codabix.Configuration;
using Codabix.IO;
using Lorvirix;

namespace BackupDialogs {

	internal sealed partial class BackupOptionsWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

		private static readonly (nint, nint) backupIcon;
		private static readonly (nint, nint) restoreIcon;
		private readonly string projectName;
		private readonly CodabixProjectSettings projectSettings;
		private readonly bool isInitialized;
		private readonly MainWindow host;
		private readonly SaveFileDialog saveFileDialog;
		private bool isFilePathChanged;
		private CodabixBackupScanOptions scanOptions;
		internal System.Windows.Controls.TextBox FilePathTextBox;
		internal System.Windows.Controls.Button BrowseButton;
		internal System.Windows.Controls.CheckBox IncludeSettingsCheckBox;
		internal System.Windows.Controls.CheckBox IncludeLogsCheckBox;
		internal System.Windows.Controls.CheckBox IncludeCacheCheckBox;
		internal System.Windows.Controls.Button CreateBackupButton;
		internal System.Windows.Controls.TextBlock StatusTextBlock;
		private bool contentLoaded;

		static BackupOptionsWindow() {
			try {
				backupIcon = ImageResources.GetFileIcons(Path.Combine(Environment.SystemDirectory, StringTable.aap(-1196267066)), 68);
				restoreIcon = ImageResources.GetFileIcons(Path.Combine(Environment.SystemDirectory, StringTable.aap(-1196267066)), 239);
			}
			catch (Exception ex) when (ex.CanCatch()) {
				return;
			}
		}

		public BackupOptionsWindow(System.Windows.Window owner, MainWindow host, string projectName,
			CodabixProjectSettings settings) {
			base.Owner = owner;
			this.host = host;
			this.projectName = projectName;
			this.projectSettings = settings;

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.DefaultExt = StringTable.aap(-1196267032);
			saveFileDialog.Filter = StringTable.aap(-1196267035);
			this.saveFileDialog = saveFileDialog;

			InitializeComponent();

			StatusTextBlock.Text = string.Format(StatusTextBlock.Text, StringTable.aap(-1196267130));
			string filename = CodabixPath.ReplaceInvalidFileCharacters(CodabixBackup.GetDefaultBackupFilename(settings),
				'_');
			FilePathTextBox.Text = System.IO.Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory,
					Environment.SpecialFolderOption.DoNotVerify), filename);
			this.saveFileDialog.FileName = FilePathTextBox.Text;
			isInitialized = true;

			UpdateScanOptions();
		}

		public static void StartBackup(System.Windows.Window owner, MainWindow host, string filePath,
			bool isFilePathChanged, bool isRestore, string projectName, CodabixProjectSettings settings,
			CodabixBackupScanOptions scanOptions, (byte[], byte[])? keyPair) {
			DialogState state = new DialogState();
			state.Source = host;
			state.IsModern = isRestore;
			state.FilePath = filePath;
			state.IsFilePathChanged = isFilePathChanged;
			state.Options = scanOptions;
			state.ProjectName = projectName;
			state.ProjectSettings = settings;
			state.KeyPair = keyPair;
			state.Owner = owner;
			state.IsCancelled = false;

			MessageDialog window = new MessageDialog();
			window.SetCaption(state.Owner.Title);
			window.SetMainInstruction(string.Concat(
				state.IsModern ? StringTable.aap(-1196267170) : StringTable.aap(-1196267192),
				StringTable.aap(-1196267604)
			));
			window.SetContent(string.Concat(
				StringTable.aap(-1196267161),
				state.IsModern ? StringTable.aap(-1196267222) : StringTable.aap(-1196267262),
				StringTable.aap(-1196264225)
			));
			window.SetMarqueeProgress(true);
			window.SetDetailsExpanded(true);

			window.SetDetails(StringTable.aap(-1196267211));

			window.SetSizeToContent(true);
			state.Dialog = window;

			state.Result = null;
			state.IsDialogReady = true;
			state.PendingDialog = null;

			if (state.IsModern)
			{
				ModernDialogContext context = new ModernDialogContext();
				context.State = state;
				context.State.Dialog.Opened += new EventHandler(context.State.OnRestoreDialogOpened);
				context.State.Dialog.Closing += new EventHandler(context.State.OnRestoreDialogClosing);
				context.State.Dialog.SetCustomIcon(restoreIcon.Item1);
				if (context.State.Dialog.GetCustomIcon() == IntPtr.Zero)
				{
					context.State.Dialog.SetStandardIcon(DialogIcon.Information);
				}
				context.Button = context.State.Dialog.AddCustomButton(StringTable.aap(-1196267300), false);
				context.Button.ButtonClicked += new EventHandler<ButtonClickEventArgs>(context.OnButtonClicked);
			}
			else
			{
				LegacyDialogContext context = new LegacyDialogContext();
				context.State = state;
				context.State.Dialog.Opened += new EventHandler(context.State.OnBackupDialogOpened);
				context.State.Dialog.Closing += new EventHandler(context.State.OnBackupDialogClosing);
				context.State.Dialog.SetCustomIcon(backupIcon.Item1);
				if (context.State.Dialog.GetCustomIcon() == IntPtr.Zero)
				{
					context.State.Dialog.SetStandardIcon(DialogIcon.Information);
				}
				context.Button = context.State.Dialog.AddCustomButton(StringTable.aap(-1196267277), false);
				context.Button.ButtonClicked += new EventHandler<ButtonClickEventArgs>(context.OnButtonClicked);
				context.State.Dialog.SetShowCancelButton(true);
				context.State.Dialog.CommonButtonClicked += new EventHandler<CommonButtonEventArgs>(context.OnCommonButtonClicked);
			}

			state.PendingMessage = null;

			state.PollTimer = new DispatcherTimer()
			{
				Interval = TimeSpan.FromMilliseconds(25.0),
			};
			state.PollTimer.Tick += new EventHandler(state.OnPollTimerTick);
			state.PollTimer.Start();

			state.WorkerThread = new Thread(new ThreadStart(state.RunWorker));

			state.Dialog.Opened += new EventHandler(state.OnDialogOpened);

			state.Owner.Close();

			if (state.IsModern)
			{
				state.Dialog.Show(state.Owner.Owner);
				return;
			}

			state.Dialog.Closing += new EventHandler(state.OnDialogClosing);
			state.Dialog.Show();
		}

		private void BrowseButton_Click(object sender, RoutedEventArgs e) {
			if (saveFileDialog.ShowDialog(new WindowHandleWrapper(this)) != System.Windows.Forms.DialogResult.OK) return;
			FilePathTextBox.Text = saveFileDialog.FileName;
			isFilePathChanged = true;
		}

		private void FilePathTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
			if (!isInitialized) return;
			isFilePathChanged = false;
			UpdateScanOptions();
		}

		private void OptionCheckBox_Changed(object sender, RoutedEventArgs e) {
			if (isInitialized) UpdateScanOptions();
		}

		private void UpdateScanOptions() {
			CodabixBackupScanOptions scanOptions = CodabixBackupScanOptions.Default;
			if (IncludeSettingsCheckBox.IsChecked == true) {
				scanOptions |= CodabixBackupScanOptions.SecurityKeys;
			} else if (IncludeSettingsCheckBox.IsChecked == false) {
				scanOptions &= ~CodabixBackupScanOptions.SecurityKeys;
			}
			if (IncludeLogsCheckBox.IsChecked == true) {
				scanOptions |= CodabixBackupScanOptions.HistoryValues;
			} else if (IncludeLogsCheckBox.IsChecked == false) {
				scanOptions &= ~CodabixBackupScanOptions.HistoryValues;
			}
			if (IncludeCacheCheckBox.IsChecked == true) {
				scanOptions |= CodabixBackupScanOptions.Logfiles;
			} else if (IncludeCacheCheckBox.IsChecked == false) {
				scanOptions &= ~CodabixBackupScanOptions.Logfiles;
			}
			this.scanOptions = scanOptions;
			CreateBackupButton.IsEnabled = FilePathTextBox.Text.Length > 0 && this.scanOptions != 0;
		}

		private void CreateBackupButton_Click(object sender, RoutedEventArgs e) {
			string filePath = FilePathTextBox.Text;
			StartBackup(this, host, filePath, isFilePathChanged, false, projectName, projectSettings, scanOptions, null);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "7.0.10.0")]
		public void InitializeComponent() {
			if (contentLoaded) {

				return;
			}
			contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(StringTable.aap(-1196267386), System.UriKind.Relative);

			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "7.0.10.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {

			switch (connectionId) {
				case 1:
					this.FilePathTextBox = ((System.Windows.Controls.TextBox)(target));
					this.FilePathTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.FilePathTextBox_TextChanged);
					return;
				case 2:
					this.BrowseButton = ((System.Windows.Controls.Button)(target));
					this.BrowseButton.Click += new System.Windows.RoutedEventHandler(this.BrowseButton_Click);
					return;
				case 3:
					this.IncludeSettingsCheckBox = ((System.Windows.Controls.CheckBox)(target));
					this.IncludeSettingsCheckBox.Checked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Changed);
					this.IncludeSettingsCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Changed);
					return;
				case 4:
					this.IncludeLogsCheckBox = ((System.Windows.Controls.CheckBox)(target));
					this.IncludeLogsCheckBox.Checked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Changed);
					this.IncludeLogsCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Changed);
					return;
				case 5:
					this.IncludeCacheCheckBox = ((System.Windows.Controls.CheckBox)(target));
					this.IncludeCacheCheckBox.Checked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Changed);
					this.IncludeCacheCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.OptionCheckBox_Changed);
					return;

				case 6:
					this.CreateBackupButton = ((System.Windows.Controls.Button)(target));
					this.CreateBackupButton.Click += new System.Windows.RoutedEventHandler(this.CreateBackupButton_Click);
					return;
				case 7:
					this.StatusTextBlock = ((System.Windows.Controls.TextBlock)(target));
					return;
				default:
					this.contentLoaded = true;
					return;
			}
		}

		private sealed partial class DialogState {
			public MainWindow Source;
			public MessageDialog PendingDialog;
			public MessageDialog Dialog;
			public bool IsDialogReady;
			public bool IsCancelled;
			public DialogHandle Result;
			public string PendingMessage;
			public bool IsModern;
			public string FilePath;
			public bool IsFilePathChanged;
			public CodabixBackupScanOptions Options;
			public string ProjectName;
			public CodabixProjectSettings ProjectSettings;
			public (byte[], byte[])? KeyPair;
			public System.Windows.Window Owner;
			public Thread WorkerThread;
			public DispatcherTimer PollTimer;
			public EventHandler CompletedHandler;
			public Func<bool> CanCancel;
			public Action<string> StatusReporter;
			public Func<bool> ShouldContinue;
			public Action OnFinished;
		}

		private sealed partial class ModernDialogContext {
			public DangerLevel Button;
			public DialogState State;
		}

		private sealed partial class LegacyDialogContext {
			public DangerLevel Button;
			public DialogState State;
		}

		private sealed class ConfirmDialogContext {
			public DangerLevel Button;
			public DialogState State;
		}

		private sealed class FailureContext {
			public Exception Error;
			public DialogState State;
		}
	}
}
