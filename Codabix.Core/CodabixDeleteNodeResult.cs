/*
 * Outcome codes for deleting a node: success or node not found.
 */
namespace Codabix;

public enum CodabixDeleteNodeResult
{
    OK = 0,
    NodeNotFound = 1,
}
