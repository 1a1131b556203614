/*
 * First wizard step for importing an S7 project. It shows a hint and a file upload control, then
 * decodes the uploaded file from Base64 and opens it as a zip archive. An archive holding an
 * S7Project.s7ctl entry is loaded as an activation file, and any other archive as a PlcProject.
 * Either way, the resulting device list goes to a new ChannelConfigurationWizard, which is
 * returned as the next step. A failure the catch filter accepts becomes an ArgumentException
 * prefixed "Invalid activation file:".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Codabix;
using Codabix.Collections.Specialized;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.S7DevicePlugin;
using Codabix.Threading;
using IPS7Lnk.Advanced;
using Lorvirix;

#nullable enable

// ReSharper disable once CheckNamespace
internal sealed class PlcProjectImportWizard : CodabixContextMenuWizardResult
{
    // constructors

    public PlcProjectImportWizard(ICodabixNodeService node, S7DeviceChannel channel)
    {
        _node = node;
        _channel = channel;
    }



    // CodabixContextMenuWizardResult implementation

    public override string WizardTitle => "Import an S7 Project Activation File";
    public override IEnumerable<CodabixContextMenuWizardUIEntry> UIEntries => _uiEntries;
    public override async ValueTask<CodabixContextMenuResult> ContinueWizardAsync(IReadOnlyList<object?> values)
    {
        try
        {
            // The upload control's value arrives at index 1 as a pair: element 0 is the file type
            // and element 1 is the content as Base64 text.
            object[] activationFileData = (object[])values[1]!;
            string activationFileType = (string)activationFileData[0]!;
            byte[] activationFileContent = Convert.FromBase64String((string)activationFileData[1]!);

            using ZipArchive zipArchive = new ZipArchive(new MemoryStream(activationFileContent), ZipArchiveMode.Read);

            string projectName;
            IReadOnlyList<DeviceContextMenuAction.IDeviceSettingsSource> devices;

            var activationFile = zipArchive.GetEntry("S7Project.s7ctl");
            if (activationFile != null)
            {
                // Loading and building run through CodabixSimpleThreadPool and are awaited. The
                // two items of each resulting tuple go into one NamedSettings entry.
                var deviceSettings = await CodabixSimpleThreadPool.RunUserWorkItemAsync(() => S7ActivationFile.LoadFile(activationFile).BuildXDeviceSettings());
                projectName = "S7 Project";
                devices = deviceSettings
                    .Select(x => new DeviceContextMenuAction.NamedSettings(x.Item1, x.Item2))
                    .ToList();
            }
            else
            {
                // This branch reads the whole uploaded byte array, not a single zip entry. A
                // project without devices throws, and the catch turns that into "Invalid
                // activation file: No active S7 project found in file".
                var project = PlcProject.LoadArchive(activationFileContent);
                if (project.Devices.Count == 0)
                    throw new ArgumentException("No active S7 project found in file");

                projectName = project.Name;
                devices = project.Devices.SelectList(d => new DeviceContextMenuAction.DeviceSettingsProvider(d));
            }

            // The project name and device list are passed on so the next step can offer them for
            // selection.
            return new ChannelConfigurationWizard(_node, _channel, projectName, devices);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            StringBuilder errorMessage = new StringBuilder(ex.Message);
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                errorMessage.Append(" - ").Append(ex.Message);
            }

            throw new ArgumentException("Invalid activation file: " + errorMessage);
        }
    }



    // fields

    private static readonly IEnumerable<CodabixContextMenuWizardUIEntry> _uiEntries = new CodabixContextMenuWizardUIEntry[]
    {
        new()
        {
            Title = "<p>Uploading an S7 Project activation file (*.s7ctl, *.s7zip) can be done in a few minutes only.</p>",
            TitleIsHtml = true,
            Control = CodabixContextMenuWizardUILabelControl.Instance
        },
        new()
        {
            Title = "Please select the file to upload",
            Control = new CodabixContextMenuWizardUIFileUploadControl("Activation File")
        }
    };

    private readonly ICodabixNodeService _node;
    private readonly S7DeviceChannel _channel;
}
