#if CODABIX_ENGINE
using Codabix;
using Codabix.Common;

// The engine's script store (tScript); the class stands in Codabix.ScriptInterfacePlugin/Application.cs.
internal sealed partial class ScriptRepository
{
    private static void ValidateScriptStructure(CodabixScriptStructure script, bool isNew)
    {
        if (script is null)
        {
            throw new ArgumentNullException(nameof(script));
        }

        if (isNew && (!script.NameIsSet || !script.SourceScriptIsSet))
        {
            throw new ArgumentException("The name and the source script of a new script must be set");
        }

        if (script.NameIsSet && (string.IsNullOrWhiteSpace(script.Name) || script.Name.Length > ICodabixScriptService.MaxScriptNameLength))
        {
            throw new ArgumentException($"The script name must not be empty or longer than {ICodabixScriptService.MaxScriptNameLength} characters");
        }

        if (script.DescriptionIsSet && script.Description?.Length > ICodabixScriptService.MaxScriptDescriptionNameLength)
        {
            throw new ArgumentException($"The script description must not be longer than {ICodabixScriptService.MaxScriptDescriptionNameLength} characters");
        }

        if (script.StrictnessLevelIsSet && !Enum.IsDefined(script.StrictnessLevel))
        {
            throw new ArgumentException("The strictness level of the script is invalid");
        }

        if (script.SourceScriptIsSet && (script.SourceScript is null || script.SourceScript.Length > ICodabixScriptService.MaxScriptContentLength))
        {
            throw new ArgumentException($"The source script must be set and must not be longer than {ICodabixScriptService.MaxScriptContentLength} characters");
        }

        // the compiled script is stored together with the source it was compiled from
        if (script.CompiledScriptIsSet && !script.SourceScriptIsSet)
        {
            throw new ArgumentException("The compiled script can only be set together with its source script");
        }
    }

    // Appends "<column> = @<column>" to the SET list of the UPDATE and adds the parameter.
    private static void SetParameter(string column, object? value, ref ScriptWriteState state)
    {
        if (state.setClauses.Length > 0)
        {
            state.setClauses.Append(", ");
        }

        state.setClauses.Append(column).Append(" = @").Append(column);
        state.command.AddParameterExt("@" + column, value ?? DBNull.Value);
    }
}
#endif
