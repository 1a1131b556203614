namespace Codabix.Extension.XmlPlugin {
    using Codabix.EntityModel;
    using Codabix.EntityModel.Modules;
    using Codabix.EntityModel.Modules.Extension;

    /// <summary>
    /// The extension entity of the plugin (its node under /Nodes/Extensions). The plugin's work is its context menu actions;
    /// the extension has no channels.
    /// </summary>
    [CodabixEntity(Name = "XML Extension")]
    [CodabixEntityIdentifier("{6B1D7C1E-3E1A-4B8F-9D0B-2F5C8A4E7D21}")]
    [CodabixExtension("XML Extension")]
    internal sealed class XmlExtension : CodabixExtension<XmlExtensionChannel> {
        [CodabixEntity(Name = "Channels", Exclude = true)]
        public override CodabixModuleChannelCollection<XmlExtensionChannel> Channels { get; } = new CodabixModuleChannelCollection<XmlExtensionChannel>();
    }

    internal sealed class XmlExtensionChannel : CodabixExtensionChannel {
    }
}
