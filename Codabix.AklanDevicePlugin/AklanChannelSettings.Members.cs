using System;
using Aklan;
using Codabix.AklanDevicePlugin;

internal sealed partial class AklanChannelSettings
{
    public sealed partial class AklanChannelSettingsSnapshot
    {
        private void SetIniFileConfiguration(String? value) => _IniFile = value;
        private void SetQueuePathConfiguration(String? value) => _QueuePath = value;
        private void SetSendTimeoutConfiguration(Int32 value) => _SendTimeout = value;
        private void SetServerTypeConfiguration(AklanServerType value) => _ServerType = value;
        private void SetCustomServerTypeConfiguration(String? value) => _CustomServerType = value;
        private void SetTransmitFunctionConfiguration(AklanTransmitFunction value) => _TransmitFunction = value;
        private void SetTransmitQueueTypeConfiguration(AklanTransmitQueueType value) => _TransmitQueueType = value;

        public String? GetIniFileConfiguration() => _IniFile;
        public Int32 GetSendTimeoutConfiguration() => _SendTimeout;
        public AklanTransmitFunction GetTransmitFunctionConfiguration() => _TransmitFunction;

        /// <summary>The server type the server is opened with (the custom type's name for a custom server).</summary>
        public String GetServerTypeConfiguration() => _ServerType switch
        {
            AklanServerType.AklanS => "AKLAN-S",
            AklanServerType.Custom => _CustomServerType ?? String.Empty,
            _ => "AKLAN",
        };
    }
}
