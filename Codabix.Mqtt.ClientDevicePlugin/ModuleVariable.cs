/*
 * Builds a tree of string-valued module variables, where a variable given children becomes a
 * folder and adds each child in order, and one given none becomes a plain variable; the nested
 * VariableSummary captures a variable's node, merged name and value type, and its ToString
 * delegates to Describe.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.Plugin;

internal sealed partial class ModuleVariable : CodabixBasicModuleVariable<ModuleVariable>
{
    internal ModuleVariable(string name, params ModuleVariable[] values) : this()
    {
        Name = name;
        // For example, new ModuleVariable("a", new ModuleVariable("b")) makes "a" a Folder holding
        // "b", and "b" a Variable.
        SetValue(nameof(EntityType), values.Length == 0 ? CodabixNodeType.Variable : CodabixNodeType.Folder);
        SetValue(nameof(EntityValueType), CodabixTypes.String);

        for (var i = 0; i < values.Length; i++)
            Add(values[i]);

    }

    [CodabixEntity(DefaultValue = "Topic")]
    public string Name
    {
        // Falls back to "Topic" when no name is stored, matching the attribute's DefaultValue.
        get => GetValue<string>(nameof(Name), "Topic");
        set => SetValue(nameof(Name), value);
    }

    protected override CodabixEntityType EntityType => GetEntityTypeDirectly();

    public sealed partial class VariableSummary
    {
        private readonly ICodabixNode _node;

        private readonly string _nodeName;
        private readonly CodabixType _nodeType;

        public VariableSummary(ModuleVariable variable)
        {
            _node = variable.Node;
            _nodeName = MergeNodeName(variable);
            _nodeType = variable.Node.ValueType;
        }

        public override string ToString() => Describe();

    }
}
