using System.IO;
using System.Threading.Tasks;
using Codabix.NodeConfiguration.ContextMenu;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// The context menu action of a channel that downloads its settings and variables as an S7 settings file (.s7l), the
    /// file the "Configure" wizard and the S7 configurator read.
    /// </summary>
    internal sealed class SettingsDownloadAction : CodabixContextMenuAction
    {
        private readonly ICodabixNodeService editService;
        private readonly S7DeviceChannel channel;

        public SettingsDownloadAction(ICodabixNodeService editService, S7DeviceChannel channel)
            : base("Download Settings")
        {
            this.editService = editService;
            this.channel = channel;
        }

        public override async Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
        {
            var settings = new S7PluginXSettings();
            using (await this.editService.EnterLockAsync(CodabixNodeLockMode.Read))
            {
                this.channel.WriteSettings(settings.Channel);
            }

            using var stream = new MemoryStream();
            settings.Save(stream);
            return new CodabixContextMenuDownloadResult(stream.ToArray(), mimeType: "application/xml", fileName: this.channel.Name + ".s7l");
        }
    }
}
