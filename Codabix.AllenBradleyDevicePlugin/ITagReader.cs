/// <summary>
/// Contract for a tag reader that checks validity, returns its value as object, and resets.
/// </summary>
internal interface ITagReader
{
    bool IsValid();

    object GetValue();

    void Reset();
}
