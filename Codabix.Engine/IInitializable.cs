/// <summary>
/// Marks types that expose a parameterless Initialize step.
/// </summary>
internal interface IInitializable
{
    void Initialize();
}
