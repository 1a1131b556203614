internal sealed partial class DownloadRequest : BaseRequest
{
    private readonly DefaultStatusRule rule;

    /// <summary>
    /// The base constructor validates the name before the file path, data set and parameter are
    /// wrapped in a status rule.
    /// </summary>
    public DownloadRequest(string name, string filePath, string dataSet = "ACTIVE", ValueParameter parameter = null)
        : base(name)
    {
        this.rule = new DefaultStatusRule(filePath, dataSet, parameter);
    }
}
