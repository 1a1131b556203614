namespace Codabix.Tests;

/// <summary>
/// The engine, the plugin manager and the host are static: tests that start them run one after another.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class EngineCollection
{
    public const string Name = "Engine";
}
