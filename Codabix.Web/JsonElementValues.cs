using System;
using System.Text.Json;
using Codabix.Web;

// The parts of the node value and node path converters that read a JSON value into a plain .NET value
// (numbers as double, strings, booleans, null; arrays typed by their first element, as NodeArgument does).

internal static class JsonElementValues
{
    public static object ReadValue(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.Number => element.GetDouble(),
        JsonValueKind.String => element.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null or JsonValueKind.Undefined => null,
        _ => throw new FormatException($"A {element.ValueKind} is not a plain value."),
    };

    public static object ReadArray(JsonElement element)
    {
        int length = element.GetArrayLength();
        if (length == 0)
            return null;

        return element[0].ValueKind switch
        {
            JsonValueKind.Number => ReadArrayValues<double>(element, length),
            JsonValueKind.String => ReadArrayValues<string>(element, length),
            JsonValueKind.True or JsonValueKind.False => ReadArrayValues<bool>(element, length),
            _ => throw new FormatException($"Arrays of {element[0].ValueKind} are not supported."),
        };
    }

    private static T[] ReadArrayValues<T>(JsonElement element, int length)
    {
        var values = new T[length];
        for (int i = 0; i < length; i++)
        {
            if (ReadValue(element[i]) is T value)
                values[i] = value;
        }
        return values;
    }
}

internal sealed partial class NodeValueJsonConverter
{
    private static object ReadInternal_Value(JsonElement element) => JsonElementValues.ReadValue(element);

    private static object ReadInternal_Array(JsonElement element) => JsonElementValues.ReadArray(element);
}

internal sealed partial class PathValueJsonConverter
{
    private static object ReadInternal_Value(JsonElement element) => JsonElementValues.ReadValue(element);

    private static object ReadInternal_Array(JsonElement element) => JsonElementValues.ReadArray(element);
}
