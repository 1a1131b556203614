/*
 * Dialog that edits one CodabixFileAccessPermission. The constructor copies an existing
 * permission, or null, into the path, access, credential and network drive controls, and the OK
 * handler validates the input and builds a new permission. Both combo boxes hold the same three
 * static string items, which SetAccess and GetAccess map to and from CodabixFileAccess values. The
 * result field starts as the permission passed in and is replaced only after OK succeeds, so a
 * dismissed dialog returns the original.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using Codabix;
using Codabix.Security;
using System.Windows;
using System.Windows.Controls;
using Lorvirix;

namespace BackupDialogs;

/// <summary>
/// Interaction logic for PermissionEditWindow.xaml
/// </summary>
sealed partial class PermissionEditWindow : Window
{
    /// <inheritdoc />
    public PermissionEditWindow(Window owner, CodabixFileAccessPermission? permission)
    {
        Owner = owner;

        InitializeComponent();
        this.result = permission;
        // One folder browser is created here and reused by every Browse click.
        var dialog = new System.Windows.Forms.FolderBrowserDialog();
        dialog.ShowNewFolderButton = true;
        dialog.UseDescriptionForTitle = true;
        this.folderBrowserDialog = dialog;
        this.ReadAccessComboBox.Items.Add(NoAccessItem);
        this.ReadAccessComboBox.Items.Add(ReadOnlyItem);
        this.ReadAccessComboBox.Items.Add(WriteItem);
        this.WriteAccessComboBox.Items.Add(NoAccessItem);
        this.WriteAccessComboBox.Items.Add(ReadOnlyItem);
        this.WriteAccessComboBox.Items.Add(WriteItem);

        this.PathTextBox.Text = permission?.Path ?? string.Empty;

        this.SetAccess(this.ReadAccessComboBox, permission?.ReadAccess);
        this.SetAccess(this.WriteAccessComboBox, permission?.WriteAccess);
        if (permission?.FileCredential is not null)
        {
            this.CredentialsCheckBox.IsChecked = true;
            this.UserNameTextBox.Text = permission.FileCredential.UserName;
            this.PasswordInput.Password = permission.FileCredential.Password;
            this.DomainTextBox.Text = permission.FileCredential.Domain;
        }
        else
        {
            // Without stored credentials, the domain box gets a default text from the string
            // table.
            this.DomainTextBox.Text = StringTable.GetString(-1196264225);
        }

        // A drive of empty length still ticks the checkbox, but the text box is filled only for a
        // non-empty drive.
        this.NetworkDriveCheckBox.IsChecked = permission?.NetworkConnectionDrive is not null;
        if (permission?.NetworkConnectionDrive is { Length: > 0 })
        {
            this.NetworkDriveTextBox.Text = permission?.NetworkConnectionDrive + StringTable.GetString(-1196266606);
        }

        this.PathTextBox.Focus();
    }

    #region 変数定義

    private static readonly Regex DriveLetterRegex = new Regex(StringTable.GetString(-1196266755));

    /// <summary>
    /// なし
    /// </summary>
    private static readonly String NoAccessItem = new String(StringTable.GetString(-1196266624).AsSpan());

    /// <summary>
    /// 読込み
    /// </summary>
    private static readonly String ReadOnlyItem = new String(StringTable.GetString(-1196266501).AsSpan());

    /// <summary>
    /// 書込み
    /// </summary>
    private static readonly String WriteItem = new String(StringTable.GetString(-1196266505).AsSpan());

    private readonly System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    private CodabixFileAccessPermission? result;
    #endregion

    /// <summary>
    /// 結果情報を取得します
    /// </summary>
    public CodabixFileAccessPermission? GetPermission()
    {
        return this.result;
    }

    private void CredentialsCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
        var isChecked = this.CredentialsCheckBox.IsChecked == true;
        this.DomainTextBox.IsEnabled = isChecked;
        this.PasswordInput.IsEnabled = isChecked;
        this.UserNameTextBox.IsEnabled = isChecked;
        this.DomainLabel.IsEnabled = isChecked;
        this.PasswordLabel.IsEnabled = isChecked;
        this.UserNameLabel.IsEnabled = isChecked;
    }

    private void NetworkDriveCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
        this.NetworkDriveTextBox.IsEnabled = this.NetworkDriveCheckBox.IsChecked == true;
    }

    private void SetAccess(ComboBox comboBox, CodabixFileAccess? access)
    {
        // Null, or any value other than ReadOnly or Write, selects the no-access item, so a
        // missing permission shows no access in both boxes.
        if (access == CodabixFileAccess.ReadOnly)
        {
            comboBox.SelectedItem = ReadOnlyItem;
        }
        else if (access == CodabixFileAccess.Write)
        {
            comboBox.SelectedItem = WriteItem;
        }
        else
        {
            comboBox.SelectedItem = NoAccessItem;
        }
    }

    private CodabixFileAccess? GetAccess(ComboBox comboBox)
    {
        // SelectedItem is typed object, so these comparisons match by reference against the static
        // item instances. The no-access item, or no selection at all, returns null, mirroring
        // SetAccess.
        if (comboBox.SelectedItem == ReadOnlyItem)
        {
            return CodabixFileAccess.ReadOnly;
        }
        else if (comboBox.SelectedItem == WriteItem)
        {
            return CodabixFileAccess.Write;
        }
        else
        {
            return null;
        }
    }

    #region イベント

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        // Seeding with the current text opens the browser at the typed path, and the text is
        // replaced only when the user confirms with OK.
        this.folderBrowserDialog.SelectedPath = this.PathTextBox.Text;
        if (this.folderBrowserDialog.ShowDialog(new WindowHandleWrapper(this)) == System.Windows.Forms.DialogResult.OK)
        {
            this.PathTextBox.Text = this.folderBrowserDialog.SelectedPath;
        }
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // ファイルパス確認
            string fullPath = Path.GetFullPath(this.PathTextBox.Text);
            // fullPath is used only for the network check. Path.GetFullPath still throws for
            // malformed text, which the catch below reports, and the permission stores the raw
            // text box value.
            if (this.NetworkDriveCheckBox.IsChecked == true)
            {
                this.ValidateNetworkPath(fullPath);
                if (!DriveLetterRegex.IsMatch(this.NetworkDriveTextBox.Text))
                {
                    throw new ArgumentException(StringTable.GetString(-1196266873));
                }
            }

            // 結果情報を設定
            var driveLetter = this.NetworkDriveTextBox.Text.Length == 0 ? String.Empty : this.NetworkDriveTextBox.Text.Substring(0, 1).ToUpperInvariant();
            System.Net.NetworkCredential? credential = this.CredentialsCheckBox.IsChecked == true
                ? new NetworkCredential(this.UserNameTextBox.Text, this.PasswordInput.Password, this.DomainTextBox.Text)
                : null;
            // Only the first character of the drive text is kept, upper-cased ("z:" gives "Z"). It
            // is passed only when the network drive box is checked, otherwise null.
            this.result = new CodabixFileAccessPermission(this.PathTextBox.Text, this.GetAccess(this.ReadAccessComboBox), this.GetAccess(this.WriteAccessComboBox), credential,
                this.NetworkDriveCheckBox.IsChecked == true ? driveLetter : null);
            this.DialogResult = true;
            this.Close();
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Exceptions that pass the CanCatch filter are shown here; the window stays open and
            // result keeps its earlier value.
            var dialog = new MessageDialog();
            dialog.SetTitle(this.Title);
            dialog.SetInstruction(StringTable.GetString(-1196266906));
            dialog.SetContent(ex.Message);
            dialog.SetIcon(DialogIcon.Error);
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// Throws InvalidOperationException unless the full path has at least five characters, starts
    /// with the string table's prefix, and has a backslash at index 3 or later that is not directly
    /// followed by another backslash.
    /// </summary>
    private void ValidateNetworkPath(string path)
    {
        bool isValid = true;

        // 先頭 5 文字確認
        if (path.Length < 5 || !path.StartsWith(StringTable.GetString(-1196266983), StringComparison.Ordinal))
        {
            isValid = false;
        }

        // 2 つめのスラッシュを探す
        try
        {
            if (isValid)
            {
                // A search starting at index 3 returns -1 or a value of at least 3, so index < 3
                // only means no backslash was found. The isValid test below then keeps path[index
                // + 1] from being read with -1.
                int index = path.IndexOf('\\', 3);
                if (index < 3)
                {
                    isValid = false;
                }

                // 2 つめのスラッシュ以降がスラッシュで始まる場合
                if (isValid && path[index + 1] == '\\')
                {
                    isValid = false;
                }
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // If the found backslash is the last character, path[index + 1] is out of range. That
            // exception, when CanCatch accepts it, lands here and marks the path invalid.
            isValid = false;
        }

        // 有効なネットワークドライブ パスではありません
        if (!isValid)
        {
            throw new InvalidOperationException(StringTable.GetString(-1196266992));
        }
    }
    #endregion
}
