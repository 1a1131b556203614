/*
 * Wraps a node value with an optional status, timestamp and value type, and can write itself as
 * JSON. Status and timestamp live in OptionalValue holders so Write can tell "never set" from a
 * set value. Write finds the matching StatusIsSet and TimestampIsSet flags by reflection under the
 * name property + "IsSet" and skips unset ones. PropertySelector can narrow and reorder the
 * written properties. GetCodabixNodeValue converts back, filling gaps with defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Newtonsoft.Json;

namespace Codabix.Web;

public partial class NodeValue : IEquatable<NodeValue>
{
   private protected OptionalValue<DateTime?> timestamp = new();
   private protected OptionalValue<CodabixNodeValueStatus?> status = new();
   private object value;
   private CodabixType valueType;

   public NodeValue(CodabixNodeValue codabixNodeValue, IEnumerable<ValuePropertyEnum> propertySelector) : this(codabixNodeValue)
   {
      PropertySelector = propertySelector;
   }

   public NodeValue(CodabixNodeValue codabixNodeValue)
   {
      // Status and Timestamp pass through their setters here for every source value. The
      // value-only constructors never touch them.
      Status = codabixNodeValue.Status;
      Timestamp = codabixNodeValue.Timestamp;
      Value = codabixNodeValue.Value;
      ValueType = codabixNodeValue.ValueType;
   }

   public NodeValue(object value)
   {
      // Only Value is assigned, so Status and Timestamp keep their initial holders.
      Value = value;
   }

   public NodeValue(object value, IEnumerable<ValuePropertyEnum> propertySelector) : this(value)
   {
      PropertySelector = propertySelector;
   }

   [NJsonSchema.Annotations.NotNull]
   public CodabixNodeValueStatus? Status { get => status.GetValue(); set => status.SetValue(value); }

   [NJsonSchema.Annotations.NotNull]
   public virtual DateTime? Timestamp { get => timestamp.GetValue(); set => timestamp.SetValue(value); }

   [Required, JsonRequired]
   public object Value { get => value; set => this.value = value; }

   public CodabixType ValueType { get => valueType; set => valueType = value; }

   protected IEnumerable<ValuePropertyEnum> PropertySelector { get; }

   internal bool TimestampIsSet => timestamp.HasValue();

   internal bool StatusIsSet => status.HasValue();

   public CodabixNodeValue GetCodabixNodeValue()
   {
      // A missing status becomes default, and a missing timestamp becomes the current UTC time.
      // Two calls on the same unstamped value can therefore differ.
      return new CodabixNodeValue(Value, ValueType, Status ?? default, Timestamp ?? DateTime.UtcNow);
   }

   public void Write(Utf8JsonWriter writer, NodeValue value, JsonSerializerOptions options)
   {
      writer.WriteStartObject();

      // GetType() also picks up public properties added by derived types. The IsSet lookup below,
      // however, searches only NodeValue itself.
      var properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

      var propertiesToCheck = properties;
      // A selector entry must match a public property name once its first character is uppercased,
      // or First throws. Output follows selector order, and repeated entries are written
      // repeatedly.
      if (PropertySelector != null && PropertySelector.Count() > 0)
      {
         var filteredProps = new List<PropertyInfo>();
         foreach (var selectedProperty in PropertySelector)
         {
            filteredProps.Add(properties.Where(x => x.Name == selectedProperty.ToString().FirstCharToUpper()).First());
         }
         propertiesToCheck = filteredProps.ToArray();
      }

      foreach (var property in propertiesToCheck)
      {
         var isSetPropertyName = property.Name + "IsSet";
         var isSetProperty = typeof(NodeValue).GetProperty(
            isSetPropertyName, 
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

         // Properties with no IsSet companion, such as Value and ValueType, are always written.
         // Properties with one are written only when it returns true.
         if (isSetProperty != null &&
            !(isSetProperty.GetValue(this) is bool isSet && isSet))
         {
            continue;
         }
         
         writer.WritePropertyName(property.Name.ToCamelCase());
         // The instance itself is serialized. The value parameter is never read.
         System.Text.Json.JsonSerializer.Serialize(
            writer,
            property.GetValue(this),
            options);
      }
      
      writer.WriteEndObject();
   }

   public bool Equals(NodeValue other)
   {
      if (other is null)
      {
         return false;
      }

      var value1 = Value;
      var value2 = other.Value;

      var valueType1 = ValueType;
      var valueType2 = other.ValueType;

      // Value and ValueType are compared with Equals, so arrays with equal contents but different
      // instances are unequal. Whether status or timestamp was set is not compared, only the
      // values read back.
      if (Timestamp.Equals(other.Timestamp) && 
         Status == other.Status && 
         (value1 == null && value2 == null || value1 != null && value1.Equals(other.Value)) && 
         (valueType1 == null && valueType2 == null || valueType1 != null && valueType1.Equals(valueType2)))
      {
         return true;
      }

      return false;
   }
}
