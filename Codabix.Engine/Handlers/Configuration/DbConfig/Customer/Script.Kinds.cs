namespace Codabix.Handlers.Configuration.DbConfig.Customer;

internal partial class Script
{
    /// <summary>The source a new script starts with (ConfigurationHandler: templates 100 and 101, else an empty script).</summary>
    public enum ScriptTemplateKind
    {
        Empty = 0,
        Example = 100,
        ExampleHttpRoute = 101,
    }

    /// <summary>The strictness of the script editor (the values of <see cref="Codabix.CodabixScriptStrictnessLevel"/>).</summary>
    public enum EditorStrictnessLevel
    {
        Low = Codabix.CodabixScriptStrictnessLevel.Low,
        Medium = Codabix.CodabixScriptStrictnessLevel.Medium,
        High = Codabix.CodabixScriptStrictnessLevel.High,
    }

    /// <summary>Whether the script is to run.</summary>
    public enum ScriptStateKind
    {
        Disabled = 0,
        Enabled = 1,
    }

    /// <summary>What the script does now (the values of <see cref="Codabix.CodabixScriptState"/>).</summary>
    public enum CurrentScriptStateKind
    {
        NotRunning = Codabix.CodabixScriptState.NotRunning,
        Running = Codabix.CodabixScriptState.Running,
        Stopped = Codabix.CodabixScriptState.Stopped,
        StoppedAndFaulted = Codabix.CodabixScriptState.StoppedAndFaulted,
        StoppedAndScheduledForRestart = Codabix.CodabixScriptState.StoppedAndScheduledForRestart,
    }
}
