/*
 * Builds two instance names once: BaseName adds the named instance, if any, to a fixed prefix, and
 * FullName adds a suffix to BaseName.
 */
using Codabix.NamedInstance;

internal static class InstanceInfo
{
    public static readonly string BaseName;

    public static readonly string FullName;

    static InstanceInfo()
    {
        BaseName = StringLookup.de(1757921030) + (CodabixNamedInstance.InstanceName == null ? string.Empty : StringLookup.de(1757921044) + CodabixNamedInstance.InstanceName);

        FullName = BaseName + StringLookup.de(1757921068);
    }
}
