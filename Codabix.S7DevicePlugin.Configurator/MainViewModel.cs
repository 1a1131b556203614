/*
 * Backs the configurator's main window. It holds the channel being edited, the enum lists the view
 * binds to, and the commands for new, open, save and project import. Every command that replaces
 * the channel first goes through ExitSaveCurrentChannel, which asks whether to save, discard or
 * cancel, and closing the window uses the same gate through CanClose. Setting CurrentChannel
 * raises change notifications and then rebuilds WindowTitle from the channel title. Dialogs are
 * owned by OwnerWindow, which the window sets when this becomes its data context, so it must be
 * set before any command runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using Microsoft.Win32;

using IPS7Lnk.Advanced;

using Lorvirix;
using Lorvirix.ComponentModel;

using Codabix.S7DevicePlugin;

using WinForms = System.Windows.Forms;

using Codabix.IO;

namespace Ui {
    internal sealed class MainViewModel: ViewModel {
        private EnumBindingList<ChannelType> channelTypes;
        private Channel currentChannel;
        private EnumBindingList<DateTimeInterpretation> dateTimeInterpretations;
        private EnumBindingList<DeviceType> deviceTypes;
        /// <summary>
        /// Dispatcher of the thread that constructed the view model; the import worker thread posts
        /// its results through it because the task dialog belongs to that thread.
        /// </summary>
        private Dispatcher dispatcher;
        private ICommand importProjectCommand;
        private ICommand newFileCommand;
        private ICommand openSettingsCommand;
        private ICommand saveSettingsCommand;
        private string status;
        private string windowTitle;
        private EnumBindingList<VariableType> variableTypes;

        public MainViewModel() {
            deviceTypes = new EnumBindingList<DeviceType>();
            channelTypes = new EnumBindingList<ChannelType>();
            dateTimeInterpretations = new EnumBindingList<DateTimeInterpretation>();
            variableTypes = new EnumBindingList<VariableType>();

            newFileCommand = new RelayCommand(ExecuteNewFile);
            openSettingsCommand = new RelayCommand(ExecuteOpenSettings);
            saveSettingsCommand = new RelayCommand(ExecuteSaveSettingsCommand);

            importProjectCommand = new RelayCommand(ExecuteImportProject);

            // Status starts at the default window title; the field is set directly, so no change
            // notification is raised during construction.
            status = Global.DefaultWindowTitle;
            dispatcher = Dispatcher.CurrentDispatcher;

            // Called once here so WindowTitle holds the plain Global.WindowTitle even while no
            // channel is loaded.
            OnCurrentChannelChanged();
        }

        public EnumBindingList<ChannelType> ChannelTypes => channelTypes;

        public Channel CurrentChannel {
            get => currentChannel;
            set {
                // Notifications and the title update happen only when a different channel is
                // assigned; assigning the current one again does nothing.
                if (currentChannel != value) {
                    RaisePropertyChanging(nameof(CurrentChannel));

                    currentChannel = value;

                    RaisePropertyChanged(nameof(CurrentChannel));

                    // Runs after PropertyChanged, so WindowTitle follows the new channel's title.
                    OnCurrentChannelChanged();
                }
            }
        }

        public EnumBindingList<DateTimeInterpretation> DateTimeInterpretations => dateTimeInterpretations;
        public EnumBindingList<DeviceType> DeviceTypes => deviceTypes;

        public ICommand ImportProjectCommand => importProjectCommand;

        public ICommand NewFileCommand => newFileCommand;

        public ICommand OpenSettingsCommand => openSettingsCommand;

        public Window OwnerWindow { get; set; }

        public ICommand SaveSettingsCommand => saveSettingsCommand;

        public string Status {
            get => status;
            set {
                if (status != value) {
                    RaisePropertyChanging(nameof(Status));
                    status = value;
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }

        public string WindowTitle {
            get => windowTitle;
            set {
                if (windowTitle != value) {
                    RaisePropertyChanging(nameof(WindowTitle));
                    windowTitle = value;
                    RaisePropertyChanged(nameof(WindowTitle));
                }
            }
        }

        public EnumBindingList<VariableType> VariableTypes => variableTypes;

        /// <summary>
        /// For a channel titled "Plant A" the result is "Plant A", then Global.GroupSeparator, then
        /// Global.WindowTitle; with no channel it is Global.WindowTitle alone.
        /// </summary>
        private void OnCurrentChannelChanged() {
            var group = Global.WindowTitle;

            if (CurrentChannel is not null) {
                group = $"{CurrentChannel.Title}{Global.GroupSeparator}{group}";
            }

            WindowTitle = group;
        }

        /// <summary>
        /// The window cancels closing when this returns false, that is when the user cancels the
        /// save prompt, cancels the save dialog, or the save fails.
        /// </summary>
        public bool CanClose() {
            return ExitSaveCurrentChannel();
        }

        public Channel CreateChannel() {
            return new Channel(Global.LongNames.Channel);
        }

        /// <summary>
        /// Builds a channel from an imported device in three steps: Simatic-specific settings
        /// first, then the IP end point, then one variable per addressed object and value.
        /// </summary>
        public Channel CreateChannelFromDevice(IPlcDevice device) {
            Guard.DenyNull(device, nameof(device));

            var channel = CreateChannel();

            var simaticDevice = device as SimaticDevice;

            if (simaticDevice is not null) {
                channel.ChannelType = (ChannelType)simaticDevice.ChannelType;
                channel.DeviceType = simaticDevice.Type.ToDeviceType();
                // The PDU flag is true only when the SolvePduIssue bit is present in Options.
                channel.SolveSiemensPduBug = (simaticDevice.Options & SimaticDeviceOptions.SolvePduIssue) == SimaticDeviceOptions.SolvePduIssue;

                // S7400 devices are overridden after the mapping and configured as S7300 channels.
                if (simaticDevice.Type == SimaticDeviceType.S7400) {
                    channel.DeviceType = DeviceType.S7300;
                }
            }

            // Address, rack and slot are copied only for IP end points; any other end point leaves
            // the channel's defaults in place.
            if (device.EndPoint is IPDeviceEndPoint endPoint) {
                channel.Address = endPoint.Address.ToString();
                channel.Rack = endPoint.Rack;
                channel.Slot = endPoint.Slot;
            }

            // Objects are added in name order, skipping any whose type has no address.
            foreach (var plcObject in device.Objects.Where(x => x.Type.Address is not null).OrderBy(x => x.Name)) {
                var type = plcObject.Type;

                if (type.Address is not null) {
                    channel.AddOrGetVariableFor(type);
                }
            }

            // Values are grouped by address operand and added in address order within each group,
            // so variables of one operand stay together; groups follow the order in which each
            // operand first occurs.
            foreach (var group in device.Values.Where(x => x.Type.Address is not null).GroupBy(x => x.Type.Address.Operand)) {
                foreach (var value in group.OrderBy(x => x.Type.Address)) {
                    var type = value.Type;

                    if (type.Address is not null) {
                        channel.AddOrGetVariableFor(type);
                    }
                }
            }

            return channel;
        }

        /// <summary>
        /// Imports a device from an S7 project file. The flow is: save prompt, file dialog, a
        /// progress task dialog whose Created handler starts a worker thread, then navigation to a
        /// result page with one button per detected device; the clicked device button becomes the
        /// new channel.
        /// </summary>
        public void ExecuteImportProject() {
            if (!ExitSaveCurrentChannel()) {
                return;
            }

            using var f = new WinForms.OpenFileDialog() {
                Title = Global.ProgressBarTitles.ImportProject,
                Filter = $"S7 Project Files ({Global.FileExtensions.S7Project},{Global.FileExtensions.S7ProjectIpsProj},{Global.FileExtensions.S7ProjectXml})|*{Global.FileExtensions.S7Project};*{Global.FileExtensions.S7ProjectIpsProj};*{Global.FileExtensions.S7ProjectIpsProj};*{Global.FileExtensions.S7ProjectXml}|Alle Dateien (*.*)|*.*",
            };

            if (f.ShowDialog() == WinForms.DialogResult.OK) {
                var file = f.FileName;

                IPlcDevice? importedDevice = null;
                (string Title, S7PluginXSettings Settings)? rereadChannel = null;
                var hasDeviceTag = false;

                // The Close button is disabled so the progress page can't be dismissed through it
                // while the worker thread parses.
                var okButton = WinForms.TaskDialogButton.Close;
                okButton.Enabled = false;

                var dialog = new WinForms.TaskDialogPage() {
                    Caption = Global.WindowTitle,
                    Heading = Global.ProgressBarTitles.ImportProject,
                    ProgressBar = new() {
                        State = WinForms.TaskDialogProgressBarState.Marquee
                    },
                    Buttons = {
                        okButton
                    },
                };

                // Parsing starts only once the dialog exists, so the later Navigate call has a
                // live dialog to act on.
                dialog.Created += delegate (object? o, EventArgs ea) {
                    var t = new Thread(delegate () {
                        Exception? exception = null;

                        List<(string Title, S7PluginXSettings Settings)>? rereadChannels = null;

                        try {
                            // Blocking on Result happens on this dedicated thread, so the UI
                            // thread keeps running the progress dialog.
                            var project = IPS7LnkComm.ParseProjectFileAsync(file).Result;

                            // Devices are ordered by name; settings that aren't S7PluginXSettings
                            // are replaced by a new default instance.
                            rereadChannels =
                                (from ch in Global.RereadChannels(project)
                                 orderby ch.Device.Name
                                 select (ch.Device.Name, (ch.Settings as Codabix.S7DevicePlugin.S7PluginXSettings) ?? new S7PluginXSettings())).ToList();
                        }
                        catch (Exception e) {
                            // Exceptions are captured rather than left unhandled, since an
                            // unhandled exception on this thread would end the process; the
                            // message is shown on the error page instead.
                            exception = e;
                        }

                        // Marshals back to the UI thread that owns the dialog, where the result
                        // page replaces the progress page through Navigate.
                        dispatcher.BeginInvoke(new Action(delegate () {
                            var page = new WinForms.TaskDialogPage() {
                                Caption = Global.WindowTitle,
                            };

                            if (exception is not null) {
                                page.Heading = Strings.ErrorImportingProject;
                                page.Text = exception.Message;
                                page.Icon = WinForms.TaskDialogIcon.Error;
                                page.Buttons.Add(WinForms.TaskDialogButton.Close);
                            }
                            else if (rereadChannels is not null && rereadChannels.Count > 0) {
                                page.Heading =
                                    rereadChannels.Count == 1
                                    ? Strings.OneDeviceDetected
                                    : $"{rereadChannels.Count} {Strings.DevicesDetected}";

                                foreach (var rc in rereadChannels) {
                                    // Each button carries its (Title, Settings) tuple as Tag,
                                    // which is read back after the dialog closes.
                                    page.Buttons.Add(new WinForms.TaskDialogButton(rc.Title) {
                                        Tag = rc,
                                    });
                                }

                                page.Buttons.Add(WinForms.TaskDialogButton.Cancel);

                                // Set only on this branch, so a button from the error or empty
                                // page never counts as a device choice; it is written on the UI
                                // thread and read there after ShowDialog returns.
                                hasDeviceTag = true;
                            }
                            else {
                                page.Text = Strings.NoInteroperableDeviceFoundInProject;
                                page.Buttons.Add(WinForms.TaskDialogButton.Close);
                            }

                            dialog.Navigate(page);
                        }));
                    });

                    t.Start();
                };

                // Blocks until the dialog closes and returns the button the user clicked.
                var button = WinForms.TaskDialog.ShowDialog(new WindowInteropHelper(OwnerWindow).Handle, dialog);

                if (importedDevice is null && rereadChannel is null) {
                    if (hasDeviceTag && button.Tag is IPlcDevice taggedDevice) {
                        importedDevice = taggedDevice;
                    }
                    else if (hasDeviceTag && button.Tag is ValueTuple<string, S7PluginXSettings> taggedChannel) {
                        rereadChannel = taggedChannel;
                    }
                    else {
                        // Close, Cancel, or any button without a device tag leaves the current
                        // channel as it is.
                        return;
                    }
                }

                if (importedDevice is not null) {
                    var newChannel = CreateChannelFromDevice(importedDevice);
                    newChannel.Title = importedDevice.Name;
                    CurrentChannel = newChannel;
                }
                else {
                    // Value is non-null here because every other case either took the branch above
                    // or returned earlier.
                    var newChannel = new Channel(rereadChannel.Value.Settings);
                    // Title is set before CurrentChannel is assigned, so the rebuilt window title
                    // includes the device name.
                    newChannel.Title = rereadChannel.Value.Title;
                    CurrentChannel = newChannel;
                }
            }
        }

        public void ExecuteNewFile() {
            if (!ExitSaveCurrentChannel()) {
                return;
            }

            CurrentChannel = new Channel();
        }

        public void ExecuteOpenSettings() {
            if (!ExitSaveCurrentChannel()) {
                return;
            }

            var loadedSettings = default(S7PluginXSettings);
            using var f = new WinForms.OpenFileDialog() {
                Title = Global.FileDialogLoadTitle,
                DefaultExt = $".{Global.FileExtensions.Channel}",
                Filter = $"{Global.LongNames.Channel} (.{Global.FileExtensions.Channel})|*.{Global.FileExtensions.Channel}|{Strings.AllFiles} (*.*)|*.*",
            };

            if (f.ShowDialog() == WinForms.DialogResult.OK) {
                try {
                    {
                        // Opened for reading while others may still read or delete the file; the
                        // inner block closes the stream before the channel is built.
                        using var stream = File.Open(f.FileName, FileMode.Open, FileAccess.Read, FileShare.Read | CodabixFileShares.Delete);

                        var settings = S7PluginXSettings.Load(stream);

                        loadedSettings = settings;
                    }

                    // Storing FilePath lets SaveChannel write back to this file without asking for
                    // a path.
                    CurrentChannel = new Channel(loadedSettings!) {
                        FilePath = f.FileName,
                    };
                }
                catch (Exception e) when (e.CanCatch()) {
                    // On a load error CurrentChannel is not reassigned and the error message is
                    // shown.
                    WinForms.TaskDialog.ShowDialog(new WindowInteropHelper(OwnerWindow).Handle, new WinForms.TaskDialogPage() {
                        Caption = Global.WindowTitle,
                        Heading = Strings.ErrorOpeningFile,
                        Text = e.Message,
                        Icon = WinForms.TaskDialogIcon.Error,
                    });
                }
            }
        }

        /// <summary>
        /// Returns true when there is no channel or the write succeeded, and false when the user
        /// cancels the save dialog or writing fails; ExitSaveCurrentChannel relies on this to
        /// decide whether to go on.
        /// </summary>
        public bool SaveChannel() {
            if (CurrentChannel is not null) {
                if (CurrentChannel.FilePath is null) {
                    using var f = new WinForms.SaveFileDialog() {
                        Title = Global.FileDialogSaveTitle,
                        DefaultExt = $".{Global.FileExtensions.Channel}",
                        Filter = $"{Global.LongNames.Channel} (.{Global.FileExtensions.Channel})|*.{Global.FileExtensions.Channel}|{Strings.AllFiles} (*.*)|*.*",
                    };

                    if (f.ShowDialog() != WinForms.DialogResult.OK) {
                        return false;
                    }

                    // The path is stored before writing, so after a failed write the next save
                    // reuses it without asking.
                    CurrentChannel.FilePath = f.FileName;
                }

                try {
                    var settings = CurrentChannel.Settings;

                    {
                        // FileMode.Create truncates an existing file; the inner block closes the
                        // stream before success is reported.
                        using var stream = File.Open(CurrentChannel.FilePath!, FileMode.Create, FileAccess.ReadWrite, CodabixFileShares.Delete);

                        settings.Save(stream);
                    }

                    return true;
                }
                catch (Exception e) when (e.CanCatch()) {
                    WinForms.TaskDialog.ShowDialog(new WindowInteropHelper(OwnerWindow).Handle, new WinForms.TaskDialogPage() {
                        Caption = Global.WindowTitle,
                        Heading = Strings.ErrorSavingFile,
                        Text = e.Message,
                        Icon = WinForms.TaskDialogIcon.Error,
                    });

                    return false;
                }
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Gate used before replacing the channel or closing. With no channel it returns true at
        /// once; otherwise Save goes on only if SaveChannel succeeds, Discard goes on, and any
        /// other button returns false.
        /// </summary>
        private bool ExitSaveCurrentChannel() {
            if (CurrentChannel is not null) {
                var save = new WinForms.TaskDialogButton(Strings.Tdb_Save, enabled: true, allowCloseDialog: true);
                var discard = new WinForms.TaskDialogButton(Strings.Tdb_Discard, enabled: true, allowCloseDialog: true);

                var page = new WinForms.TaskDialogPage() {
                    Caption = Global.WindowTitle,
                    Heading = Strings.Tdh_SaveCurrent.FormatWith(CurrentChannel.Title),
                    Buttons = {
                        WinForms.TaskDialogButton.Cancel,
                        save,
                        discard,
                    },
                };

                var button = WinForms.TaskDialog.ShowDialog(new WindowInteropHelper(OwnerWindow).Handle, page);

                if (button == save) {
                    return SaveChannel();
                }

                return button == discard;
            }

            return true;
        }

        /// <summary>
        /// The save result is ignored here; SaveChannel already shows any error.
        /// </summary>
        private void ExecuteSaveSettingsCommand() {
            SaveChannel();
        }
    }
}
