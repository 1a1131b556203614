using System;
using Jurassic;
using Jurassic.Library;

// io.net.registerHandler(name, handler[, authentication]) and io.net.unregisterHandler(name).
internal sealed partial class NetworkModule
{
    private object Connect(object thisObject, object[] arguments)
    {
        string name = arguments.Length > 0 ? TypeConverter.ToString(arguments[0]) : string.Empty;
        if (string.IsNullOrEmpty(name) || arguments.Length < 2 || arguments[1] is not FunctionInstance handler)
        {
            throw new JavaScriptException(ErrorType.TypeError, "registerHandler(name, handler) needs a name and a function.");
        }
        var bindingType = arguments.Length > 2 && arguments[2] is not Undefined
            ? (CodabixScriptProxyProxyRouteScriptBindingType)TypeConverter.ToInt32(arguments[2])
            : CodabixScriptProxyProxyRouteScriptBindingType.None;
        httpHost.Register(name, handler, bindingType);
        return Undefined.Value;
    }

    private object Close(object thisObject, object[] arguments)
    {
        return httpHost.Unregister(arguments.Length > 0 ? TypeConverter.ToString(arguments[0]) : string.Empty);
    }
}
