/*
 * Applies the shared Codabix.Web JSON serializer settings to SignalR's JSON hub protocol by
 * passing its payload serializer options to JsonOptionConfigurator.
 */
using Codabix.Web;
using Microsoft.AspNetCore.SignalR;
using System.Text.Json;

namespace Codabix.SignalRInterfacePlugin;

internal class JsonHubProtocolConfigurator
{
    public static void Configure(JsonHubProtocolOptions configure)
    {
        JsonHubProtocolConfigurator.Configure(configure.PayloadSerializerOptions);
    }

    public static void Configure(JsonSerializerOptions options)
    {
        JsonOptionConfigurator.Configure(options);
    }
}
