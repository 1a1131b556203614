/*
 * Registers NodesController and UsersController as MVC controllers and ignores the application
 * parts passed in, so these two types are added whichever assemblies the host scans.
 */
using System.Collections.Generic;
using System.Reflection;
using Codabix.RestInterfacePlugin.Controllers;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Codabix.RestInterfacePlugin
{
    class ControllerFeatureProvider : IApplicationFeatureProvider<ControllerFeature>
    {
        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
        {
            feature.Controllers.Add(typeof(NodesController).GetTypeInfo());
            feature.Controllers.Add(typeof(UsersController).GetTypeInfo());
        }
    }
}
