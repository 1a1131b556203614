/*
 * Lets any DependencyObject carry a ResourceInfo through an attached property. The getter returns
 * null where nothing was set, and the setter stores the value through the WPF property system.
 */
using System.Windows;

public static class ResourceInfoProperties
{
    public static readonly DependencyProperty ResourceInfoProperty = DependencyProperty.RegisterAttached(
        "ResourceInfo",
        typeof(ResourceInfo),
        typeof(ResourceInfoProperties));

    public static ResourceInfo GetResourceInfo(DependencyObject element)
    {
        return (ResourceInfo)element.GetValue(ResourceInfoProperty);
    }

    public static void SetResourceInfo(DependencyObject element, ResourceInfo value)
    {
        element.SetValue(ResourceInfoProperty, value);
    }
}
