using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Beltanix.RestInterfacePlugin
{
    class ControllerRouteConvention : IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            if (controller.ControllerType.BaseType == typeof(ControllerBase))
            {
                var prefix = "api/";
                var currentTemplate = controller.ControllerName;

                var template = $"{prefix}{currentTemplate}";

                if (currentTemplate is not null)
                {
                    controller.Selectors.Add(new SelectorModel()
                    {
                        AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(template))
                    });
                }
            }
        }
    }
}
