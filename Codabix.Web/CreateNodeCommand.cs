/*
 * Describes a node-creation request: a polymorphic CreateNode chosen by its "type" value, wrapped
 * with a client reference, and a result carrying status 201 and the new id. CreateNode.Write
 * serializes any subclass by reflection, omitting properties whose operator validation rejects
 * their dependent property's value.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text.Json;

using NJsonSchema.Annotations;

namespace Codabix.Web;

/// <summary>
/// The converter receives "type" as the discriminator property name, and TypeMapping pairs each
/// subclass with its string, e.g. "folder" to CreateFolderNode.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(DiscriminatorConverter), "type")]
[KnownType(typeof(CreateValueNode))]
[KnownType(typeof(CreateFolderNode))]
[KnownType(typeof(CreateDirectoryNode))]
[KnownType(typeof(CreateMethodNode))]
[KnownType(typeof(CreateFileNode))]
[JsonSchemaAbstract]
[TypeMapping(typeof(CreateValueNode), "value")]
[TypeMapping(typeof(CreateFolderNode), "folder")]
[TypeMapping(typeof(CreateDirectoryNode), "directory")]
[TypeMapping(typeof(CreateMethodNode), "method")]
[TypeMapping(typeof(CreateFileNode), "file")]
public abstract class CreateNode : BaseNode
{
    [Required]
    [MaxLength(200)]
    [NotNull]
    public override String Name { get => base.Name; set => base.Name = value; }

    [Required]
    public override String ParentId { get => base.ParentId; set => base.ParentId = value; }

    public void Write(Utf8JsonWriter writer, JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        // Uses the runtime type, so subclass properties are written too.
        foreach (System.Reflection.PropertyInfo property in this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
        {
            IEnumerable<Object>? attributes = property.GetCustomAttributes(true).Where((oAttribute) => oAttribute is OperatorValidationAttribute);

            // Only the first OperatorValidationAttribute is used; a property with none is always
            // written.
            if (attributes != null && attributes.Any())
            {
                OperatorValidationAttribute operatorValidationAttribute = (OperatorValidationAttribute)attributes.First();

                Object? dependentPropertyValue = this.GetType().GetProperty(operatorValidationAttribute.DependentProperty)?.GetValue(this);

                // Evaluate returning false skips the property entirely, so neither name nor value
                // appears in the output.
                if (operatorValidationAttribute.Evaluate(dependentPropertyValue) == false)
                {
                    continue;
                }
            }

            // Camel-cases by lowering only the first character, e.g. ParentId is written as
            // parentId.
            writer.WritePropertyName(Char.ToLower(property.Name[0]) + property.Name[1..]);

            System.Text.Json.JsonSerializer.Serialize(writer, property.GetValue(this), options);
        }

        writer.WriteEndObject();
    }
}

public class CreateNodeCommand : WebCommand
{
    [Required]
    public CreateNode Node { get; set; } = default!;

    public Object ClientRef { get; set; } = default!;
}

public class CreateNodeRequest
{
    [Required]
    public CreateNodeCommand Command { get; set; } = default!;
}

public class CreateNodeResult : WebResult
{
    /// <summary>
    /// Chained by the two-argument constructor, so every result starts with status 201.
    /// </summary>
    public CreateNodeResult() => Status = 201;

    public CreateNodeResult(Object clientRef, String id) : this()
    {
        ClientRef = clientRef;

        Id = id;
    }

    public Object ClientRef { get; set; } = default!;

    public String Id { get; set; } = default!;
}
