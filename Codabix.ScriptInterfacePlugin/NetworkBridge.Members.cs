using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Jurassic;
using Jurassic.Library;

// io.net.client: sendAsync(url[, protocol]) opens a WebSocket connection; requestAsync(options) sends an HTTP request
// ({ url, method, headers, body, contentHeaders, expectContinue, ignoreCertificateErrors, throwOnError }) and resolves
// with { statusCode, headers, contentHeaders, body }.
internal sealed partial class NetworkBridge
{
    private static HttpClient CreateHttpClient(bool ignoreCertificateErrors)
    {
        var handler = new HttpClientHandler();
        if (ignoreCertificateErrors)
        {
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        }
        return new HttpClient(handler);
    }

    private static IEnumerable<string> SplitHeaderValues(string value) => new[] { value };

    private static string JoinHeaderValues(string name, IEnumerable<string> values) => string.Join(", ", values);

    private object ConnectWebSocket(object thisObject, object[] arguments)
    {
        var context = new ConnectContext
        {
            Uri = new Uri(TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : Undefined.Value)),
            Protocol = arguments.Length > 1 && arguments[1] is not Undefined ? TypeConverter.ToString(arguments[1]) : null,
            Bridge = this,
        };
        context.Connection = new NodeIdentifierSet.NodeIdentifierItem(runtime);
        context.Result = identifiers.Wrap(context.Connection);
        return runtime.CreatePromise<BoxedValue<NodeIdentifierSet.NodeIdentifierItem>>(context.ConnectAsync);
    }

    private object SendHttpRequest(object thisObject, object[] arguments)
    {
        if (arguments.Length == 0 || arguments[0] is not ObjectInstance options)
        {
            throw new JavaScriptException(ErrorType.TypeError, "requestAsync(options) needs an options object.");
        }
        var context = new HttpRequestContext
        {
            Bridge = this,
            Uri = new Uri(TypeConverter.ToString(options["url"])),
            Method = new HttpMethod(options["method"] is string method ? method : "GET"),
            Headers = ToDictionary(options["headers"]),
            ContentHeaders = ToDictionary(options["contentHeaders"]),
            Body = options["body"] is Undefined or Null ? null : TypeConverter.ToString(options["body"]),
            ExpectContinue = TypeConverter.ToBoolean(options["expectContinue"]),
            ThrowOnError = TypeConverter.ToBoolean(options["throwOnError"]),
        };
        context.Client = TypeConverter.ToBoolean(options["ignoreCertificateErrors"]) ? permissiveHttpClient : defaultHttpClient;
        return runtime.CreatePromise(context.SendAsync, result =>
        {
            ObjectInstance response = Engine.Object.Construct();
            response["statusCode"] = result.Item1;
            response["headers"] = ToObject(result.Item2);
            response["contentHeaders"] = result.Item3 == null ? Null.Value : ToObject(result.Item3);
            response["body"] = (object)result.Item4 ?? Null.Value;
            return response;
        });
    }

    private static Dictionary<string, string> ToDictionary(object value)
    {
        var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (value is ObjectInstance instance)
        {
            foreach (PropertyNameAndValue property in instance.Properties)
            {
                dictionary[property.Key.ToString()] = TypeConverter.ToString(property.Value);
            }
        }
        return dictionary;
    }

    private ObjectInstance ToObject(Dictionary<string, string> values)
    {
        ObjectInstance instance = Engine.Object.Construct();
        foreach (KeyValuePair<string, string> value in values)
        {
            instance[value.Key] = value.Value;
        }
        return instance;
    }
}
