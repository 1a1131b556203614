/*
 * Declares the user-editable connection settings of a web service client channel. Each property
 * reads its stored value by key and falls back to the given default when none is stored. The
 * string getters fall back to null instead of the declared empty default, so callers such as
 * Browse check with IsNullOrEmpty.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;

namespace Codabix.WebServiceClientDevicePlugin
{
    /// <summary>
    /// Represents the settings for a web service client channel.
    /// </summary>
    internal sealed class WebServiceChannelSettings : CodabixDeviceChannelSettings
    {
        //Communication settings:
        
        [CodabixEntity(DisplayName = "Address", DefaultValue = "", Description = "The URL of the web service.", Order = 10)]
        public string Address => GetValue<string>(Constants.HI8, null);
        
        /// <summary>
        /// Selects SOAP or REST handling and defaults to SOAP.
        /// </summary>
        [CodabixEntity(DisplayName = "Mode", DefaultValue = ChannelMode.Soap, Description = "Whether the methods are SOAP operations or REST requests.", Order = 15)]
        public ChannelMode Mode => GetValue(Constants.HI37, ChannelMode.Soap);
        
        [CodabixEntity(DisplayName = "Namespace", DefaultValue = "", Description = "The XML namespace used in the SOAP bodies.", Order = 20)]
        public string Namespace => GetValue<string>(Constants.HI9, null);

        /// <summary>
        /// Defaults to false, in which case the parameter elements are not placed in the empty
        /// namespace.
        /// </summary>
        [CodabixEntity(DisplayName = "Define Elements in Empty Namespace", DefaultValue = false, Description = "Specifies whether to define method parameter elements in the empty namespace in the SOAP body.", Order = 25)]
        public bool DefineElementsInEmptyNamespace => GetValue(Constants.HI39, false);

        /// <summary>
        /// Browse compares this against Soap12 to pick the namespace used when choosing a binding's
        /// SOAP action; any other value is treated as SOAP 1.1.
        /// </summary>
        [CodabixEntity(DisplayName = "SOAP Version", DefaultValue = ChannelSoapVersion.Soap11, Description = "The SOAP version to be used.", Order = 30)]
        public ChannelSoapVersion SoapVersion => GetValue(Constants.HI35, ChannelSoapVersion.Soap11);

        [CodabixEntity(DisplayName = "HTTP Authorization", DefaultValue = "", Description = "The value of the HTTP Authorization header used for authentication.", Order = 35)]
        public string HttpAuthorization => GetValue<string>(Constants.HI36, null);

        /// <summary>
        /// When this is empty, Browse builds the WSDL address from Address.
        /// </summary>
        [CodabixEntity(DisplayName = "WSDL Address", DefaultValue = "", Description = "The address of the WSDL file (used for browsing), or empty to use the web service address with a '?wsdl' suffix.", Order = 40)]
        public string WsdlAddress => GetValue<string>(Constants.HI33, null);

        /// <summary>
        /// When true, Browse downloads the WSDL with the worker's client that ignores SSL errors
        /// instead of the default client.
        /// </summary>
        [CodabixEntity(DisplayName = "Ignore SSL/TLS Errors (for Testing)", DefaultValue = false, Description = "Specifies whether SSL/TLS errors should be ignored (for testing purposes).", Order = 50)]
        public bool IgnoreSslErrors => GetValue(Constants.HI34, false);
    }
}
