/*
 * At type initialization this builds one shared RandomNameState, holding a lock object and a
 * Random, and keeps that state's CreateName method as the name-creating delegate.
 */
using System;

internal static partial class RandomNameSource
{
    private static Func<Int32, String> _createName;

    static RandomNameSource()
    {
        var state = new RandomNameState();
        state.lockObject = new Object();
        state.random = new Random();
        _createName = state.CreateName;
    }

    private sealed partial class RandomNameState
    {
        public Object lockObject;
        public Random random;
    }
}
