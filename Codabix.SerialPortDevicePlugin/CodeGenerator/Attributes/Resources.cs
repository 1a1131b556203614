// The plugin's resource classes and the namespace of its type attributes (the first commit names them; their resx and the code generator package are missing).
namespace Codabix.CodeGenerator.Attributes { }

internal static class Resources { }

internal static class EndpointsResources { }

internal static class EndpointResources { }
