/*
 * Splits delimited query-string values into separate values for model binding. Put on a controller
 * or action, the attribute runs as a resource filter before binding and adds its factory first
 * among the request's value provider factories. That factory then adds a
 * SeparatedQueryStringValueProvider first among the value providers, so query lookups reach it
 * before the default ones. With separator ",", "?ids=1,2,3" binds ids as "1", "2" and "3".
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Codabix.RestInterfacePlugin;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
internal class SeparatedQueryStringAttribute : Attribute, IResourceFilter
{
    private readonly SeparatedQueryStringValueProviderFactory _factory;
    /// <summary>
    /// A null key makes the provider split every query parameter.
    /// </summary>
    public SeparatedQueryStringAttribute(string separator) => _factory = new SeparatedQueryStringValueProviderFactory(null, separator);

    public SeparatedQueryStringAttribute(string key, string separator) => _factory = new SeparatedQueryStringValueProviderFactory(key, separator);

    public void OnResourceExecuted(ResourceExecutedContext context)
    {
    }

    /// <summary>
    /// Index 0 puts this factory ahead of the default factories for this request only.
    /// </summary>
    public void OnResourceExecuting(ResourceExecutingContext context) => context.ValueProviderFactories.Insert(0, _factory);
}

internal class SeparatedQueryStringValueProvider : QueryStringValueProvider
{

    private readonly string _key;
    private readonly string _separator;
    private readonly IQueryCollection _values;

    public SeparatedQueryStringValueProvider(string key, IQueryCollection values, string separator) : base(BindingSource.Query, values, System.Globalization.CultureInfo.InvariantCulture)
    {
        _key = key;
        _values = values;
        _separator = separator;
    }

    public override ValueProviderResult GetValue(string key)
    {
        ValueProviderResult result = base.GetValue(key);
        // When a key was given, other keys pass through unsplit.
        if (_key != null && _key != key)
            return result;

        // Splitting happens only if some value has the separator after its first character; then
        // every value is split with empty pieces kept, so "a,,b" gives "a", "", "b".
        if (result != ValueProviderResult.None && result.Values.Any(x => x.IndexOf(_separator, StringComparison.OrdinalIgnoreCase) > 0))
            return new ValueProviderResult(new Microsoft.Extensions.Primitives.StringValues(result.Values.SelectMany(x => x.Split(new[] { _separator }, StringSplitOptions.None)).ToArray()), result.Culture);
        return result;
    }
}

internal class SeparatedQueryStringValueProviderFactory : IValueProviderFactory
{
    private readonly string _separator;
    private readonly string _key;

    public SeparatedQueryStringValueProviderFactory(string key, string separator)
    {
        _key = key;
        _separator = separator;
    }

    public Task CreateValueProviderAsync(ValueProviderFactoryContext context)
    {
        context.ValueProviders.Insert(0, new SeparatedQueryStringValueProvider(_key, context.ActionContext.HttpContext.Request.Query, _separator));
        return Task.CompletedTask;
    }
}
