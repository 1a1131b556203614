internal sealed partial class UploadRequest : BaseRequest
{
    private readonly StatusCondition condition;

    /// <summary>
    /// The base constructor validates the name before the file path, data set and parameter are
    /// wrapped in a status condition.
    /// </summary>
    public UploadRequest(string name, string filePath, string dataSet = "ACTIVE", ValueParameter parameter = null)
        : base(name)
    {
        this.condition = new StatusCondition(filePath, dataSet, parameter);
    }
}
