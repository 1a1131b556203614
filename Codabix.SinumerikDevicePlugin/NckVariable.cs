/*
 * Module variable entity for an NCK value. Name, Description and the raw Path are stored as entity
 * values. Identity, lengths and the NCK type come from fields that this code only reads.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.Plugin;
using Sinumerik.Advanced;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lorvirix;

internal sealed partial class NckVariable : CodabixBasicModuleVariable<NckVariable>
{
    /// <summary>
    /// Only these nine type codes have an NCK counterpart. Any other code has no entry.
    /// </summary>
    private static readonly IReadOnlyDictionary<CodabixTypeCode, VariableType> CodabixTypeCodeToVariableTypeMap = new Dictionary<CodabixTypeCode, VariableType>()
    {
        { CodabixTypeCode.Int8, VariableType.Int8 },
        { CodabixTypeCode.Int16, VariableType.Int16 },
        { CodabixTypeCode.Int32, VariableType.Int32 },
        { CodabixTypeCode.UInt8, VariableType.UInt8 },
        { CodabixTypeCode.UInt16, VariableType.UInt16 },
        { CodabixTypeCode.UInt32, VariableType.UInt32 },
        { CodabixTypeCode.Single, VariableType.Float32 },
        { CodabixTypeCode.Double, VariableType.Float64 },
        { CodabixTypeCode.String, VariableType.String }
    };

    /// <summary>
    /// Matches a whole "name[index]" string, ignoring case. For "R[10]", group 1 is "R" and group 2
    /// is "10". The name must start with a letter or underscore and may contain dots, and "R[1]x"
    /// does not match.
    /// </summary>
    private static readonly Regex VariableSubscriptIndexRegex = new Regex(@"^([a-z_][a-z0-9_\.]*)\[(\d+)\]$", RegexOptions.Compiled | RegexOptions.IgnoreCase);


    private NckIdentity _Identity;
    private int? _Length;
    private int? _StringLength;
    private VariableType _VariableType;

    public NckIdentity Identity => _Identity;

    public int? Length => _Length;

    public int? StringLength => _StringLength;

    [CodabixEntity(DefaultValue = "Variable")]
    public string Name => GetValue<string>("Name", "Variable")!;

    [CodabixEntity(DefaultValue = "")]
    public string Description => GetValue<string>("Description", string.Empty)!;

    public VariableType Type => _VariableType;

    protected override CodabixEntityType EntityType => GetEntityTypeDirectly();

    /// <summary>
    /// Stored under the entity key "Path" and typed as object, so any value kind can be held.
    /// </summary>
    [CodabixEntity(Name = "Path")]
    private object? BasePath
    {
        get => GetValue<object?>("Path", default);
        set => SetValue<object?>("Path", value);
    }


    public override string ToString() => "Variable (Name: " + Name + ")";
}
