/*
 * Holds the key strings shared by the entity getters and setters, so that each setting is read and
 * written under one key.
 */
namespace Codabix.Mqtt.ClientDevicePlugin
{
    internal class Constants
    {
        public static string ConnectTimeoutKey = "ConnectTimeout";
        public static string KeepAlivePeriodKey = "KeepAlivePeriod";
        public static string ProtocolVersionKey = "ProtocolVersion";

        /// <summary>
        /// The keys from here down belong to the application entity; the three above belong to the
        /// transport entity.
        /// </summary>
        public static string ServerAddressKey = "ServerAddress";
        public static string ClientIdKey = "ClientId";
        public static string LoginTypeKey = "LoginType";
        public static string LoginNameKey = "LoginName";
        public static string LoginPasswordKey = "LoginPassword";
        public static string SubscriptionQoSKey = "SubscriptionQoS";
    }
}
