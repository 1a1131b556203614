/*
 * Holds one Jurassic ScriptEngine, fixed at construction, together with an optional flag state
 * that starts as null.
 */
using Codabix;
using Jurassic;
using Jurassic.Compiler;
using Jurassic.Library;
using System.Net.Http.Headers;

// Wraps ScriptEngine from Jurassic.
internal sealed class ScriptEngineHolder
{
    private readonly ScriptEngine _engine;
    private EngineFlagState? _engineState;

    public ScriptEngineHolder(ScriptEngine engine)
    {
        _engine = engine;
    }

    private sealed class EngineFlagState
    {
        private bool _flag;
    }
}
