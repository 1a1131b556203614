/*
 * Declares a channel's configuration as Codabix entity properties, each read through GetValue
 * under its own property name, with attributes giving the editor default, description and display
 * order. The nested snapshot reads all seven properties once in its constructor and keeps them in
 * private fields. AklanNodeWriter holds one in _Settings, so it works with the values taken at
 * that moment rather than rereading the entity. The suppression attribute records that this
 * settings type needs no environment configuration tables.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Aklan;
using Codabix.AklanDevicePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;

[SuppressMessage("Usage", "CBX0007:Codabix channel settings type requires environment configuration tables.", Justification = "No environment configuration required.")]
internal sealed partial class AklanChannelSettings : CodabixDeviceChannelSettings
{
    /// <summary>
    /// The second argument to GetValue is the value this getter returns when none is stored.
    /// </summary>
    [CodabixEntity(DefaultValue = AklanServerType.AklanS, Description = "The type of server to communicate with.", Order = 10)]
    public AklanServerType ServerType => GetValue<AklanServerType>(nameof(ServerType), AklanServerType.Aklan);

    [CodabixEntity(DefaultValue = "", Description = "The custom type of server to communicate with.", Order = 20)]
    public String? CustomServerType => GetValue<String>(nameof(CustomServerType));

    [CodabixEntity(DefaultValue = "C:\\Ident\\AlrofenSample.ini", Description = "The full qualified path to the INI configuration file.", Order = 30)]
    public String? IniFile => GetValue<String>(nameof(IniFile));

    [CodabixEntity(DefaultValue = AklanTransmitFunction.SendMessage, Description = "The transmit function to use.", Order = 40)]
    public AklanTransmitFunction TransmitFunction => GetValue<AklanTransmitFunction>(nameof(TransmitFunction), AklanTransmitFunction.SendMessage);

    [CodabixEntity(DefaultValue = AklanTransmitQueueType.MemoryQueue, Description = "The type of the transmit queue to use.", Order = 50)]
    public AklanTransmitQueueType TransmitQueueType => GetValue<AklanTransmitQueueType>(nameof(TransmitQueueType), AklanTransmitQueueType.DirectoryQueue);

    [CodabixEntity(DefaultValue = "%CodabixProjectDir%\\plugins\\AklanDevicePlugin\\AKLAN Queue\\", Description = "The full qualified path to the queue directory.", Order = 60)]
    public String? QueuePath => GetValue<String>(nameof(QueuePath));

    /// <summary>
    /// Counted in seconds, per the description; AklanSComHost's own _SendTimeout also starts at 20.
    /// </summary>
    [CodabixEntity(DefaultValue = 20, Description = "The timeout in seconds to use for communication operations.", Order = 100)]
    public Int32 SendTimeout => GetValue<Int32>(nameof(SendTimeout));

    #region Helper Types

    public sealed partial class AklanChannelSettingsSnapshot
    {
        #region Members

        private String? _IniFile;
        private String? _QueuePath;
        private String? _CustomServerType;
        private Int32 _SendTimeout;
        private AklanServerType _ServerType;
        private AklanTransmitFunction _TransmitFunction;
        private AklanTransmitQueueType _TransmitQueueType;

        #endregion

        #region Constructors

        /// <summary>
        /// Each property is read once and handed to its setter, so the snapshot does not follow
        /// later changes to the entity.
        /// </summary>
        internal AklanChannelSettingsSnapshot(AklanChannelSettings settings)
        {
            this.SetIniFileConfiguration(settings.IniFile);
            this.SetQueuePathConfiguration(settings.QueuePath);

            this.SetSendTimeoutConfiguration(settings.SendTimeout);

            this.SetServerTypeConfiguration(settings.ServerType);
            this.SetCustomServerTypeConfiguration(settings.CustomServerType);

            this.SetTransmitFunctionConfiguration(settings.TransmitFunction);
            this.SetTransmitQueueTypeConfiguration(settings.TransmitQueueType);
        }

        #endregion
    }

    #endregion
}
