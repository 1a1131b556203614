/*
 * Names the parts of a node value, numbered 0 through 3.
 */
namespace Codabix.Web;

public enum ValuePropertyEnum
{
    value = 0
    , valueType = 1
    , timestamp = 2
    , status = 3
}
