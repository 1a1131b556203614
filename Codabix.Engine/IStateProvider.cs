/// <summary>
/// Reports availability, returns a state object and resets that state.
/// </summary>
internal interface IStateProvider
{
    bool IsAvailable();

    object GetState();

    void Reset();
}
