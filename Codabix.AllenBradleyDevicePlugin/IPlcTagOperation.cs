/// <summary>
/// Contract for a single runnable tag operation, started by one parameterless Execute call.
/// </summary>
internal interface IPlcTagOperation
{
    void Execute();
}
