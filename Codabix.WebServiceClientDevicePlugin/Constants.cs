namespace Codabix.WebServiceClientDevicePlugin
{
    /// <summary>
    /// The channel's setting keys, its method nodes' argument folders (the names the engine's node commands read) and its messages.
    /// </summary>
    internal static class Constants
    {
        public const string HI2 = "Starting";
        public const string HI3 = "The channel is not running.";
        public const string HI4 = "InputArguments";
        public const string HI5 = "OutputArguments";
        public const string HI6 = "The channel has neither a WSDL address nor an address.";
        public const string HI7 = "?wsdl";
        public const string HI8 = "Address";
        public const string HI9 = "Namespace";
        public const string HI16 = "Stopped";
        public const string HI33 = "WsdlAddress";
        public const string HI34 = "IgnoreSslErrors";
        public const string HI35 = "SoapVersion";
        public const string HI36 = "HttpAuthorization";
        public const string HI37 = "Mode";
        public const string HI39 = "DefineElementsInEmptyNamespace";
    }

    /// <summary>
    /// The names of the channel's child entities.
    /// </summary>
    internal static class HierarchyIdentifiers
    {
        public const string ChannelMethods = "Methods";
    }
}
