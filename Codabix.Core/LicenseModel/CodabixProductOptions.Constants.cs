namespace Codabix.LicenseModel;

public partial class CodabixProductOptions
{
    /// <summary>
    /// License option that holds the product section of a Codabix license: the product identifier
    /// (<see cref="ProductIdentifiersOption"/>) and the licensed volumes (<see cref="VolumesOption"/>).
    /// </summary>
    public const string DeviceIdentifiersOption = "device-identifiers";
    /// <summary>
    /// Key of the product identifier inside <see cref="DeviceIdentifiersOption"/>.
    /// </summary>
    public const string ProductIdentifiersOption = "product-identifier";
    /// <summary>
    /// Key of the licensed volumes (volume option to limit) inside <see cref="DeviceIdentifiersOption"/>.
    /// </summary>
    public const string VolumesOption = "volumes";
    /// <summary>
    /// Option key for limiting the number of groups.
    /// </summary>
    public const string GroupsOption = "group-limit";
    /// <summary>
    /// Option value of a limit that is not limited.
    /// </summary>
    public const string UnlimitedConstant = "unlimited";

    /// <summary>
    /// Option key for the OPC UA server.
    /// </summary>
    public const string OpcUaServerOption = "opc-ua-server";
    /// <summary>
    /// Option key for the IEC TC 57 (CIM) information model.
    /// </summary>
    public const string IecTc57Option = "iec-tc57";
    /// <summary>
    /// Option key for the OPC UA edge features.
    /// </summary>
    public const string OpcUaEdgeOption = "opc-ua-edge";
    /// <summary>
    /// Option key for OPC alarms and events.
    /// </summary>
    public const string AlarmsEventsOption = "alarms-events";
    /// <summary>
    /// Option key for the OPC DA client.
    /// </summary>
    public const string OpcDaClientOption = "opc-da-client";
    /// <summary>
    /// Option key for the OPC DA server.
    /// </summary>
    public const string OpcDaServerOption = "opc-da-server";
    /// <summary>
    /// Option key for the OPC certificate authority (certificate signer).
    /// </summary>
    public const string OpcCaCertificateSignerOption = "opc-ca-certificate-signer";
    /// <summary>
    /// Option key for the OPC IEC TC 57 client and server.
    /// </summary>
    public const string OpcIecTc57ClientServerOption = "opc-iec-tc57-client-server";
    /// <summary>
    /// Option key for the OPC UA client.
    /// </summary>
    public const string OpcUaClientOption = "opc-ua-client";
    /// <summary>
    /// Option key for historical data access.
    /// </summary>
    public const string HistoricalDataAccessOption = "historical-data-access";
    /// <summary>
    /// Option key for the historical data server.
    /// </summary>
    public const string HistoricalDataServerOption = "historical-data-server";
    /// <summary>
    /// Option key for the data access server.
    /// </summary>
    public const string DataAccessServerOption = "data-access-server";
    /// <summary>
    /// Option key for the data access client.
    /// </summary>
    public const string DataAccessClientOption = "data-access-client";
    /// <summary>
    /// Option key for the OPC DA factory.
    /// </summary>
    public const string OpcDaFactoryOptions = "opc-da-factory";
    /// <summary>
    /// Option key for the data hub.
    /// </summary>
    public const string DataHubOption = "data-hub";
    /// <summary>
    /// Option key for the time series storage.
    /// </summary>
    public const string TimeSeriesStorageOption = "time-series-storage";

    /// <summary>
    /// Product model of an instance without a product identifier in its license.
    /// </summary>
    public const string ProductModelNone = "None";
    /// <summary>
    /// Product model of <see cref="ProductIdentifierIndustrialIot"/>.
    /// </summary>
    public const string ProductModelMiniKit = "MiniKit";
    /// <summary>
    /// Product model of <see cref="ProductIdentifierIndustrialEdge"/>.
    /// </summary>
    public const string ProductModelIndustrialEdge = "Industrial Edge";
    /// <summary>
    /// Product model of <see cref="ProductIdentifierIndustrialDataHub"/>.
    /// </summary>
    public const string ProductModelIndustrialDataHub = "Industrial Data Hub";
    /// <summary>
    /// Product model of <see cref="ProductIdentifierEnterprise"/>.
    /// </summary>
    public const string ProductModelEnterprise = "Enterprise";
    /// <summary>
    /// Product model of any other product identifier.
    /// </summary>
    public const string ProductModelCustom = "Custom";

    /// <summary>
    /// Display name of the <see cref="DeviceLimitOption"/> limit.
    /// </summary>
    public const string DevicesAndServerVariables = "Devices and server variables";
    /// <summary>
    /// Display name of the <see cref="ExchangeLimitOption"/> limit.
    /// </summary>
    public const string ExchangedVariables = "Exchanged variables";
    /// <summary>
    /// Display name of the <see cref="GroupsOption"/> limit.
    /// </summary>
    public const string Groups = "Groups";
}
