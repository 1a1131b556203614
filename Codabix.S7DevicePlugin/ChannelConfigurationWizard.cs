/*
 * Second wizard step for loading an S7 project into a device channel. The constructor lists the
 * given devices by name in a combobox, next to an "upload all" checkbox. ContinueWizardAsync maps
 * the chosen combobox index back into the same list and builds that device's legacy channel
 * settings. It then applies them to the channel while holding a write lock on the node, and
 * flattens any caught failure into a single ArgumentException message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Codabix.Collections.Specialized;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.S7DevicePlugin;
using IPS7Lnk.Advanced;
using System.Text;
using Lorvirix;

#nullable enable

// ReSharper disable once CheckNamespace
internal sealed class ChannelConfigurationWizard : CodabixContextMenuWizardResult
{
    // constructors

    public ChannelConfigurationWizard(ICodabixNodeService node, S7DeviceChannel channel, string projectName, IReadOnlyList<DeviceContextMenuAction.IDeviceSettingsSource> project)
    {
        _node = node;
        _channel = channel;
        _project = project;
        // Names are taken in list order, so combobox index i names _project[i], which
        // ContinueWizardAsync relies on when it indexes _project.
        IReadOnlyList<string> selectProjectEntryValues = project.SelectList(p => p.Name);

        // The values list passed to ContinueWizardAsync follows this order: 0 the label, 1 the
        // combobox, 2 the checkbox. Reordering these entries breaks the index reads there.
        _uiEntries = new CodabixContextMenuWizardUIEntry[]
        {
            new()
            {
                Title = "Please select the devices within the project " + projectName,
                Control = CodabixContextMenuWizardUILabelControl.Instance
            },
            new()
            {
                Title = "Devices",
                Control = new CodabixContextMenuWizardUIComboboxControl(selectProjectEntryValues, "Please select a device")
            },
            new()
            {
                Title = "Upload All Devices",
                Control = new CodabixContextMenuWizardUICheckboxControl(false)
            }
        };
    }



    // CodabixContextMenuWizardResult implementation

    public override string WizardTitle => "Upload an S7 Project";
    public override IEnumerable<CodabixContextMenuWizardUIEntry> UIEntries => _uiEntries;
    public override async ValueTask<CodabixContextMenuResult> ContinueWizardAsync(IReadOnlyList<object?> values)
    {
        bool uploadAll = (bool)values[2]!;

        int deviceIndex = Convert.ToInt32(values[1], System.Globalization.CultureInfo.InvariantCulture);
        // An index of -1 is treated as no selection; any other value indexes _project directly.
        if (deviceIndex == -1)
            throw new ArgumentException("Select a device");

        try
        {
            var selectedDevice = _project[deviceIndex];
            // Settings are built before the write lock is entered, so only the upload runs under
            // the lock, and the using declaration releases it when the try block exits.
            var settings = selectedDevice.CreateLegacyChannelSettings();

            using var node = await _node.EnterLockAsync(CodabixNodeLockMode.Write);
            _channel.UploadProjectChannel(settings, uploadAll);

            return new CodabixContextMenuVoidResult(true);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Joins the chain of messages with " - ", so an outer "A" wrapping an inner "B" yields
            // "A - B"; the original exception is not attached to the new one.
            StringBuilder errorMessage = new StringBuilder(ex.Message);
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                errorMessage.Append(" - ").Append(ex.Message);
            }

            throw new ArgumentException("Failed uploading S7 project with message: " + errorMessage);
        }
    }



    // fields

    private readonly ICodabixNodeService _node;
    private readonly S7DeviceChannel _channel;
    private readonly IReadOnlyList<DeviceContextMenuAction.IDeviceSettingsSource> _project;
    private readonly IEnumerable<CodabixContextMenuWizardUIEntry> _uiEntries;
}
