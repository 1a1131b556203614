using System;
using Jurassic;

// runtime.host: createFrom (the value of an environment variable of the host process) and getBytes (a string's UTF-8 bytes).
internal sealed partial class HostFunctionsObject
{
    private object GetEnvironmentVariable(object thisObject, object[] arguments)
    {
        string name = arguments.Length > 0 ? TypeConverter.ToString(arguments[0]) : string.Empty;
        return (object)Environment.GetEnvironmentVariable(name) ?? Null.Value;
    }

    private object GetBytes(object thisObject, object[] arguments)
    {
        string text = arguments.Length > 0 ? TypeConverter.ToString(arguments[0]) : string.Empty;
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
        var array = runtime.GetSession().GetEngine().Array.New();
        for (int i = 0; i < bytes.Length; i++)
        {
            array.Push((int)bytes[i]);
        }
        return array;
    }
}
