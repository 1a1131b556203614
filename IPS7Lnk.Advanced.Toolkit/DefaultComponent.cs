/*
 * A sealed project entry marked Preserve that adds nothing to ProjectEntryBase.
 */
using IPS7LnkR = IPS7Lnk;

[Preserve]
internal sealed class DefaultComponent
    : ProjectEntryBase
{
    public DefaultComponent()
        : base()
    {
    }
}
