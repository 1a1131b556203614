/// <summary>
/// Holds the default settings of a project.
/// </summary>
internal sealed partial class ProjectDefaults
{
    #region 私有字段

    private OperatorKind operatorKind;
    private NetworkEndpoint endpoint;
    private ProgramOrigin origin;
    private PlcFamily family;

    #endregion

    #region 公开字段

    /// <summary>
    /// Resolved once, when the type is initialized, and shared by all instances.
    /// </summary>
    public static readonly string DefaultName = ResourceStrings.GetString(-1055688097);

    #endregion

    #region 构造函数

    public ProjectDefaults()
    {
        // Set through the Endpoint property rather than the endpoint field, so any logic in that
        // setter also runs for the default.
        Endpoint = new NetworkEndpoint();
        operatorKind = OperatorKind.Other;
        origin = ProgramOrigin.Siemens;
        // Without other settings, defaults are operator kind Other, origin Siemens and family
        // S7300_400.
        family = PlcFamily.S7300_400;
    }

    #endregion
}
