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

        private readonly CodabixBackupScanOptions? creationScanOptions;

        private CodabixProjectSettings currentProjectSettings;

        private readonly CodabixProjectSettings storedProjectSettings;

        private readonly (byte[] DataBuffer, byte[] IndexBuffer)? keyBuffers;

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
            if (keyBuffers.HasValue)
            {
                restoreKeysCheck.IsEnabled = true;
            }
            else
            {
                restoreKeysCheck.IsChecked = true;
            }

            folderTextBox.Text = projectDirectory ?? string.Empty;
            if (CodabixApplicationSettings.OverrideProjectDirectory != null)
            {
                browseButton.IsEnabled = false;
            }

            UpdateProjectSettings();
            bool flag = peek.DataIndex.CreationScanOptions.HasValue && (peek.DataIndex.CreationScanOptions.Value & CodabixBackupScanOptions.IncludeProjectSettings) == CodabixBackupScanOptions.IncludeProjectSettings;
            bool flag2 = peek.DataIndex.CreationScanOptions.HasValue && (peek.DataIndex.CreationScanOptions.Value & CodabixBackupScanOptions.IncludeLooseFiles) == CodabixBackupScanOptions.IncludeLooseFiles;
            nameTextBox.Text = backupName;
            projectNameLabel.Content = ContentWrapper.Create(peek.ProjectSettings.ProjectName ?? string.Empty);
            creationDateLabel.Content = ContentWrapper.Create(((DateTimeOffset)peek.DataIndex.CreationDate).ToLocalTime().ToString());
            engineVersionLabel.Content = ContentWrapper.Create(peek.DataIndex.CreationEngineVersion);
            filesStatusLabel.Content = ContentWrapper.Create(flag ? StringTable.Get(-1196273187) : StringTable.Get(-1196280807));
            historyStatusLabel.Content = ContentWrapper.Create(flag2 ? StringTable.Get(-1196273187) : StringTable.Get(-1196280807));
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
                if (!string.IsNullOrEmpty(folderTextBox.Text))
                {
                    folderBrowserDialog2.SelectedPath = folderTextBox.Text;
                }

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
            string text = folderTextBox.Text;
            currentProjectSettings = LoadProjectSettings(text);
            restoreButton.IsEnabled = CodabixProjectSettings.IsProjectDirectoryDefined(text);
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
            viewStoredButton.IsEnabled = useDefaultRadio.IsChecked == true;
            viewCurrentButton.IsEnabled = (useProjectRadio.IsChecked == true) && restoreButton.IsEnabled;
        }

        private CodabixProjectSettings LoadProjectSettings(string text)
        {
            HostUtils.LoadOrCreateNewProjectSettings(text, out CodabixProjectSettings projectSettings);
            if (!string.IsNullOrEmpty(storedProjectSettings.ProjectName))
            {
                projectSettings.ProjectName = storedProjectSettings.ProjectName;
            }

            return projectSettings;
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            string text = nameTextBox.Text;
            string text2 = folderTextBox.Text;
            if (!CodabixProjectSettings.IsProjectDirectoryDefined(text2))
            {
                MessageDialog dialog = new MessageDialog();
                dialog.SetCaption(base.Title);
                dialog.SetContent(StringTable.Get(-1196279859));
                dialog.SetStandardIcon(DialogIcon.Warning);
                dialog.Show(this);
                return;
            }

            CodabixProjectSettings codabixProjectSettings = ((useDefaultRadio.IsChecked == true) ? storedProjectSettings : currentProjectSettings);
            MessageDialog dialog2 = new MessageDialog();
            dialog2.SetCaption(base.Title);
            dialog2.SetStandardIcon(DialogIcon.Warning);
            dialog2.SetMainInstruction(StringTable.Get(-1196279936));
            dialog2.SetContent($"{StringTable.Get(-1196279898)}{StringTable.Get(-1196279941)}{StringTable.Get(-1196280026)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280073)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280161)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280151)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280153)}{StringTable.Get(-1196280185)}{StringTable.Get(-1196280072)}{StringTable.Get(-1196280140)}{StringTable.Get(-1196276374)}{StringTable.Get(-1196277218)}{text2}{StringTable.Get(-1196276374)}{StringTable.Get(-1196280251)}");
            dialog2.SetCommonButtons(DialogImage.Yes | DialogImage.No);
            dialog2.SetDefaultButton(DialogAnswer.No);
            dialog2.SetAllowDialogCancellation(true);
            dialog2.SetShowRadioButtons(true);
            dialog2.Show(this);
            if (dialog2.GetResultButton() != DialogAnswer.Yes)
            {
                return;
            }

            if (codabixProjectSettings.IsDangerous)
            {
                MessageDialog dialog3 = new MessageDialog();
                dialog3.SetCaption(base.Title);
                dialog3.SetStandardIcon(DialogIcon.ShieldWarningYellowBar);
                dialog3.SetMainInstruction(StringTable.Get(-1196280202));
                dialog3.SetContent(StringTable.Get(-1196280263));
                dialog3.SetCommonButtons(DialogImage.Cancel);
                dialog3.SetDefaultButton(DialogAnswer.Cancel);
                dialog3.SetShowRadioButtons(true);
                DangerLevel continueButton = dialog3.AddCustomButton(StringTable.Get(-1196279498), false);
                dialog3.Show(this);
                if (dialog3.GetResultCustomButton() != continueButton)
                {
                    return;
                }
            }

            CodabixBackupScanOptions codabixBackupScanOptions = CodabixBackupScanOptions.IncludeDatabase | CodabixBackupScanOptions.IncludeProjectSettings | CodabixBackupScanOptions.IncludeDuplicateFiles | CodabixBackupScanOptions.IncludeUserFiles | CodabixBackupScanOptions.IncludeLooseFiles;
            if (includeSecretsCheck.IsChecked == true)
            {
                codabixBackupScanOptions |= CodabixBackupScanOptions.IncludeStubs;
            }
            else if (includeSecretsCheck.IsChecked == false)
            {
                codabixBackupScanOptions &= ~CodabixBackupScanOptions.IncludeStubs;
            }

            if (creationScanOptions.HasValue)
            {
                codabixBackupScanOptions &= creationScanOptions.Value;
            }

            (byte[] DataBuffer, byte[] IndexBuffer)? tuple;
            if (!restoreKeysCheck.IsEnabled || (restoreKeysCheck.IsChecked == true))
            {
                tuple = null;
            }
            else
            {
                tuple = keyBuffers;
            }

            BackupOptionsWindow.StartBackup(this, mainWindow, text, false, true, text2, codabixProjectSettings, codabixBackupScanOptions, tuple);
        }
    }
}
