/*
 * Builds a JSON read view of an ICodabixNode and writes it with System.Text.Json through
 * reflection. The constructor copies the common node fields; only for value nodes does it also
 * copy the history, scaling, range, unit and value settings. Serialize calls Write into a UTF-8
 * buffer. Write picks which public properties to emit, drops any whose OperatorValidationAttribute
 * rejects the current value of its dependent property, and then lets subclasses append fields. For
 * Newtonsoft.Json, a "type" discriminator maps to the five subclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;
using NJsonSchema.Annotations;

namespace Codabix.Web;

[Newtonsoft.Json.JsonConverter(typeof(DiscriminatorConverter), "type")]
[KnownType(typeof(ReadValueNode))]
[KnownType(typeof(ReadFolderNode))]
[KnownType(typeof(ReadDirectoryNode))]
[KnownType(typeof(ReadMethodNode))]
[KnownType(typeof(ReadFileNode))]
[TypeMapping(typeof(ReadValueNode), "value")]
[TypeMapping(typeof(ReadFolderNode), "folder")]
[TypeMapping(typeof(ReadDirectoryNode), "directory")]
[TypeMapping(typeof(ReadMethodNode), "method")]
[TypeMapping(typeof(ReadFileNode), "file")]
[JsonSchemaAbstract]
public partial class ReadNode : BaseNode
{
    /// <summary>
    /// Null when built with the one-argument constructor. Write then emits every public property.
    /// </summary>
    private readonly IEnumerable<NodePropertyEnum> _propertySelector;

    public ReadNode(ICodabixNode beltanixNode) : base(beltanixNode.Type)
    {
        Description = beltanixNode.Description;
        DisplayName = beltanixNode.DisplayName;
        Name = beltanixNode.Name;
        // A null identifier leaves Id null.
        Id = ((CodabixNodeQueryIdentifier)beltanixNode.Identifier)?.ToString();
        NodePath = beltanixNode.GetNodePath().ToString();
        Path = new PathValue(beltanixNode.Path);
        PathType = beltanixNode.PathType;
        IsReadOnly = beltanixNode.IsReadOnly;

        // ParentId stays unset for a node without a parent.
        if (beltanixNode.Parent is not null)
        {
            ParentId = ((CodabixNodeQueryIdentifier)beltanixNode.Parent?.Identifier)?.ToString();
        }

        Location = beltanixNode.Location;

        // Uses the local part of the link target's identifier, not the query-identifier string
        // used for Id.
        if (beltanixNode.VirtualLinkDestination is not null)
        {
            LinkDestination = beltanixNode.VirtualLinkDestination?.Identifier?.Local.ToString();
        }

        // Type was set by the base constructor from the node. Other node types keep default values
        // for all of these fields.
        if (Type == CodabixNodeType.Value)
        {
            HistoryInterval = beltanixNode.HistoryInterval;
            HistoryOptions = beltanixNode.HistoryOptions;
            Hysteresis = beltanixNode.Hysteresis;
            MaxValue = beltanixNode.MaxValue;
            MinValue = beltanixNode.MinValue;
            Format = beltanixNode.Format;
            ScalingFactor = beltanixNode.ScalingFactor;
            ScalingOffset = beltanixNode.ScalingOffset;
            Unit = beltanixNode.Unit;
            ValueType = beltanixNode.ValueType;

            // Value stays null when the node has no value, instead of wrapping a null.
            if (beltanixNode.Value is not null)
            {
                Value = new NodeValue(beltanixNode.Value);
            }
        }
    }
    
    /// <summary>
    /// The chained constructor does all the copying before the selector is stored.
    /// </summary>
    public ReadNode(ICodabixNode beltanixNode, IEnumerable<NodePropertyEnum> propertySelector) : this(beltanixNode)
    {
        _propertySelector = propertySelector;
    }


    /// <summary>
    /// The writer's using block closes before ToArray, so disposing the writer flushes its buffered
    /// output into the stream before the bytes are read.
    /// </summary>
    public string Serialize(JsonSerializerOptions serializerOptions)
    {
        using var memoryStream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(memoryStream))
        {
            Write(writer, this, serializerOptions);
        }

        return Encoding.UTF8.GetString(memoryStream.ToArray());
    }

    /// <summary>
    /// The value parameter is only passed on to WriteAdditionalProperties. Property values are read
    /// from this instance.
    /// </summary>
    public void Write(Utf8JsonWriter writer, ReadNode value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        // Uses the runtime type, so a subclass's own properties are included along with inherited
        // ones.
        var props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

        PropertyInfo[] nodeProperties;

        if (PropertySelector is not null)
        {
            // An empty selector is treated like null, and every property is written.
            if (PropertySelector.Count() > 0)
            {
                List<PropertyInfo> filteredNondeProperties = new List<PropertyInfo>();

                foreach (var node in PropertySelector)
                {
                    // Each selected enum is matched by PropertyNameOf against property names with
                    // the first letter upper-cased. First throws InvalidOperationException when
                    // nothing matches. Selector order sets the output order.
                    filteredNondeProperties.Add(props.Where(p => p.Name.FirstCharToUpper() == PropertyNameOf(node)).First());
                }

                // Id and Type are always appended after the selected properties, so filtered
                // output still identifies the node and its subclass.
                filteredNondeProperties.Add(props.Where(p => p.Name.FirstCharToUpper() == nameof(Id).FirstCharToUpper()).First());
                filteredNondeProperties.Add(props.Where(p => p.Name.FirstCharToUpper() == nameof(Type).FirstCharToUpper()).First());

                nodeProperties = filteredNondeProperties.ToArray();
            }
            else
            {
                nodeProperties = props;
            }
        }
        else
        {
            nodeProperties = props;
        }

        foreach (var propertyInfo in nodeProperties)
        {
            // Only the first OperatorValidationAttribute on a property is used.
            var jsonIfAttributes = propertyInfo.GetCustomAttributes(true).Where(a => a is OperatorValidationAttribute);

            if (jsonIfAttributes is not null && jsonIfAttributes.Any())
            {
                var jsonIfAttribute = (OperatorValidationAttribute)jsonIfAttributes.First();

                // The dependent property is looked up by name on the runtime type. A missing
                // property passes null to ShouldSerialize.
                var dependentPropertyValue =
                    GetType().GetProperty(jsonIfAttribute.DependentProperty)?.GetValue(this);

                if (!jsonIfAttribute.ShouldSerialize(dependentPropertyValue))
                {
                    continue;
                }
            }

            // Names are written with the first letter lower-cased. Values go through the caller's
            // options, so its converters apply.
            writer.WritePropertyName(propertyInfo.Name.FirstCharToLower());
            JsonSerializer.Serialize(writer, propertyInfo.GetValue(this), options);
        }

        // Subclass fields come after the reflected ones and before the object is closed.
        WriteAdditionalProperties(writer, value, options);

        writer.WriteEndObject();
    }

    /// <summary>
    /// Does nothing by default. Overrides write into the still-open object.
    /// </summary>
    protected virtual void WriteAdditionalProperties(Utf8JsonWriter writer, ReadNode value, JsonSerializerOptions options)
    {
    }


    /// <summary>
    /// Read-only access to the selector for subclasses.
    /// </summary>
    protected IEnumerable<NodePropertyEnum> PropertySelector { get => _propertySelector; }

    [NotNull]
    [Required]
    public string Id { get; set; }

    [NotNull]
    public string NodePath { get; set; }
}
