// ============================================================================================================
// THE ENGINE'S HTTP API (decided by ehttp; client and server use exactly these names). JSON keys are case-sensitive.
//
// ROUTES (CodabixEngine.CreateCodabixEngineHttpHandler; CORS headers on every response; OPTIONS is answered empty)
//  GET  /api?token=<token>    the current value of the node with that security token ("<node id or guid>:<base64 code>",
//                             URL-escaped): text/plain (arrays as "[ 'a';'b' ]"), a blob as its bytes, a file node (type 100)
//                             as the file download; an error as 404 text/plain
//  POST /api/service          a JSON request (below) in the body (at most 4 MiB) -> 200 application/json response,
//                             or 400 {"error": "<message>"}
//  WS   /api/service          the same requests over the WebSocket message protocol (below)
//  /api/                      the product/licence info text (text/plain)
//  /syncer                    the configuration WebSocket and the backup form POST (ConfigurationHandler)
//  /api/listener/<name>, /api/manager/<name>   plugin routes (HttpRouteRegistry; ICodabixRequestHandlerService.HttpRoutePrefix
//                             is "/api/"); every other path: plugin middlewares, Default/RawRequestHandlers routes, static files
//
// JSON REQUEST (RestJsonInterface.ExecuteRequestAsync): one object with the login keys and one or more operations; each
// operation is an array of items (or one item), at most 500 items. Operations run in this order:
//   "create", "edit", "write", "read", "browse", "readvalues", "delete"
//  login:   "UserName" + "UserLogin" (password) (the admin user "admin" also needs "AdminLogin": "1234", as the code checks)
//           or "SecurityToken": "<token>"
//           (a token limits the request to the token's node and its subtree; paths are then relative to that node)
//  address of an item's node: "NodeID" (local id number or guid string) and/or "Path" ("/a/b" absolute, "a/b" relative);
//           for "create"/"edit" the parent is "WithNodeID"/"WithPath"
//  "read"       {address, "maxage": ms (read the value from the device if older), "limit": n values (1..500, default 1;
//               n > 1 reads the history), "from"/"to": unix ms}   -> the node with its properties and "values"
//  "browse"     {address, "depth": n (omit = unlimited), "maxage"}  -> the node with its properties and "nodes" (children);
//               at the depth limit "nodes" is the number of descendants
//  "readvalues" {address, "depth" (optional: include children), "maxage", "limit", "from", "to"} -> "id", "Path", "values"
//               [, "nodes"] only
//  "write"      {address, "Value", "TimeStamp": unix ms (default now), "StatusCode": int (default 0 = good),
//               "ActualValue": bool, "HistoryValue": bool (write into the current value / the history; omit = default)}
//  "create"     {"WithNodeID"|"WithPath" (parent), "Path" (its last element is the new name), "nodeType", properties...}
//  "edit"       {address, properties... ("Path": renames to its last element)}
//  "delete"     {address}
//  node properties (responses; create/edit accept the same): "id", "Path", "WithNodeID" (parent id), "displayname",
//           "description", "location", "nodeType" (FOLDER DIRECTORY VALUE METHOD FILE), "valueType" (BOOLEAN STRING BLOB
//           OBJECT SBYTE BYTE SHORT USHORT INT UINT LONG ULONG FLOAT DOUBLE DECIMAL DATETIME TIMESPAN, + "[]" for arrays),
//           "writable", "history" (bool), "historyinterval", "historyresolution", "path" (the device address),
//           "minvalue", "maxvalue", "unit", "format", "scalingfactor", "scalingoffset", "maxvalueage", "guid" (create only)
//  value object (in "values"): {"Value", "TimeStamp": unix ms, "StatusCode", "Status": text}; DATETIME values are unix ms,
//           TIMESPAN values ms, blobs {"Value": base64, "MediaType", "FileName"}
//  response: {"<operation>": {"nodes": [results], "status": {"code": 0}}}; a failed item is returned as sent with
//           "status": {"code": -1, "message"}, and the operation's "status" is then {"code": -1, "message"}
//
// WEBSOCKET MESSAGE PROTOCOL (/api/service; text messages of at most 4 MiB, one JSON object each, key "type")
//  {"type": "login", <login keys>}      -> {"type": "login", "result": true}   (the following requests use this login)
//  {"type": "logout"}                    (no answer)
//  {"type": "ping"}                      (no answer; keeps the connection open)
//  {"type": "request", "data": {JSON request}} -> {"type": "request", "requestId": n, "data": {response}}
//                                                 (n counts the requests of the connection from 0; at most 1000 pending)
//  any error                             -> {"type": <type>, ["requestId": n,] "error": "<message>"}
// ============================================================================================================

internal static partial class StringTable
{
    private static readonly (int, string)[] HttpStrings =
    {
        // EngineHttpHandler: routes, query key, content types, product info, log line
        (-1202329823, "OPTIONS"),
        (-1202356526, "/api"),
        (-1202356509, "/api/service"),
        (-1202338936, "token"),
        (-1202338924, "No security token is specified (/api?token=<token>)."),
        (-1202338540, "application/json; charset="),
        (-1202324212, "text/plain; charset="),
        (-1202359525, "\r\n"),
        (-1202379556, "CODABIX"),
        (-1202338900, "This is the web server of "),
        (-1202338886, "The JSON interface is at /api/service (HTTP POST or WebSocket); node values are served at /api?token=<token>. Server: "),
        (-1202338741, "Product model: "),
        (-1202338725, "\r\nProject: "),
        (-1202338670, "HTTP API"),
        (-1202338635, ": request"),
        (-1202338482, " handled in "),
        (-1202338466, " ms."),
        (-1202338453, "The request body exceeds the maximum size of 4 MiB."),

        // WebSocket message protocol
        (-1202369825, "type"),
        (-1202369796, "data"),
        (-1202369738, "result"),
        (-1202330552, "error"),
        (-1202330696, "requestId"),
        (-1202347482, "login"),
        (-1202330839, "logout"),
        (-1202347491, "ping"),
        (-1202330828, "request"),
        (-1202338693, "Only text messages are supported."),
        (-1202338784, "The message has no \"type\"."),
        (-1202338570, "Unknown message type: "),
        (-1202338754, "Too many pending requests (at most "),
        (-1202338599, " requests may be pending)."),

        // RestJsonInterface: operations
        (-1202323475, "create"),
        (-1202324410, "edit"),
        (-1202323618, "write"),
        (-1202323744, "read"),
        (-1202323734, "browse"),
        (-1202323719, "readvalues"),
        (-1202339758, "delete"),

        // RestJsonInterface: item keys of read/write/create/edit
        (-1202323838, "depth"),
        (-1202323819, "maxage"),
        (-1202327858, "limit"),
        (-1202323638, "from"),
        (-1202323625, "to"),
        (-1202323669, "Value"),
        (-1202323597, "TimeStamp"),
        (-1202323608, "StatusCode"),
        (-1202323590, "ActualValue"),
        (-1202323693, "HistoryValue"),
        (-1202324267, "WithNodeID"),
        (-1202323464, "WithPath"),

        // RestJsonInterface: node properties
        (-1202369265, "id"),
        (-1202324076, "Path"),
        (-1202324065, "displayname"),
        (-1202324058, "description"),
        (-1202324047, "location"),
        (-1202324040, "nodeType"),
        (-1202323901, "valueType"),
        (-1202324083, "[]"),
        (-1202323892, "writable"),
        (-1202323875, "history"),
        (-1202323868, "historyinterval"),
        (-1202323858, "historyresolution"),
        (-1202358628, "path"),
        (-1202323848, "minvalue"),
        (-1202323966, "maxvalue"),
        (-1202365674, "unit"),
        (-1202365661, "format"),
        (-1202365586, "scalingfactor"),
        (-1202365694, "scalingoffset"),
        (-1202365650, "maxvalueage"),
        (-1202324421, "guid"),
        (-1202323956, "values"),

        // RestJsonInterface: results
        (-1202339823, "status"),
        (-1202327559, "code"),
        (-1202339838, "message"),

        // RestJsonInterface: messages
        (-1202323941, "Too many items for the operation '"),
        (-1202323932, "' (at most "),
        (-1202323760, " are allowed)."),
        (-1202323809, "The value of \"limit\" must be between 0 and "),
        (-1202323662, "The node has no value type; no value can be written."),
        (-1202323485, "The value could not be written."),
        (-1202323582, "Unknown node type '"),
        (-1202323543, "Unknown value type '"),
        (-1202358316, "'."),
        (-1202339743, "The node to delete could not be found."),
        (-1202339813, "At least one item failed; the first error: "),
        (-1202324018, "The node "),
        (-1202323988, " is not below the root node "),
    };
}
