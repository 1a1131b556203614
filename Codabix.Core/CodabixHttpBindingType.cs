/*
 * Kinds of HTTP binding; the unspecified member shares Normal's value, zero.
 */
namespace Codabix;

public enum CodabixHttpBindingType
{
    Normal = 0,
    Loopback = 1,
    HttpHostnameEmpty = 2,
    HttpWildcard = 3,
    CODABIX_HTTP_BINDING_TYPE_UNSPECIFIED = Normal,
}
