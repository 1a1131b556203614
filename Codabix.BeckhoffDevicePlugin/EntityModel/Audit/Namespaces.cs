// Namespaces the plugin's files import; nothing of them is used (they hold no types here).
namespace Codabix.EntityModel.Audit { }
namespace Codabix.EntityModel.Data { }
namespace Codabix.EntityModel.Memory { }
namespace Codabix.EntityModel.Transactions { }
namespace Codabix.Plugin.NodeActions { }
