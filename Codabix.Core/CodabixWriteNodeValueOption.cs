/*
 * Three-way option; None, Enabled and Disabled alias Default, Include and Exclude.
 */
namespace Codabix
{
    public enum CodabixWriteNodeValueOption
    {
        Default = 0,
        Include = 1,
        Exclude = 2,
        None = Default,
        Enabled = Include,
        Disabled = Exclude,
    }
}
