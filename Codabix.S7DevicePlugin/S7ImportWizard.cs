/*
 * Shows a two-field form, an .s7l file upload and a "Delete old items" checkbox, and applies the
 * chosen file to the channel. ContinueWizardAsync reads the form values by position and decodes
 * the file content from base64. It loads the content with S7PluginXSettings.Load and, under a
 * write-configuration lock, passes the loaded channel to channel.OnBound. Any catchable failure is
 * rethrown as one ArgumentException whose message joins all nested exception messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Codabix.NodeConfiguration.ContextMenu;
using Lorvirix;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// Мастер импорта переменных для канала PLC
    /// </summary>
    internal sealed class S7ImportWizard : CodabixContextMenuWizardResult
    {
        /// <summary>
        /// ContinueWizardAsync reads values by position, so this order must stay: index 0 is the
        /// upload and index 1 is the checkbox. The list is static and is shared by every wizard
        /// instance.
        /// </summary>
        private static readonly IEnumerable<CodabixContextMenuWizardUIEntry> FormEntries = new List<CodabixContextMenuWizardUIEntry>()
        {
            new CodabixContextMenuWizardUIEntry
            {
                Title = "File",
                Control = new CodabixContextMenuWizardUIFileUploadControl(".s7l"),
            },
            new CodabixContextMenuWizardUIEntry
            {
                Title = "Delete old items",
                Control = new CodabixContextMenuWizardUICheckboxControl(false),
            },
        };

        private readonly ICodabixNodeService editService;
        private readonly S7DeviceChannel channel;

        public S7ImportWizard(ICodabixNodeService editService, S7DeviceChannel channel)
        {
            this.editService = editService;
            this.channel = channel;
        }

        public override string WizardTitle => "S7 Lnk Import";

        public override IEnumerable<CodabixContextMenuWizardUIEntry> UIEntries => FormEntries;


        public override async ValueTask<CodabixContextMenuResult> ContinueWizardAsync(IReadOnlyList<object> formValues)
        {
            // This cast runs outside the try, so an unexpected value here is not wrapped into the
            // ArgumentException.
            bool deleteOldItems = (bool) formValues[1];
            try
            {
                // The upload value arrives as an object array. Element 0 is a string that is
                // discarded, and element 1 is the file content as base64.
                object[] array = (object[]) (formValues[0]);
                _ = (string) array[0];
                byte[] byteArrayWithFileData = Convert.FromBase64String((string) array[1]);
                using var stream = new MemoryStream(byteArrayWithFileData);
                var resultFromFile = S7PluginXSettings.Load(stream);
                // The lock is held while OnBound replaces the channel configuration, and the
                // success result is returned before the lock is released.
                using (await editService.EnterLockAsync(CodabixNodeLockMode.WriteConfiguration))
                {
                    channel.OnBound(resultFromFile.Channel, deleteOldItems);
                    return new CodabixContextMenuVoidResult(true);
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                // Example: an outer message "A" with inner message "B" ends up as "Error on file
                // processingA, Inner exception: B".
                StringBuilder exceptionMessage = new StringBuilder(ex.Message);
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    exceptionMessage.Append(", Inner exception: ").Append(ex.Message);
                }
                throw new ArgumentException("Error on file processing" + exceptionMessage);
            }
        }
    }
}
