/*
 * Server kinds for the ServerType setting; Custom goes with the CustomServerType string.
 */
namespace Aklan;

internal enum AklanServerType
{
    Aklan = 0,
    AklanS = 1,
    Custom = 2,
}
