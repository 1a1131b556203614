/*
 * Describes a confidential script record: a template, a name, a description, an editor strictness,
 * a requested and a current state, a JSON script object and a log. Each is exposed through a
 * Metadata-tagged property over a private field. The class-level Metadata declares an Actions
 * column whose ActionDefinitions read in groups of three (label, action key, kind), giving an Edit
 * dialog and a Script Editor dialog. Each property's ActionRestriction names the action keys under
 * which it appears. The general fields list null alongside edit, scriptObject is tied to the
 * script action and scriptLog to log.
 */
using Codabix.Handlers.Configuration;
using Codabix.Handlers.Configuration.DbConfig;
using Newtonsoft.Json.Linq;

namespace Codabix.Handlers.Configuration.DbConfig.Customer;

[Datasource("Script", "Script", IsConfidential = true)]
[Metadata(
    Name = "Actions",
    Type = FieldKind.Actions,
    ActionDefinitions = new[] { "Edit", "edit", "dialog", "Script Editor", "script", "dialog" },
    ActionRestriction = new string?[] { null },
    DBKey = "actions",
    CanWrite = true,
    Order = 10000)]
internal partial class Script : BasicConfigObject
{
    // Equals the action key script in the class-level ActionDefinitions and is reused as the
    // scriptObject restriction. The class attribute spells script as a literal, so changing this
    // constant alone would leave the two out of step.
    public const string ActionScriptEditor = "script";

    // Key names for entries of the scriptObject JSON: the source, its draft, the editor strictness
    // level, and the compiled script with its declaration and source map.
    public const string scriptObjectSourceKey = "source";
    public const string scriptObjectEditorStrictnessLevelKey = "editorStrictnessLevel";
    public const string scriptObjectCompiledScriptKey = "compiledScript";
    public const string scriptObjectCompiledScriptDeclarationKey = "compiledScriptDeclaration";
    public const string scriptObjectCompiledScriptSourceMapKey = "compiledScriptSourcemap";
    public const string scriptObjectSourceDraftKey = "sourceDraft";

    private int _scriptTemplateId;
    private string _name = string.Empty;
    private string _description = string.Empty;
    private int _editorStrictnessLevel;
    private int _currentScriptState;
    // A new script starts with scriptstate 1, while currentscriptstate starts at 0. Both are given
    // their choices by their SelectEnumType enums.
    private int _scriptState = 1;
    private JObject? _scriptObject;
    private string? _scriptLog;

    public Script() { }

    public const string DatasourceName = nameof(Script);

    [Metadata(
        DBKey = "scripttemplate",
        Name = "Template",
        Type = FieldKind.Select,
        SelectEnumType = typeof(ScriptTemplateKind),
        Order = 0,
        ExcludeFromConfigChange = true,
        ActionRestriction = new[] { "edit" },
        CanWrite = true
        )]
    public int scripttemplate
    {
        get => _scriptTemplateId;
        set => _scriptTemplateId = value;
    }

    [Metadata(
        FieldName = "Name",
        DBKey = "name",
        Name = "Name",
        Type = FieldKind.String,
        StringMaxLength = 200,
        ActionRestriction = new string?[] { null, "edit" },
        CanWrite = true,
        Order = 20
    )]
    public string name
    {
        get => _name;
        set => _name = value;
    }

    [Metadata(
        FieldName = "Description",
        DBKey = "description",
        Name = "Description",
        Type = FieldKind.Text,
        StringMaxLength = 1000,
        Order = 30,
        CanWrite = true,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public string description
    {
        get => _description;
        set => _description = value;
    }

    [Metadata(
        FieldName = "EditorStrictness",
        DBKey = "editorstrictness",
        Name = "Editor Strictness Level",
        Type = FieldKind.Select,
        SelectEnumType = typeof(EditorStrictnessLevel),
        Order = 40,
        CanWrite = true,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public int editorstrictness
    {
        get => _editorStrictnessLevel;
        set => _editorStrictnessLevel = value;
    }

    [Metadata(
        FieldName = "ScriptState",
        DBKey = "scriptstate",
        Name = "Script State",
        Type = FieldKind.Select,
        SelectEnumType = typeof(ScriptStateKind),
        Order = 50,
        CanWrite = true,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public int scriptstate
    {
        // scriptstate is writable under null and edit, whereas currentscriptstate has CanWrite =
        // false, so the two values can differ: one is writable through this metadata, the other is
        // not.
        get => _scriptState;
        set => _scriptState = value;
    }

    [Metadata(
        FieldName = "CurrentScriptState",
        DBKey = "currentscriptstate",
        Name = "Current Script State",
        Type = FieldKind.Select,
        SelectEnumType = typeof(CurrentScriptStateKind),
        ActionRestriction = new string?[] { null },
        CanWrite = false,
        Order = 60
    )]
    public int currentscriptstate
    {
        get => _currentScriptState;
        set => _currentScriptState = value;
    }

    [Metadata(
        DBKey = "scriptobject",
        Name = "",
        Type = FieldKind.ScriptObject,
        ActionRestriction = new[] { ActionScriptEditor },
        CanWrite = true,
        Order = 70
    )]
    public JObject? scriptObject
    {
        // Holds the JSON object whose entries the scriptObject key constants name. It may be null,
        // and it is offered only under the script action.
        get => _scriptObject;
        set => _scriptObject = value;
    }

    [Metadata(
        FieldName = "ScriptLog",
        DBKey = "scriptlog",
        Name = "",
        Type = FieldKind.Log,
        StringMaxLength = 2000,
        CanWrite = false,
        Order = 80,
        ActionRestriction = new[] { "log" }
    )]
    public string? scriptLog
    {
        get => _scriptLog;
        set => _scriptLog = value;
    }
}
