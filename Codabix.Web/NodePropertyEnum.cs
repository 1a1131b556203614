/*
 * Names node properties with explicit values 0 through 20; members are lower camel case, so
 * ToString yields text such as "displayName".
 */
namespace Codabix.Web;

public enum NodePropertyEnum
{
    name = 0
    , parentId = 1
    , displayName = 2
    , description = 3
    , path = 4
    , pathType = 5
    , linkDestination = 6
    , location = 7
    , minValue = 8
    , maxValue = 9
    , hysteresis = 10
    , scalingFactor = 11
    , scalingOffset = 12
    , unit = 13
    , precision = 14
    , historyOption = 15
    , historyInterval = 16
    , valueType = 17
    , value = 18
    , nodePath = 19
    , isReadOnly = 20
}
