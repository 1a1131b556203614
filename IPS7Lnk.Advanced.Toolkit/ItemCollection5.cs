/*
 * A sealed collection of VersionNumbers items with only the standard Collection behaviour.
 */
using IPS7LnkR = IPS7Lnk;

internal sealed class ItemCollection5
    : System.Collections.ObjectModel.Collection<VersionNumbers>
{
    public ItemCollection5()
        : base()
    {
    }
}
