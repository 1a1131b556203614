/*
 * Keeps one ResourceManager per Type in a dictionary, alongside a shared lock object.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;

internal static class ResourceManagers
{
	private static readonly Dictionary<Type, ResourceManager> managers = new Dictionary<Type, ResourceManager>();

	private static readonly object syncRoot = new object();
}
