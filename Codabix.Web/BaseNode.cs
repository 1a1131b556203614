/*
 * Exposes a node model whose properties mostly read and write straight through to one
 * CodabixNodeStructure created in the constructor, so the object returned by
 * GetCodabixNodeStructure reflects every forwarded property set here. Type can be assigned once
 * and afterwards only to the same value, and null assignments to it are ignored. The JsonIgnore
 * properties apply to variable nodes, and their OperatorValidation attributes tie them to Type
 * being Variable. LinkDestination and Value are held on this object itself, not in the structure.
 */
using System;
using NJsonSchema.Annotations;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using Umbrella.DataAnnotations;

namespace Codabix.Web;

[JsonSchemaAbstract]
public abstract class BaseNode
{
    #region Private Fields

    /// <summary>
    /// The single backing structure, readonly, so every accessor and subclass works on the same
    /// instance for the object's lifetime.
    /// </summary>
    private readonly CodabixNodeStructure _nodeStructure;

    /// <summary>
    /// Kept outside NodeStructure; HasLinkDestination asks it through HasValue rather than
    /// comparing the getter's result.
    /// </summary>
    private OptionalValue<string> _linkDestination;

    #endregion

    #region Public Properties

    [Required]
    [NotNull]
    public CodabixNodeType? Type
    {
        // Uses TypeIsSet, so the property reads null until a type has been assigned instead of
        // exposing an unassigned enum value.
        get => NodeStructure.TypeIsSet ? NodeStructure.Type : null;
        set
        {
            // A null assignment never clears an existing type; it simply leaves the current state
            // as it is.
            if (value == null) return;
            // Assigning the same type again passes, e.g. Variable then Variable; Variable then any
            // other type throws.
            if (NodeStructure.TypeIsSet && NodeStructure.Type != value.Value)
                throw new InvalidOperationException(
                    "Manual changes of the type are not allowed. Please remake the whole node.");

            NodeStructure.Type = value.Value;
        }
    }

    [MaxLength(200)]
    [NotNull]
    public virtual string? Name
    {
        get => NodeStructure.Name;
        set => NodeStructure.Name = value;
    }

    [NotNull]
    public virtual string? ParentId
    {
        // The setter parses the string into a CodabixNodeQueryIdentifier and the getter returns
        // that identifier's ToString, not the original text; null clears the parent.
        get => NodeStructure.ParentIdentifier?.ToString();
        set => NodeStructure.ParentIdentifier = value == null
            ? null
            : CodabixNodeQueryIdentifier.Parse(value);
    }

    public CodabixType PathType
    {
        get => NodeStructure.PathType;
        set => NodeStructure.PathType = value;
    }

    public string? LinkDestination
    {
        get => _linkDestination.GetValue();
        set => _linkDestination.SetValue(value);
    }

    [MaxLength(250)]
    public string? DisplayName
    {
        get => NodeStructure.DisplayName;
        set => NodeStructure.DisplayName = value;
    }

    [MaxLength(500)]
    public string? Description
    {
        get => NodeStructure.Description;
        set => NodeStructure.Description = value;
    }

    /// <summary>
    /// Validation requires Path whenever PathType compares not equal to null.
    /// </summary>
    [RequiredIfDependent(nameof(PathType), Operator.NotEqualTo, null)]
    public PathValue? Path
    {
        // A new PathValue wraps the stored string on each read; a null stored path reads as null,
        // and assigning null stores null.
        get => NodeStructure.Path == null ? null : new PathValue(NodeStructure.Path);
        set => NodeStructure.Path = value?.Value;
    }

    public bool IsReadOnly
    {
        get => NodeStructure.IsReadOnly;
        set => NodeStructure.IsReadOnly = value;
    }

    /// <summary>
    /// Hidden from JSON; validation requires it and restricts it by Type being Variable.
    /// </summary>
    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    [RequiredIfDependent(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual CodabixType ValueType
    {
        get => NodeStructure.ValueType;
        set => NodeStructure.ValueType = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual NodeValue? Value { get; set; }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    [MaxLength(200)]
    public virtual string? Location
    {
        get => NodeStructure.Location;
        set => NodeStructure.Location = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual double? MinValue
    {
        get => NodeStructure.MinValue;
        set => NodeStructure.MinValue = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual double? MaxValue
    {
        get => NodeStructure.MaxValue;
        set => NodeStructure.MaxValue = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual double? Hysteresis
    {
        get => NodeStructure.Hysteresis;
        set => NodeStructure.Hysteresis = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual double? ScalingFactor
    {
        get => NodeStructure.ScalingFactor;
        set => NodeStructure.ScalingFactor = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual double? ScalingOffset
    {
        get => NodeStructure.ScalingOffset;
        set => NodeStructure.ScalingOffset = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual string? Unit
    {
        get => NodeStructure.Unit;
        set => NodeStructure.Unit = value;
    }

    [JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual string? Format
    {
        get => NodeStructure.Format;
        set => NodeStructure.Format = value;
    }

    [Newtonsoft.Json.JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual CodabixNodeHistoryOptions? HistoryOptions
    {
        // Like Type, null means the structure reports the options as not set.
        get => NodeStructure.HistoryOptionsIsSet ? NodeStructure.HistoryOptions : null;
        set
        {
            // Null calls ResetHistoryOptions instead of assigning, which puts the structure back
            // into its not-set state.
            if (value.HasValue)
                NodeStructure.HistoryOptions = value.Value;
            else
                NodeStructure.ResetHistoryOptions();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    [OperatorValidation(nameof(Type), CodabixNodeType.Variable, typeof(CodabixNodeType))]
    public virtual int? HistoryInterval
    {
        get => NodeStructure.HistoryInterval;
        set => NodeStructure.HistoryInterval = value;
    }

    #endregion


    #region Ctors and Destructor

    /// <summary>
    /// Every accessor goes through NodeStructure, so the structure must exist before any property
    /// is touched.
    /// </summary>
    public BaseNode()
    {
        _nodeStructure = new CodabixNodeStructure();
    }

    /// <summary>
    /// Routes through the Type setter, so passing null leaves the type unset.
    /// </summary>
    public BaseNode(CodabixNodeType? type) : this()
    {
        Type = type;
    }

    #endregion

    #region Public Methods

    internal bool HasLinkDestination()
    {
        return _linkDestination.HasValue();
    }

    /// <summary>
    /// Returns the same instance the properties write into, so later property changes still show up
    /// in it.
    /// </summary>
    public CodabixNodeStructure GetCodabixNodeStructure()
    {
        return NodeStructure;
    }

    #endregion

    #region Private And Protected Properties

    /// <summary>
    /// Gives subclasses access to the same instance the public properties use.
    /// </summary>
    protected CodabixNodeStructure NodeStructure => _nodeStructure;

    #endregion
}
