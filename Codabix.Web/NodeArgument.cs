/*
 * Holds a named argument whose value is normalized both when set and when read. Setting Value
 * rejects blob and object kinds, including arrays of them, and turns any other ICodabixArray into
 * a plain array through ToArray. Reading Value converts a System.Text.Json JsonElement into plain
 * .NET values: double, string, bool, null or a typed array. Any other value passes through
 * unchanged in both directions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Newtonsoft.Json;

namespace Codabix.Web;

public class NodeArgument
{
   /// <summary>
   /// Holds the value in its setter-converted form. Conversion from JsonElement is deferred to
   /// every read of Value, not done on assignment.
   /// </summary>
   private object value;
   private string name;

   public NodeArgument(CodabixNodeArgument codabixNodeArgument)
   {
      Name = codabixNodeArgument.Name;
      Value = codabixNodeArgument.Value;
   }

   public NodeArgument(string name, object value)
   {
      Name = name;
      Value = value;
   }

   [Required, JsonRequired, NJsonSchema.Annotations.NotNull]
   public string Name { get => name; set => name = value; }

   [Required, JsonRequired]
   public object Value
   {
      // The stored value is reconverted on each read, so a stored JSON array yields a new array
      // instance every time Value is read.
      get => ConvertValueFromSerializedValue(value);
      set => this.value = ConvertValueToSerializedValue(value);
   }

   private static object ConvertValueFromSerializedValue(object value)
   {
      if (value == null)
         return null;
      
      if (value is JsonElement element)
      {
         return element.ValueKind switch
         {
            JsonValueKind.Object => throw new InvalidOperationException("Objects are not supported. Consider CodabixObject instead."),
            JsonValueKind.Array => GetArrayValue(element),
            _ => GetScalarValue(element),
         };
      }

      return value;
   }

   private static object ConvertValueToSerializedValue(object value)
   {
      if (value is CodabixBlob)
         throw new InvalidOperationException("CodabixBlob are not yet supported.");
      
      if (value is CodabixObject)
         throw new InvalidOperationException("Objects are not supported. Consider CodabixObject instead.");

      // These generic-array checks come before the ICodabixArray branch, so arrays of blobs or
      // objects throw instead of being flattened by ToArray.
      if (value is CodabixArray<CodabixBlob>)
         throw new InvalidOperationException("CodabixBlob are not yet supported.");
      
      if (value is CodabixArray<CodabixObject>)
         throw new InvalidOperationException("Objects are not supported. Consider CodabixObject instead.");

      if (value is ICodabixArray array)
         value = array.ToArray();

      return value;
   }

   /// <summary>
   /// Every JSON number becomes a double, so 3 reads back as 3.0. Null and any kind not listed,
   /// such as Undefined, give null.
   /// </summary>
   private static object GetScalarValue(JsonElement element)
   {
      object value = null;

      switch (element.ValueKind)
      {
         case JsonValueKind.Number:
            value = element.GetDouble();
            break;

         case JsonValueKind.Null:
            value = null;
            break;

         case JsonValueKind.String:
            value = element.GetString();
            break;

         case JsonValueKind.True:
         case JsonValueKind.False:
            value = element.GetBoolean();
            break;
      }

      return value;
   }

   /// <summary>
   /// Elements whose scalar is not a T are left at default(T). For example, [1, "a", null] read as
   /// double gives [1.0, 0.0, 0.0].
   /// </summary>
   private static T[] ReadArrayValues<T>(JsonElement element, int length)
   {
      T[] values = new T[length];

      for (int i = 0; i < length; i++)
      {
         if (GetScalarValue(element[i]) is T value)
            values[i] = value;
      }

      return values;
   }

   private static object GetArrayValue(JsonElement element)
   {
      int length = element.GetArrayLength();

      // An empty JSON array gives null, not an empty array.
      if (length == 0)
         return null;

      // The element type comes from the first element alone. ["a", 2] becomes a string array {"a",
      // null}, and a leading null makes the whole result null.
      object value = element[0].ValueKind switch
      {
         JsonValueKind.Number => ReadArrayValues<double>(element, length),
         JsonValueKind.String => ReadArrayValues<string>(element, length),
         JsonValueKind.True or JsonValueKind.False => ReadArrayValues<bool>(element, length),
         JsonValueKind.Object => throw new InvalidOperationException("Objects are not supported. Consider CodabixObject instead."),
         JsonValueKind.Array => throw new InvalidOperationException("Array of arrays are not supported. Consider CodabixObject instead."),
         _ => null
      };

      return value;
   }
}
