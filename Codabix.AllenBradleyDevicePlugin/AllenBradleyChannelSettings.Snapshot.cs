using System.Globalization;
using Codabix.AllenBradleyDevicePlugin;

internal sealed partial class AllenBradleyChannelSettings
{
    /// <summary>The settings as the worker uses them while it runs.</summary>
    public ChannelSettingsSnapshot CreateSnapshot() => new ChannelSettingsSnapshot(this);

    /// <summary>The timeout (ms) of a CIP operation: the operation timeout, 5000 when none is set.</summary>
    internal static int GetCipTimeout(int operationTimeout) => operationTimeout > 0 ? operationTimeout : 5000;

    public sealed partial class ChannelSettingsSnapshot
    {
        public string Address => address;

        public DeviceChannelDeviceType DeviceType => deviceType;

        public string CipPath => cipPath;

        public int OperationTimeout => operationTimeout;

        public bool CheckConnection => checkConnection;
    }
}

internal static class InvariantStringExtensions
{
    public static string ToInvariantString(this int value) => value.ToString(CultureInfo.InvariantCulture);
}
