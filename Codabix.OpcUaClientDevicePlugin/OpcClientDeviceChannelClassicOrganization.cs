/*
 * Lists three ways a classic channel's nodes can be organized: query, flat or hierarchical.
 */
namespace Codabix.OpcUa.ClientDevicePlugin;

enum OpcClientDeviceChannelClassicOrganization
{
    Query,

    Flat,

    Hierarchical
}
