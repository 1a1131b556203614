/*
 * Holds a sequence of path strings and returns that same sequence object without enumerating it.
 */
using System.Collections.Generic;

internal sealed class PathSource
{
	private readonly IEnumerable<string> paths;

	public PathSource(IEnumerable<string> paths)
	{
		this.paths = paths;
	}

	public IEnumerable<string> GetPaths() => paths;
}
