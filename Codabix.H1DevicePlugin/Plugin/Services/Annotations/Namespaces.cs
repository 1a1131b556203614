// Namespaces the plugin's files import; nothing of them is used (they hold no types here).
namespace Codabix.Plugin.Services.Annotations { }
