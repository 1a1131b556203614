/*
 * An MVC model binder provider that returns a QueryIdentifierModelBinder when the model type is
 * exactly CodabixNodeQueryIdentifier. For any other type it returns null, so MVC moves on to the
 * next provider.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Codabix.Web.ModelBinders;

public class CodabixWebModelBinderProvider : IModelBinderProvider
{
    public IModelBinder GetBinder(ModelBinderProviderContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        var modelType = context.Metadata?.ModelType;
        if (modelType == typeof(CodabixNodeQueryIdentifier))
        {
            return new QueryIdentifierModelBinder();
        }

        return null;
    }
}
