namespace Codabix.EntityModel
{
    /// <summary>
    /// A status code of an entity (<see cref="CodabixEntityStatus.Update(CodabixEntityStatusType, string)"/>): below 0 an error.
    /// </summary>
    public enum CodabixEntityStatusType
    {
        Error = -1,
        Stopped = 0,
        Running = 100,
    }
}
