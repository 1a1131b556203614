using System.Collections.Generic;

using IPS7Lnk.Advanced;

using Codabix.S7DevicePlugin;

namespace Ui {
    /// <summary>The configurator's titles and file names, and the channels it makes of a PLC project's devices.</summary>
    internal static class Global {
        public const string WindowTitle = "CODABIX S7 Configurator";
        public const string DefaultWindowTitle = WindowTitle;
        public const string GroupSeparator = " - ";
        public const string FileDialogLoadTitle = "Open S7 Channel Settings";
        public const string FileDialogSaveTitle = "Save S7 Channel Settings";

        public static class LongNames {
            public const string Channel = "S7 Channel Settings";
        }

        public static class FileExtensions {
            // the settings file of a channel, as the S7 plugin's "Configure" wizard takes it and its "Download Settings" gives it
            public const string Channel = "s7l";
            public const string S7Project = ".s7p";
            public const string S7ProjectIpsProj = ".ipsproj";
            public const string S7ProjectXml = ".xml";
        }

        public static class ProgressBarTitles {
            public const string ImportProject = "Import PLC Project";
        }

        /// <summary>
        /// The channel settings of each device of a project: its end point, type and PDU fix, and a variable for each object and value
        /// with an address (as <see cref="MainViewModel.CreateChannelFromDevice"/> makes a channel of a device).
        /// </summary>
        public static IEnumerable<(IPlcDevice Device, S7PluginSettings Settings)> RereadChannels(PlcDeviceCollection devices) {
            foreach (var device in devices) {
                var channel = new Channel(device.Name);

                if (device is SimaticDevice simaticDevice) {
                    channel.ChannelType = (ChannelType)simaticDevice.ChannelType;
                    channel.DeviceType = simaticDevice.Type.ToDeviceType();
                    channel.SolveSiemensPduBug = (simaticDevice.Options & SimaticDeviceOptions.SolvePduIssue) == SimaticDeviceOptions.SolvePduIssue;

                    if (simaticDevice.Type == SimaticDeviceType.S7400) {
                        channel.DeviceType = DeviceType.S7300;
                    }
                }

                if (device.EndPoint is IPDeviceEndPoint endPoint) {
                    channel.Address = endPoint.Address;
                    channel.Rack = endPoint.Rack;
                    channel.Slot = endPoint.Slot;
                }

                foreach (var value in device.Objects) {
                    if (value.Type.Address is not null) channel.AddOrGetVariableFor(value.Type);
                }

                foreach (var value in device.Values) {
                    if (value.Type.Address is not null) channel.AddOrGetVariableFor(value.Type);
                }

                yield return (device, channel.Settings);
            }
        }
    }

    internal static class Strings {
        public const string AllFiles = "All Files";
        public const string ErrorImportingProject = "The project could not be imported.";
        public const string ErrorOpeningFile = "The file could not be opened.";
        public const string ErrorSavingFile = "The file could not be saved.";
        public const string OneDeviceDetected = "One device was found in the project. Choose it to make a channel of it:";
        public const string DevicesDetected = "devices were found in the project. Choose the one to make a channel of:";
        public const string NoInteroperableDeviceFoundInProject = "The project holds no device the S7 plugin can connect to.";
        public const string Tdb_Save = "&Save";
        public const string Tdb_Discard = "&Discard";
        public const string Tdh_SaveCurrent = "Save the changes to \"{0}\"?";

        public static string FormatWith(this string format, params object[] args) {
            return string.Format(format, args);
        }
    }
}
