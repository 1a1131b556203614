/*
 * Shows and edits a file-access security setting in a modal WPF window, then returns the edited
 * result as a new CodabixAccessSecurity. The constructor copies the incoming setting into an
 * AccessViewModel and two checkboxes. UpdateControls enables the permission list and its buttons
 * only for levels other than Denied and FullAccess. The Add, Edit and Remove handlers change the
 * observable Permissions collection or the Permission of one item. The caller shows the window
 * and, when it closes with DialogResult true, calls BuildSecurity to read the level, permissions
 * and checkbox states back.
 */
using Codabix.Security;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BackupDialogs
{
    internal sealed partial class AccessSecurityWindow
    {
        private readonly AccessViewModel viewModel;
        public AccessSecurityWindow(Window owner, CodabixAccessSecurity security)
        {
            this.Owner = owner;
            // The view model is built and assigned before InitializeComponent, so the XAML
            // bindings find their DataContext as soon as the controls are created.
            viewModel = new AccessViewModel { Permissions = new ObservableCollection<PermissionItem>(security.FileAccessPermissions.Select(permission => new PermissionItem(permission))) };
            // The item is taken from Levels rather than created anew because AccessLevelItem keeps
            // reference equality, and a new instance would match no entry in the combo box. If
            // FileAccessLevel is none of the five listed levels, First throws
            // InvalidOperationException.
            viewModel.Level = viewModel.Levels.Where(item => item.Level == security.FileAccessLevel).First();
            this.DataContext = viewModel;
            this.InitializeComponent();
            AllowOutboundCheckBox.IsChecked = security.AllowOutboundConnections;
            AllowContextCheckBox.IsChecked = security.AllowContextSensitiveResourceAccess;
            // Selection events raised while InitializeComponent runs are skipped by the
            // IsInitialized guards, so the enabled states are set once here after loading.
            UpdateControls();
        }

        public CodabixAccessSecurity BuildSecurity()
        {
            // An indeterminate checkbox (IsChecked null) counts as false. The Select is lazy, so
            // the permission list is read in the order shown when the constructor enumerates it.
            return new CodabixAccessSecurity(viewModel.Level.Level, viewModel.Permissions.Select(item => item.Permission), AllowOutboundCheckBox.IsChecked ?? false, AllowContextCheckBox.IsChecked ?? false);
        }

        private void PermissionsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This guard ignores SelectionChanged events raised while the XAML is still loading,
            // when the buttons that UpdateControls touches may not exist yet.
            if (this.IsInitialized)
            {
                UpdateControls();
            }
        }
        
        private void LevelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsInitialized)
            {
                UpdateControls();
            }
        }
        
        private void UpdateControls()
        {
            // This relies on the combo box holding an AccessLevelItem. With no selection, the cast
            // yields null and reading Level throws.
            var level = (LevelComboBox.SelectedItem as AccessLevelItem).Level;
            switch (level)
            {
                // Denied and FullAccess make per-path permissions irrelevant, so the list and all
                // three buttons are disabled. The stored permissions are kept, and BuildSecurity
                // still passes them on.
                case Codabix.Security.CodabixFileAccessLevel.Denied:
                case Codabix.Security.CodabixFileAccessLevel.FullAccess:
                    {
                        PermissionsListView.IsEnabled = false;
                        AddButton.IsEnabled = false;
                        EditButton.IsEnabled = false;
                        RemoveButton.IsEnabled = false;
                        break;
                    }
                default:
                    {
                        PermissionsListView.IsEnabled = true;
                        AddButton.IsEnabled = true;
                        // Edit and Remove need a target row, so they follow the list selection,
                        // while Add stays enabled for any other level.
                        var hasSelection = PermissionsListView.SelectedItem != null;
                        EditButton.IsEnabled = hasSelection;
                        RemoveButton.IsEnabled = hasSelection;
                        break;
                    }
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var editWindow = new PermissionEditWindow(this, null);
            editWindow.ShowDialog();
            // DialogResult is nullable, and closing the editor any other way leaves it false or
            // null, so only an explicit true adds an entry.
            if (editWindow.DialogResult == true)
            {
                var item = new PermissionItem(editWindow.GetPermission());
                viewModel.Permissions.Add(item);
                // Selecting the new row raises SelectionChanged, which enables Edit and Remove for
                // it.
                PermissionsListView.SelectedItem = item;
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var item = PermissionsListView.SelectedItem as PermissionItem;
            if (item != null)
            {
                var editWindow = new PermissionEditWindow(this, item.Permission);
                editWindow.ShowDialog();
                if (editWindow.DialogResult == true)
                {
                    // The item is updated in place rather than replaced, so it keeps its position
                    // and selection. The Permission setter raises change notifications so the row
                    // re-reads its columns.
                    item.Permission = editWindow.GetPermission();
                }
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var item = PermissionsListView.SelectedItem as PermissionItem;
            if (item != null)
            {
                var dialog = new MessageDialog();
                dialog.SetTitle(this.Title);
                dialog.SetMessage("Remove permission for");
                dialog.SetDetails("\"" + item.Permission.Path + "\"");
                dialog.SetIcon(DialogIcon.Question);
                dialog.SetButtons(DialogImage.YesConfirmNo);
                dialog.SetIsModal(true);
                dialog.SetOwner(this);
                // The entry is removed only when the answer is Yes. Any other answer leaves the
                // collection unchanged.
                if (dialog.ShowAndWait() == DialogAnswer.Yes)
                {
                    viewModel.Permissions.Remove(item);
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window shown with ShowDialog, and the caller
            // reads true from it. Setting it on a window not shown modally throws
            // InvalidOperationException.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Wraps one CodabixFileAccessLevel for the level combo box. Its ToString supplies the
        /// display text, and it does not override Equals, so matching an item depends on using the
        /// same instance.
        /// </summary>
        private sealed class AccessLevelItem
        {
            public AccessLevelItem(CodabixFileAccessLevel level)
            {
                this.level = level;
            }

            public CodabixFileAccessLevel Level
            {
                get
                {
                    return level;
                }
            }

            public override string ToString()
            {
                switch (this.level)
                {
                    case CodabixFileAccessLevel.FullAccess:
                        {
                            return "Full access";
                        }
                    case CodabixFileAccessLevel.ReadAccess:
                        {
                            return "Read access";
                        }
                    case CodabixFileAccessLevel.ReadWriteAccess:
                        {
                            return "Read & write access";
                        }
                    case CodabixFileAccessLevel.WriteAccess:
                        {
                            return "Write access";
                        }
                    case CodabixFileAccessLevel.Denied:
                        {
                            return "Denied access";
                        }
                    default:
                        {
                            // A level without a text of its own shows its enum member name.
                            return this.level.ToString();
                        }
                }
            }

            private readonly CodabixFileAccessLevel level;
        }

        /// <summary>
        /// Holds the state the window binds to. Levels is fixed at five items, from Denied to
        /// FullAccess, and Level must be one of those instances.
        /// </summary>
        private sealed class AccessViewModel
        {
            public AccessViewModel()
            {
                // The list order is the order the levels appear in the combo box.
                this.levels = new List<AccessLevelItem>
                {
                    new AccessLevelItem(Codabix.Security.CodabixFileAccessLevel.Denied)
                    , new AccessLevelItem(Codabix.Security.CodabixFileAccessLevel.ReadAccess)
                    , new AccessLevelItem(Codabix.Security.CodabixFileAccessLevel.WriteAccess)
                    , new AccessLevelItem(Codabix.Security.CodabixFileAccessLevel.ReadWriteAccess)
                    , new AccessLevelItem(Codabix.Security.CodabixFileAccessLevel.FullAccess)
                };
            }

            public ObservableCollection<PermissionItem> Permissions
            {
                get
                {
                    return permissions;
                }
                set
                {
                    this.permissions = value;
                }
            }

            public AccessLevelItem Level
            {
                get
                {
                    return level;
                }
                set
                {
                    this.level = value;
                }
            }

            public List<AccessLevelItem> Levels
            {
                get
                {
                    return this.levels;
                }
            }

            private ObservableCollection<PermissionItem> permissions;

            private AccessLevelItem level;

            private readonly List<AccessLevelItem> levels;
        }

        private sealed partial class PermissionItem : INotifyPropertyChanged
        {
            public PermissionItem(CodabixFileAccessPermission permission)
            {
                this.permission = permission;
            }

            /// <summary>
            /// Subscribing and unsubscribing are lock-free. The loop reads the current delegate,
            /// builds the combined one and swaps it in only if the field still holds what was read.
            /// If another thread changed the field between read and swap, CompareExchange returns
            /// the newer value and the loop retries with it.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                add
                {
                    var current = this.propertyChanged;
                    PropertyChangedEventHandler expected;
                    do
                    {
                        expected = current;
                        var combined = ((PropertyChangedEventHandler)(System.Delegate.Combine(expected, value)));
                        current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, combined, expected);
                    }
                    while ((current != expected));
                }
                remove
                {
                    var current = this.propertyChanged;
                    PropertyChangedEventHandler expected;
                    do
                    {
                        expected = current;
                        // Delegate.Remove returns null when the last handler is removed, which
                        // puts the field back to its no-subscriber state.
                        var reduced = ((PropertyChangedEventHandler)(System.Delegate.Remove(expected, value)));
                        current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, reduced, expected);
                    }
                    while ((current != expected));
                }
            }
            public CodabixFileAccessPermission Permission
            {
                get
                {
                    return permission;
                }
                set
                {
                    // Each notification names a bound property whose value comes from the new
                    // permission, telling the list row to re-read that column.
                    this.permission = value;
                    this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs("Path"));
                    this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReadAccess"));
                    this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs("WriteAccess"));
                    this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs("Drive"));
                    this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs("NetworkResource"));
                }
            }
            /// <summary>
            /// The display properties compute their values from Permission on every read and keep
            /// no cache, so a new Permission shows up as soon as a notification is raised.
            /// </summary>
            public string Path
            {
                get
                {
                    return this.Permission.Path;
                }
            }

            public string ReadAccess
            {
                get
                {
                    return FormatValue(this.Permission.ReadAccess);
                }
            }

            public string WriteAccess
            {
                get
                {
                    return FormatValue(this.Permission.WriteAccess);
                }
            }

            public string Credential
            {
                get
                {
                    return FormatValue(this.Permission.FileCredential);
                }
            }

            public string NetworkResource
            {
                get
                {
                    return FormatValue(this.Permission.NetworkConnectionDrive);
                }
            }

            private CodabixFileAccessPermission permission;

            /// <summary>
            /// The field is null while no one subscribes, which is why the setter invokes it with
            /// ?..
            /// </summary>
            private PropertyChangedEventHandler propertyChanged;
        }
    }
}
