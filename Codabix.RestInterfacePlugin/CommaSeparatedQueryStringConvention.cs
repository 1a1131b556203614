/*
 * Adds a SeparatedQueryStringAttribute filter to each action with a parameter marked
 * CommaSeparatedAttribute, passing that parameter's name and CommaSeparatedAttribute.Token; MVC
 * calls Apply once per action while building its application model.
 */
using Codabix.Web;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using System.Linq;

namespace Codabix.RestInterfacePlugin
{
    class CommaSeparatedQueryStringConvention : IActionModelConvention
    {
        public void Apply(ActionModel action)
        {
            foreach (var parameter in action.Parameters)
            {
                var attributes = parameter.Attributes.OfType<CommaSeparatedAttribute>();
                if (attributes.Any())
                {
                    var filter = parameter.Action.Filters.OfType<SeparatedQueryStringAttribute>();
                    // An action holds at most one such filter, so later marked parameters add
                    // none.
                    if (!filter.Any())
                    {
                        parameter.Action.Filters.Add(new SeparatedQueryStringAttribute(parameter.ParameterName, CommaSeparatedAttribute.Token));
                    }
                }
            }
        }
    }
}
