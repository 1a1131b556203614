/*
 * Fixed upper length limits for node text fields. The path limit of 2000 is the largest and the
 * unit limit of 50 the smallest.
 */
namespace Codabix;

public static class CodabixNode
{
    public const int MaxNodeDisplayNameLength = 250;
    public const int MaxNodeDescriptionLength = 500;
    public const int MaxNodeLocationLength = 200;
    public const int MaxNodePathLength = 2000;
    public const int MaxNodeNameLength = 200;
    public const int MaxNodeFormatLength = 1000;
    public const int MaxNodeUnitLength = 50;
}
