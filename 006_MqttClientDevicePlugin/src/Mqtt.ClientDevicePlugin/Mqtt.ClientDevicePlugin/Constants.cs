namespace Codabix.Mqtt.ClientDevicePlugin
{
    internal class Constants
    {
        public static string ConnectTimeoutKey = "kl";
        public static string KeepAlivePeriodKey = "km";
        public static string ProtocolVersionKey = "kn";

        public static string ServerAddressKey = "kp";
        public static string ClientIdKey = "kq";
        public static string LoginTypeKey = "kr";
        public static string LoginNameKey = "ks";
        public static string LoginPasswordKey = "kt";
        public static string SubscriptionQoSKey = "ku";
    }
}
