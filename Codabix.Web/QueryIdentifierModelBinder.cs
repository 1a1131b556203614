/*
 * MVC model binder that takes the request value stored under the model's name and parses it into a
 * node query identifier.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

internal sealed class QueryIdentifierModelBinder : IModelBinder
{
    #region Public Methods

    public System.Threading.Tasks.Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var nodeRef = default(Codabix.CodabixNodeQueryIdentifier);
        var modelName = bindingContext?.ModelName;

        // With no model name, or no value supplied, the result stays unset, so binding reports
        // that no model was produced.
        if (!string.IsNullOrEmpty(modelName))
        {
            var valueResult = bindingContext.ValueProvider.GetValue(modelName);

            if (valueResult != ValueProviderResult.None)
            {
                // The raw value is recorded before parsing, so a parse error can be reported
                // together with what the client sent.
                bindingContext.ModelState.SetModelValue(modelName, valueResult);

                try
                {
                    // Only the first value is used when several are supplied. A parse failure is
                    // caught below and stored as a model-state error instead of propagating.
                    bindingContext.Result = ModelBindingResult.Success(nodeRef = Codabix.CodabixNodeQueryIdentifier.Parse(valueResult.FirstValue));
                }
                catch (System.Exception exception)
                {
                    bindingContext.ModelState.TryAddModelException(modelName, exception);
                }
            }
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }

    #endregion
}
