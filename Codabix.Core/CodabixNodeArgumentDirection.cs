/*
 * Direction of a node argument; In and Out alias Input and Output.
 */
namespace Codabix;

public enum CodabixNodeArgumentDirection
{
    Input = 0,
    Output = 1,
    In = Input,
    Out = Output,
}
