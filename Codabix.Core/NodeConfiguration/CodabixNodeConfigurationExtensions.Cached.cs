using Codabix.NodeConfiguration.AttachedNodeConfiguration;

namespace Codabix.NodeConfiguration
{
    public static partial class CodabixNodeConfigurationExtensions
    {
        private sealed partial class CachedContextMenuConfiguration
        {
            public void SetCachedAttachedConfiguration(CodabixAttachedNodeConfiguration? configuration)
            {
                cachedAttachedConfiguration = configuration;
            }

            public CodabixAttachedNodeConfiguration? GetCachedAttachedConfiguration()
            {
                return cachedAttachedConfiguration;
            }
        }
    }
}
