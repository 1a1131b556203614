/*
 * Scopes a node-lock access level on a caller-owned stack. Enter pushes the level and records the
 * prior depth, and Dispose pops it. Nested scopes must therefore be disposed in reverse order of
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix;

public struct CodabixNodeLockAccessLevelContext : ICodabixNodeLockAccessLevelContext
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly Stack<CodabixNodeLockAccessLevel> stack;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly int initialCount;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool isActive;

	private CodabixNodeLockAccessLevelContext(Stack<CodabixNodeLockAccessLevel> stack, int initialCount)
	{
		this.stack = stack;
		this.initialCount = initialCount;
		isActive = true;
	}

	public static CodabixNodeLockAccessLevelContext Enter(Stack<CodabixNodeLockAccessLevel> stack, CodabixNodeLockAccessLevel accessLevel)
	{
		int count = stack.Count;
		stack.Push(accessLevel);
		return new CodabixNodeLockAccessLevelContext(stack, count);
	}

	public void Dispose()
	{
		// A default value or an already disposed one does nothing here.
		if (!isActive)
		{
			return;
		}
		// An inner scope still open leaves the count too high. This is logged and thrown rather
		// than popping another scope's level.
		if (stack.Count != initialCount + 1)
		{
			string text = al.py(-1256570062);
			CodabixRuntimeLog.LogError(text);
			throw new InvalidOperationException(text);
		}
		stack.Pop();
		isActive = false;
	}
}
