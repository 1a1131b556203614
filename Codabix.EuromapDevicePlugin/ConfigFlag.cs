/// <summary>
/// Stores a single boolean given at construction; it cannot change afterwards.
/// </summary>
internal class ConfigFlag
{
    private readonly bool m_value;

    public ConfigFlag(bool value)
    {
        this.m_value = value;
    }
}
