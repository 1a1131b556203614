using System;
using System.Text;
using Codabix;
using Jurassic;

// The script's logger (logger.log(text[, category]), info, warn, error, debug): messages go to the runtime log, prefixed
// with the script's name.
internal sealed partial class ScriptUtilityObject
{
    public void Log(string message, CodabixRuntimeLogCategory category, bool fromScript)
    {
        CodabixRuntimeLog.Log("Script '" + runtime.GetSession().GetName() + "': " + message, category);
    }

    private static string Format(object[] arguments, int count)
    {
        var text = new StringBuilder();
        for (int i = 0; i < Math.Min(count, arguments.Length); i++)
        {
            if (i > 0)
            {
                text.Append(' ');
            }
            text.Append(TypeConverter.ToString(arguments[i]));
        }
        return text.ToString();
    }

    private object LogWithCategory(object thisObject, object[] arguments)
    {
        var category = CodabixRuntimeLogCategory.Info;
        if (arguments.Length > 1 && arguments[1] is not Undefined)
        {
            category = (CodabixRuntimeLogCategory)TypeConverter.ToInt32(arguments[1]);
        }
        Log(Format(arguments, 1), category, true);
        return Undefined.Value;
    }

    private object LogInfo(object thisObject, object[] arguments)
    {
        Log(Format(arguments, arguments.Length), CodabixRuntimeLogCategory.Info, true);
        return Undefined.Value;
    }

    private object LogWarning(object thisObject, object[] arguments)
    {
        Log(Format(arguments, arguments.Length), CodabixRuntimeLogCategory.Warning, true);
        return Undefined.Value;
    }

    private object LogError(object thisObject, object[] arguments)
    {
        Log(Format(arguments, arguments.Length), CodabixRuntimeLogCategory.Error, true);
        return Undefined.Value;
    }

    private object LogDebug(object thisObject, object[] arguments)
    {
        Log(Format(arguments, arguments.Length), CodabixRuntimeLogCategory.Debug, true);
        return Undefined.Value;
    }
}
