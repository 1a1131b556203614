/*
 * Lazily yields every descendant of a node, depth first through a stack, skipping the start node
 * itself.
 */
using Codabix;

internal static class NodeTraversal
{
    public static IEnumerable<ICodabixNode> GetAllNodes(this ICodabixNode node)
    {
        var stack = new Stack<ICodabixNode>(new[] { node });

        ICodabixNode n;

        while (stack.Any())
        {
            n = stack.Pop();

            if (n != node)
                yield return n;

            // Pushing children A then B pops B first, so later children are visited before earlier
            // ones.
            foreach (var child in n.Children)
                stack.Push(child);
        }
    }
}
