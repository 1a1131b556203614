/*
 * Gives each controller whose direct base class is ControllerBase a default route of "api/" plus
 * its controller name, set only on selectors that have no attribute route yet.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Codabix.RestInterfacePlugin
{
    class ControllerRouteConvention : IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            // Only direct subclasses match, so a controller deriving from Controller is skipped.
            if (controller.ControllerType.BaseType == typeof(ControllerBase))
            {
                var prefix = "api/";
                var currentTemplate = controller.ControllerName;

                // For example, NodesController has the controller name Nodes, which gives
                // api/Nodes.
                var template = $"{prefix}{currentTemplate}";

                if (currentTemplate is not null)
                {
                    foreach (var selector in controller.Selectors.Where(s => s.AttributeRouteModel is null))
                    {
                        selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(template));
                    }
                }
            }
        }
    }
}
