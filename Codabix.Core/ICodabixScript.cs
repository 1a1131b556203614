/*
 * Read-only script record: id, name, description, strictness, enabled flag, current state, and
 * both SourceScriptDraft and SourceScript.
 */
using System;

namespace Codabix
{
    public interface ICodabixScript
    {
        Int64 Id { get; }
        String Name { get; }
        String Description { get; }
        CodabixScriptStrictnessLevel StrictnessLevel { get; }
        Boolean Enabled { get; }
        CodabixScriptState CurrentState { get; }
        String SourceScriptDraft { get; }
        String SourceScript { get; }
    }
}
