/*
 * Shows what a peeked backup contains and collects the choices for restoring it into a project
 * directory. The constructor fills the labels and checkbox states from the peek's creation scan
 * options, its stored project settings and the optional key buffers. It then loads settings for
 * the chosen folder. Each folder change goes through UpdateProjectSettings, which reloads
 * currentProjectSettings, enables restore only for a defined project directory and refreshes the
 * view buttons. RestoreButton_Click checks the folder, asks for confirmation, asks again for
 * dangerous settings, then builds scan options and passes everything to
 * BackupOptionsWindow.StartBackup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Codabix.Configuration;
using Codabix.Engine.Backup;
using Codabix.Host;
using Codabix.Host.Configuration;
using Codabix.Host.Utils;

namespace BackupDialogs
{
    internal partial class BackupInfoWindow : Window
    {
        private readonly MainWindow mainWindow;

        /// <summary>
        /// Null when the backup's data index records no creation scan options; then the secrets box
        /// is disabled and restore uses the default flag set without filtering.
        /// </summary>
        private readonly CodabixBackupScanOptions? creationScanOptions;

        /// <summary>
        /// Settings for the folder currently in folderTextBox; replaced on every
        /// UpdateProjectSettings call, so it follows the latest browse result.
        /// </summary>
        private CodabixProjectSettings currentProjectSettings;

        /// <summary>
        /// Settings stored inside the backup; their ProjectName, when non-empty, also replaces the
        /// name in every currentProjectSettings load.
        /// </summary>
        private readonly CodabixProjectSettings storedProjectSettings;

        /// <summary>
        /// Null when no keys were passed in; the restore then passes null for the keys whatever the
        /// checkbox state.
        /// </summary>
        private readonly (byte[] DataBuffer, byte[] IndexBuffer)? keyBuffers;

        /// <summary>
        /// Set only after InitializeComponent returns, so Checked events raised while the XAML
        /// loads do not reach UpdateButtons early.
        /// </summary>
        private readonly bool initialized;

        public BackupInfoWindow(Window owner, MainWindow mainWindow, string backupName, string projectDirectory, CodabixBackupPeek peek, (byte[] DataBuffer, byte[] IndexBuffer)? keys)
        {
            base.Owner = owner;
            this.mainWindow = mainWindow;
            creationScanOptions = peek.DataIndex.CreationScanOptions;
            storedProjectSettings = peek.ProjectSettings;
            keyBuffers = keys;
            InitializeComponent();
            initialized = true;
            // With keys present the restore-keys box becomes usable; without them it is forced
            // checked, which RestoreButton_Click reads as passing no keys.
            if (keyBuffers.HasValue)
            {
                restoreKeysCheck.IsEnabled = true;
            }
            else
            {
                restoreKeysCheck.IsChecked = true;
            }

            folderTextBox.Text = projectDirectory ?? string.Empty;
            // An override directory fixes the target folder, so browsing is turned off.
            if (CodabixApplicationSettings.OverrideProjectDirectory != null)
            {
                browseButton.IsEnabled = false;
            }

            // Must run after folderTextBox is filled, because it reads the folder from there and
            // sets the restore and view buttons from it.
            UpdateProjectSettings();
            // Each flag test needs both a recorded option set and the flag within it; a backup
            // with null options reports neither.
            bool includesProjectSettings = peek.DataIndex.CreationScanOptions.HasValue && (peek.DataIndex.CreationScanOptions.Value & CodabixBackupScanOptions.IncludeProjectSettings) == CodabixBackupScanOptions.IncludeProjectSettings;
            bool includesLooseFiles = peek.DataIndex.CreationScanOptions.HasValue && (peek.DataIndex.CreationScanOptions.Value & CodabixBackupScanOptions.IncludeLooseFiles) == CodabixBackupScanOptions.IncludeLooseFiles;
            nameTextBox.Text = backupName;
            projectNameLabel.Content = ContentWrapper.Create(peek.ProjectSettings.ProjectName ?? string.Empty);
            creationDateLabel.Content = ContentWrapper.Create(((DateTimeOffset)peek.DataIndex.CreationDate).ToLocalTime().ToString());
            engineVersionLabel.Content = ContentWrapper.Create(peek.DataIndex.CreationEngineVersion);
            filesStatusLabel.Content = ContentWrapper.Create(includesProjectSettings ? StringTable.Get(-1196273187) : StringTable.Get(-1196280807));
            historyStatusLabel.Content = ContentWrapper.Create(includesLooseFiles ? StringTable.Get(-1196273187) : StringTable.Get(-1196280807));
            // Secrets can be chosen only if the backup was created with IncludeStubs; otherwise
            // the box is also cleared, so the restore will not request them.
            includeSecretsCheck.IsEnabled = peek.DataIndex.CreationScanOptions.HasValue && (peek.DataIndex.CreationScanOptions.Value & CodabixBackupScanOptions.IncludeStubs) == CodabixBackupScanOptions.IncludeStubs;
            if (!includeSecretsCheck.IsEnabled)
            {
                includeSecretsCheck.IsChecked = false;
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = StringTable.Get(-1196280816);
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.UseDescriptionForTitle = true;
            using (FolderBrowserDialog folderBrowserDialog2 = folderBrowserDialog)
            {
                // Opens the dialog at the current folder when one is entered.
                if (!string.IsNullOrEmpty(folderTextBox.Text))
                {
                    folderBrowserDialog2.SelectedPath = folderTextBox.Text;
                }

                // Cancelling returns before UpdateProjectSettings, so the folder and the loaded
                // settings stay as they were.
                if (folderBrowserDialog2.ShowDialog(new WindowHandleWrapper(this)) != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                folderTextBox.Text = folderBrowserDialog2.SelectedPath;
            }

            UpdateProjectSettings();
        }

        private void UpdateProjectSettings()
        {
            string projectDirectory = folderTextBox.Text;
            // Reloaded on every folder change, so the view and restore paths use the settings of
            // the folder that is shown.
            currentProjectSettings = LoadProjectSettings(projectDirectory);
            restoreButton.IsEnabled = CodabixProjectSettings.IsProjectDirectoryDefined(projectDirectory);
            UpdateButtons();
        }

        private void ViewCurrentButton_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettingsWindow dialog = new ProjectSettingsWindow(mainWindow, currentProjectSettings, false, null);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void ViewStoredButton_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettingsWindow dialog = new ProjectSettingsWindow(mainWindow, storedProjectSettings, false, null);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void SettingsSource_Checked(object sender, RoutedEventArgs e)
        {
            if (initialized)
            {
                UpdateButtons();
            }
        }

        private void UpdateButtons()
        {
            // Stored settings can be viewed only when the stored source is selected; current ones
            // need the project source and a defined directory, which restoreButton.IsEnabled
            // tracks.
            viewStoredButton.IsEnabled = useDefaultRadio.IsChecked == true;
            viewCurrentButton.IsEnabled = (useProjectRadio.IsChecked == true) && restoreButton.IsEnabled;
        }

        private CodabixProjectSettings LoadProjectSettings(string projectDirectory)
        {
            // Gets the existing settings for the folder, or a new set when none exist; the call's
            // return value is not used.
            HostUtils.LoadOrCreateNewProjectSettings(projectDirectory, out CodabixProjectSettings projectSettings);
            if (!string.IsNullOrEmpty(storedProjectSettings.ProjectName))
            {
                projectSettings.ProjectName = storedProjectSettings.ProjectName;
            }

            return projectSettings;
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            string backupName = nameTextBox.Text;
            string projectDirectory = folderTextBox.Text;
            // Checked again here because the click reads the folder text as it is at this moment.
            if (!CodabixProjectSettings.IsProjectDirectoryDefined(projectDirectory))
            {
                MessageDialog dialog = new MessageDialog();
                dialog.SetCaption(base.Title);
                dialog.SetContent(StringTable.Get(-1196279859));
                dialog.SetStandardIcon(DialogIcon.Warning);
                dialog.Show(this);
                return;
            }

            // The radio choice decides which settings are restored: the ones stored in the backup,
            // or the ones loaded for the target folder.
            CodabixProjectSettings codabixProjectSettings = ((useDefaultRadio.IsChecked == true) ? storedProjectSettings : currentProjectSettings);
            MessageDialog confirmDialog = new MessageDialog();
            confirmDialog.SetCaption(base.Title);
            confirmDialog.SetStandardIcon(DialogIcon.Warning);
            confirmDialog.SetMainInstruction(StringTable.Get(-1196279936));
            confirmDialog.SetContent($"{StringTable.Get(-1196279898)}{StringTable.Get(-1196279941)}{StringTable.Get(-1196280026)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280073)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280161)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280151)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280153)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280140)}{StringTable.Get(-1196276374)}{StringTable.Get(-1196277218)}{projectDirectory}{StringTable.Get(-1196276374)}{StringTable.Get(-1196280251)}");
            confirmDialog.SetCommonButtons(DialogImage.Yes | DialogImage.No);
            confirmDialog.SetDefaultButton(DialogAnswer.No);
            confirmDialog.SetAllowDialogCancellation(true);
            confirmDialog.SetShowRadioButtons(true);
            confirmDialog.Show(this);
            // Any answer but Yes, including cancelling the dialog, stops the restore; No is the
            // default button.
            if (confirmDialog.GetResultButton() != DialogAnswer.Yes)
            {
                return;
            }

            // Dangerous settings need a second confirmation; only the custom continue button lets
            // the restore go on, while Cancel or closing returns.
            if (codabixProjectSettings.IsDangerous)
            {
                MessageDialog dangerousSettingsDialog = new MessageDialog();
                dangerousSettingsDialog.SetCaption(base.Title);
                dangerousSettingsDialog.SetStandardIcon(DialogIcon.ShieldWarningYellowBar);
                dangerousSettingsDialog.SetMainInstruction(StringTable.Get(-1196280202));
                dangerousSettingsDialog.SetContent(StringTable.Get(-1196280263));
                dangerousSettingsDialog.SetCommonButtons(DialogImage.Cancel);
                dangerousSettingsDialog.SetDefaultButton(DialogAnswer.Cancel);
                dangerousSettingsDialog.SetShowRadioButtons(true);
                DangerLevel continueButton = dangerousSettingsDialog.AddCustomButton(StringTable.Get(-1196279498), false);
                dangerousSettingsDialog.Show(this);
                if (dangerousSettingsDialog.GetResultCustomButton() != continueButton)
                {
                    return;
                }
            }

            // Base set of five flags; IncludeStubs is not part of it, so it is added only when the
            // secrets box is checked, and an indeterminate box leaves it out.
            CodabixBackupScanOptions codabixBackupScanOptions = CodabixBackupScanOptions.IncludeDatabase | CodabixBackupScanOptions.IncludeProjectSettings | CodabixBackupScanOptions.IncludeDuplicateFiles | CodabixBackupScanOptions.IncludeUserFiles | CodabixBackupScanOptions.IncludeLooseFiles;
            if (includeSecretsCheck.IsChecked == true)
            {
                codabixBackupScanOptions |= CodabixBackupScanOptions.IncludeStubs;
            }
            else if (includeSecretsCheck.IsChecked == false)
            {
                codabixBackupScanOptions &= ~CodabixBackupScanOptions.IncludeStubs;
            }

            // Intersects with the backup's creation options so that only recorded content is
            // requested; for example, creation options IncludeDatabase|IncludeStubs with secrets
            // checked yield exactly those two flags.
            if (creationScanOptions.HasValue)
            {
                codabixBackupScanOptions &= creationScanOptions.Value;
            }

            (byte[] DataBuffer, byte[] IndexBuffer)? tuple;
            // Keys are passed only when the box is enabled and unchecked; a disabled or checked
            // box passes null.
            if (!restoreKeysCheck.IsEnabled || (restoreKeysCheck.IsChecked == true))
            {
                tuple = null;
            }
            else
            {
                tuple = keyBuffers;
            }

            // Hands the chosen name, folder, settings, filtered scan options and keys to the
            // restore; the two boolean arguments are fixed values.
            BackupOptionsWindow.StartBackup(this, mainWindow, backupName, false, true, projectDirectory, codabixProjectSettings, codabixBackupScanOptions, tuple);
        }
    }
}
