// Namespaces the plugin's files import (variables, services and types of the entity model); their classes are not in
// the first commit, and the files use nothing from them.
namespace Codabix.EntityModel.Modules.Variables
{
}

namespace Codabix.EntityModel.Services
{
}

namespace Codabix.EntityModel.Types
{
}
