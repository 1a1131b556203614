using System.Collections.Generic;

/// <summary>
/// The plugin's string table: each id its callers use, mapped to the string they need (XML and JSON names of WSDL and
/// SOAP, media types, argument names, messages).
/// </summary>
internal static class StringTable
{
    // the REST operation's argument names
    public const string _6B9AE632 = "StatusCode";
    public const string _5FB9EE48 = "Body";
    public const string _56DA71AB = "ContentType";
    public const string _53B299B5 = "Query";
    public const string _8F28C3B1 = "ContentType";

    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // WSDL (WsdlElementNames: each name as its user reads it) and XML schema
        { 1529663377, "types" },
        { 1529663397, "message" },
        { 1529663415, "part" },
        { 1529663434, "portType" },
        { 1529663453, "input" },
        { 1529663441, "output" },
        { 1529663458, "service" },
        { 1529663476, "documentation" },
        { 1529663232, "port" },
        { 1529663255, "types" },
        { 1529663890, "schema" },
        { 1529659898, "name" },
        { 1529662727, "Attribute 'name' is missing." },
        { 1529662780, "transport" },
        { 1529662796, "type" },
        { 1529662787, "Attribute 'type' is missing." },

        // SOAP
        { 1529662059, "http://schemas.xmlsoap.org/soap/envelope/" },
        { 1529662875, "http://www.w3.org/2003/05/soap-envelope" },
        { 1529662422, "text/xml" },
        { 1529662441, "application/xml" },
        { 1529662268, "application/soap+xml" },
        { 1529662220, "Unexpected content type: " },
        { 1529662252, "(none)" },
        { 1529662275, "Envelope" },
        { 1529662290, "Header" },
        { 1529662311, "Body" },
        { 1529662330, "1.0" },
        { 1529662320, "yes" },
        { 1529662089, "action" },
        { 1529662106, "SOAPAction" },
        { 1529662123, "The web service answered without content." },
        { 1529662148, "The answer is no SOAP envelope with a body." },
        { 1529662196, "Fault" },
        { 1529661960, "Code" },
        { 1529661983, "Value" },
        { 1529661971, "Subcode" },
        { 1529661989, "Detail" },
        { 1529662006, "Text" },
        { 1529662029, "faultcode" },
        { 1529662045, "faultstring" },

        // the method node's JSON (its Path) and the command
        { 1529659889, "SoapAction" },
        { 1529661360, "Method" },
        { 1529661383, "HttpMethod" },
        { 1529660916, "REST method" },
        { 1529659990, "SOAP method" },
        { 1529660546, " definition (the node's path) is no JSON object: " },
        { 1529660563, "The method node names no SOAP method (\"name\")." },
        { 1529661400, "The method node names no REST method (\"Method\")." },
        { 1529661433, "The method node names no HTTP method (\"HttpMethod\")." },
        { 1529661205, "The method node has no output argument \"StatusCode\"." },
        { 1529661252, "The method node has no output argument \"Body\"." },
        { 1529661304, "The method node has no output argument \"ContentType\"." },
        { 1529661096, "?" },
        { 1529660623, "WebService Client: " },
        { 1529660666, "channel '" },
        { 1529660659, "': " },
        { 1529660424, "the answer holds '" },
        { 1529660467, "" },
        { 1529660491, "', which is no output argument of the method node '" },
        { 1529659980, "'." },
        { 1529660519, "method '" },
        { 1529661334, "cannot convert the output argument '" },
        { 1529661370, "': " },

        // the worker
        { 1529660280, "Connected" },
        { 1529660041, "WebService Client: the status of channel '" },
        { 1529660082, "' could not be set: " },

        // the device, its channels and the context menu
        { 1529661497, "Channel" },
        { 1529661625, "Create Method Node" },
        { 1529661679, "{\"Method\":\"\",\"HttpMethod\":\"GET\"}" },
        { 1529661464, "{\"name\":\"\",\"SoapAction\":\"\"}" },
    };

    public static string Get(int id) => strings[id];

    public static string kd(int id) => strings[id];
}
