/*
 * Declares validation attributes and System.Text.Json converters for the web models.
 * OperatorValidationAttribute lets a property hold a value only when a dependent property meets an
 * operator condition, and it passes that condition to client-side validation. The converters
 * handle several formats: a flags enum as a pipe-separated string, and ReadNode and CreateNode as
 * polymorphic JSON resolved by their "type" property. UpdateNode is written with only the fields
 * its structure marks as set. UpdateNode and AuthenticateModel are read by removing their own
 * converter from the options, so the default object handling does the work.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Codabix;
using Codabix.Core;
using Codabix.Web;
using Umbrella.DataAnnotations;
using Umbrella.DataAnnotations.BaseClasses;
using Umbrella.DataAnnotations.Utilities;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
sealed partial class TypeMappingAttribute : Attribute
{
    private readonly string _discriminatorValue;
    private readonly System.Type _type;

    public TypeMappingAttribute(System.Type type, string discriminatorValue)
    {
        _type = type;
        _discriminatorValue = discriminatorValue;
    }
}

/// <summary>
/// Verifies the presence of values in an <see langword="enum"/>.
/// <para/>
/// Если значение не задано, возвращает <see langword="false"/>
/// </summary>
/// <seealso cref="RequiredAttribute" />
sealed class RequiredEnumAttribute : RequiredAttribute
{
    /// <inheritdoc/>
    public override bool IsValid(object value)
    {
        // Null, a non-enum value, or an enum value with no declared member (such as an undeclared
        // flag combination) all fail.
        if (value == null) return false;
        var type = value.GetType();
        return type.IsEnum && Enum.IsDefined(type, value);
    }
}

/// <summary>
/// Holds one integer version for the module. It may appear at most once.
/// </summary>
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
sealed class ModuleVersionAttribute : Attribute
{
    public readonly int Version;
    public ModuleVersionAttribute(int version)
    {
        Version = version;
    }
}

sealed partial class OperatorValidationAttribute : ContingentValidationAttribute
{
	private Operator _operator;
	private object _value;
	private OperatorMetadata _specification;

	public OperatorValidationAttribute(string dependentProperty, Operator condition, object value, System.Type enumType = null) : base(dependentProperty)
	{
		// Turns the raw value into the named enum so that comparisons and error text see the enum
		// member, not its number.
		if (enumType != null && enumType.IsEnum)
			Value = Enum.ToObject(enumType, value);
		else Value = value;

		Operator = condition;
		// Looks up the operator's metadata once. Its comparison and error-text fragment are used
		// by IsValid and DefaultErrorMessage.
		Specification = OperatorMetadata.Get(Operator);
	}

	private Operator Operator
	{
		get => _operator;
		set => _operator = value;
	}

	private object Value
	{
		get => _value;
		set => _value = value;
	}

	private OperatorMetadata Specification
	{
		get => _specification;
		set => _specification = value;
	}

	public override string ClientTypeName => "numberml";

	/// <summary>
	/// The {0}, {1} and {2} placeholders are filled in FormatErrorMessage with the property name,
	/// the dependent property and the target value.
	/// </summary>
	public override string DefaultErrorMessage => "{0} may only be set when {1} is " + Specification.ErrorMessage + " {2}.";

	public override string FormatErrorMessage(string name)
	{
		// Falls back to the default text only when neither a resource name nor an explicit message
		// has been set.
		if (string.IsNullOrEmpty(this.ErrorMessageResourceName) && string.IsNullOrEmpty(this.ErrorMessage))
			this.ErrorMessage = DefaultErrorMessage;

		// Enum targets are printed by their camel-cased member name; other targets are printed as
		// they are.
		if (Value is Enum)
			return string.Format(this.ErrorMessageString, name.ToCamelCase(), DependentProperty.ToCamelCase(), Value.ToString().ToCamelCase());
		return string.Format(this.ErrorMessageString, name.ToCamelCase(), DependentProperty.ToCamelCase(), Value);
	}

	public override bool IsValid(object value, object inputValue, object container)
	{
		// Passes when the dependent property's value meets the operator against the target value.
		if (Specification.IsValid(inputValue, Value))
		{
			return true;
		}

		// When the condition fails, the property is still valid if it is null or its text is empty
		// after trimming. For example, "  " passes but "abc" fails.
		if (value != null) return string.IsNullOrEmpty(value.ToString().Trim());
		return true;
	}

	protected override IEnumerable<KeyValuePair<string, object>> GetClientValidationParameters()
	{
		// Adds the operator name and target value to the base parameters for the "numberml" client
		// rule.
		return base.GetClientValidationParameters().Union(new[]
		{
			new KeyValuePair<string, object>("operator", Operator.ToString()),
			new KeyValuePair<string, object>("targetvalue", Value)
		});
	}
}

sealed partial class CodabixNodeHistoryOptionsConverter : JsonConverter<CodabixNodeHistoryOptions>
{
	public override CodabixNodeHistoryOptions Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
	{
		CodabixNodeHistoryOptions flags = 0;
		if (reader.TokenType == JsonTokenType.String)
		{
			// A null string is treated as empty. Each pipe-separated part gets a "_" prefix before
			// ParseFlag, and the results are OR-ed together.
			string[] values = (reader.GetString() ?? string.Empty).Split('|');

			foreach (var flagString in values.Select(i => "_" + i))
			{
				flags |= ParseFlag(flagString);
			}
		}
		else throw new FormatException();
		return flags;
	}

	public override void Write(Utf8JsonWriter writer, CodabixNodeHistoryOptions value, JsonSerializerOptions options)
	{
		// A value equal to one declared member is written as that member's camel-cased name.
		var single = Enum.GetName(value);
		if (single is not null)
		{
			writer.WriteStringValue(single.ToCamelCase());
		}
		else
		{
			var allFlags = Enum.GetValues<CodabixNodeHistoryOptions>();
			int index = 0;
			var appended = false;
			var sb = new StringBuilder();
			// Otherwise the converter walks the declared members in order and appends each one
			// that overlaps the remaining bits, then clears them with XOR. For example, with
			// members 1 and 4 and a value of 5, the output is "name1|name4" in camel case.
			while (value != default)
			{
				var current = allFlags[index];
				if ((value & current) > 0)
				{
					if (appended) sb.Append('|');
					sb.Append(Enum.GetName(current).ToCamelCase());
					appended = true;
					value ^= current;
				}
				index++;
			}
			writer.WriteStringValue(sb.ToString());
		}
	}
}

sealed class ReadNodeConverter : JsonConverter<ReadNode>
{
	public override ReadNode Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
	{
		var memoryStream = new ArrayBufferWriter<byte>();
		var newWriter = new Utf8JsonWriter(memoryStream);

		// Parsing the whole value into a document consumes it from the reader, so the "type"
		// property can be inspected before choosing a target type.
		var jsonDocument = JsonDocument.ParseValue(ref reader);
		if (jsonDocument.RootElement.TryGetProperty("type", out var j))
		{
			if (j.ValueKind == JsonValueKind.String)
			{
				// The type name is matched case-insensitively against CodabixNodeType. A missing,
				// non-string or unknown "type" raises FormatException.
				if (Enum.TryParse(j.GetString(), true, out CodabixNodeType type))
				{
					// Scans the assembly for the class whose CoreNodeValueAttribute carries the
					// matching node type.
					var nodeValueType = typeof(ReadNode).Assembly
						.GetTypes()
						.Where(i => i.GetCustomAttributes(typeof(CoreNodeValueAttribute), false).Cast<CoreNodeValueAttribute>().Any(i => i.Type == type))
						.First();

					// Re-serializes the parsed element into a buffer, so a fresh reader can feed
					// the chosen concrete type with the same options.
					jsonDocument.RootElement.WriteTo(newWriter);
					newWriter.Flush();
					var newReader = new Utf8JsonReader(memoryStream.WrittenSpan);
					if (nodeValueType == null)
						throw new FormatException();
					return (ReadNode)JsonSerializer.Deserialize(ref newReader, nodeValueType, options)!;
				}
				else
				{
					throw new FormatException();
				}
			}
			else
			{
				throw new FormatException();
			}
		}
		else
		{
			throw new FormatException();
		}
	}

	public override void Write(Utf8JsonWriter writer, ReadNode value, JsonSerializerOptions options)
	{
		// Writing is delegated to the node instance itself.
		value.Write(writer, value, options);
	}
}

sealed class UpdateNodeConverter : JsonConverter<UpdateNode>
{
	public override UpdateNode Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
	{
		var localOptions = new JsonSerializerOptions(options);
		// Removes this converter from a copy of the options, so the Deserialize call below does
		// not re-enter this method.
		var converter = localOptions.Converters.Where(i => i.GetType() == typeof(UpdateNodeConverter)).First();
		if (converter != null)
		{
			localOptions.Converters.Remove(converter);
		}
		return JsonSerializer.Deserialize<UpdateNode>(ref reader, localOptions);
	}

	public override void Write(Utf8JsonWriter writer, UpdateNode value, JsonSerializerOptions options)
	{
		var structure = value.GetCodabixNodeStructure();
		var updateNodeType = typeof(UpdateNode);
		var structureType = typeof(CodabixNodeStructure);
		var writeObj = new Dictionary<string, object>();

		// Uses the properties declared on UpdateNode, not the runtime type. Properties marked
		// JsonIgnore are skipped.
		var props = updateNodeType.GetProperties();

		for (int i = 0; i < props.Length; i++)
		{
			var property = props[i];

			if (Attribute.IsDefined(property, typeof(JsonIgnoreAttribute))) continue;

			bool isSet;
			var name = property.Name;
			// LinkDestination has its own set-check, and Value is never written.
			if (name == nameof(UpdateNode.LinkDestination))
				isSet = value.HasLinkDestination();
			else if (name == nameof(UpdateNode.Value))
				isSet = false;
			else
			{
				// ParentId maps to ParentIdentifier only when looking up the flag. The output key
				// stays the camel-cased original name.
				if (name == nameof(UpdateNode.ParentId))
					name = nameof(CodabixNodeStructure.ParentIdentifier);
				
				var booleanPropName = name + "IsSet";
				// Reads the "<Name>IsSet" boolean from the structure. A missing flag property
				// counts as not set.
				isSet = (bool?)structureType.GetProperty(booleanPropName)?.GetValue(structure) ?? false;
			}

			if (isSet)
			{
				var propValue = property.GetValue(value);
				writeObj.Add(property.Name.ToCamelCase(), propValue);
			}
		}

		// Only the set fields reach the output, serialized as a plain dictionary with the caller's
		// options.
		JsonSerializer.Serialize(writer, writeObj, typeof(Dictionary<string, object>), options);
	}
}

sealed class CreateNodeConverter : JsonConverter<CreateNode>
{
	public override CreateNode Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
	{
		var memoryStream = new ArrayBufferWriter<byte>();
		var newWriter = new Utf8JsonWriter(memoryStream);

		var jsonDocument = JsonDocument.ParseValue(ref reader);
		if (jsonDocument.RootElement.TryGetProperty("type", out var j))
		{
			if (j.ValueKind == JsonValueKind.String)
			{
				if (Enum.TryParse(j.GetString(), true, out CodabixNodeType type))
				{
					// Resolves the concrete type in the same way as ReadNodeConverter, but
					// searches the assembly that holds CreateNode.
					var nodeValueType = typeof(CreateNode).Assembly
						.GetTypes()
						.Where(i => i.GetCustomAttributes(typeof(CoreNodeValueAttribute), false).Cast<CoreNodeValueAttribute>().Any(i => i.Type == type))
						.First();

					jsonDocument.RootElement.WriteTo(newWriter);
					newWriter.Flush();
					var newReader = new Utf8JsonReader(memoryStream.WrittenSpan);
					if (nodeValueType == null)
						throw new FormatException();
					return (CreateNode)JsonSerializer.Deserialize(ref newReader, nodeValueType, options)!;
				}
				else
				{
					throw new FormatException();
				}
			}
			else
			{
				throw new FormatException();
			}
		}
		else
		{
			throw new FormatException();
		}
	}

	public override void Write(Utf8JsonWriter writer, CreateNode value, JsonSerializerOptions options)
	{
		value.Write(writer, options);
	}
}

sealed partial class CodabixNodeTypeConverter : JsonConverter<CodabixNodeType>
{
	public override CodabixNodeType Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
	{
		// A non-string token, a null string or an empty string raises JsonException; a string that
		// does not parse raises FormatException. Parsing ignores case.
		if (reader.TokenType != JsonTokenType.String || string.IsNullOrEmpty(reader.GetString()))
			throw new JsonException(GetNodeTypeRequiredMessage());
		if (Enum.TryParse<CodabixNodeType>(reader.GetString(), true, out var value))
			return value;
		throw new FormatException(GetNodeTypeRequiredMessage());
	}

	public override void Write(Utf8JsonWriter writer, CodabixNodeType value, JsonSerializerOptions options)
	{
		// Camel case is used only when the naming policy is exactly the built-in camel-case
		// policy.
		if (options.PropertyNamingPolicy == JsonNamingPolicy.CamelCase)
			writer.WriteStringValue(value.ToString().ToCamelCase());
		else writer.WriteStringValue(value.ToString());
	}
}

sealed class AuthenticateModelConverter : JsonConverter<AuthenticateModel>
{
	public override AuthenticateModel Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
	{
		// Builds fresh options through JsonOptionConfigurator, not the incoming ones, then removes
		// this converter so deserialization does not recurse.
		var localOptions = new JsonSerializerOptions();
		JsonOptionConfigurator.Configure(localOptions);
		var converter = localOptions.Converters.Where(i => i.GetType() == typeof(AuthenticateModelConverter)).First();
		if (converter != null)
		{
			localOptions.Converters.Remove(converter);
		}
		return JsonSerializer.Deserialize<AuthenticateModel>(ref reader, localOptions);
	}

	public override void Write(Utf8JsonWriter writer, AuthenticateModel value, JsonSerializerOptions options)
	{
		writer.WriteStartObject();
		writer.WriteString(nameof(AuthenticateModel.Username).ToCamelCase(), value.Username);
		writer.WriteString(nameof(AuthenticateModel.Password).ToCamelCase(), value.Password);
		// The AdminPrerequisite field is written only for one fixed username; for all others it is
		// left out.
		if (value.Username == "admin@local")
			writer.WriteString(nameof(AuthenticateModel.AdminPrerequisite).ToCamelCase(), value.AdminPrerequisite);
		writer.WriteEndObject();
	}
}
